/*
 * Lists every row of the buttons table on the transaction given at construction, ordered by
 * OrderNumber, mapped onto the sync Button model, which shares this class's name and so is written
 * fully qualified.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class Button : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public Button(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.Button> ListButtons()
        {
            string sql = string.Format("SELECT * FROM {0} ORDER BY OrderNumber", TablesEnum.Buttons);
            List<RalsaZo.Models.Sync.Button> ret = ExecuteList<RalsaZo.Models.Sync.Button>(transaction, sql);
            return ret;
        }
    }
}
