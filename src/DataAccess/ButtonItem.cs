/*
 * Lists every row of the button item table, unfiltered and without ORDER BY, on the constructor's
 * transaction, mapping each row to the sync ButtonItem model by property name.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class ButtonItem : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ButtonItem(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ButtonItem> ListButtonItems()
        {
            string sql = string.Format("SELECT * FROM {0}", TablesEnum.ButtonItem);
            List<RalsaZo.Models.Sync.ButtonItem> ret = ExecuteList<RalsaZo.Models.Sync.ButtonItem>(transaction, sql);
            return ret;
        }
    }
}
