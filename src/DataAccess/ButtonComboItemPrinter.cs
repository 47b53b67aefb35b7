/*
 * Returns every row of the button combo item printer table, unfiltered and without ORDER BY, as
 * sync models filled by matching column names to property names, using the transaction supplied to
 * the constructor.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class ButtonComboItemPrinter : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ButtonComboItemPrinter(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ButtonComboItemPrinter> ListButtonComboItemPrinters()
        {
            string sql = string.Format("SELECT * FROM {0}", TablesEnum.ButtonComboItemPrinters);
            List<RalsaZo.Models.Sync.ButtonComboItemPrinter> ret = ExecuteList<RalsaZo.Models.Sync.ButtonComboItemPrinter>(transaction, sql);
            return ret;
        }
    }
}
