/*
 * Returns all rows of the button item combo printer table, with no filter or ordering, as sync
 * models filled by matching column names to property names, on the transaction supplied at
 * construction.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class ButtonItemComboPrinter : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ButtonItemComboPrinter(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ButtonItemComboPrinter> ListButtonItemComboPrinters()
        {
            string sql = string.Format("SELECT * FROM {0}", TablesEnum.ButtonItemComboPrinters);
            List<RalsaZo.Models.Sync.ButtonItemComboPrinter> ret = ExecuteList<RalsaZo.Models.Sync.ButtonItemComboPrinter>(transaction, sql);
            return ret;
        }
    }
}
