/*
 * Reads bar tab printer rows on the transaction given at construction, either the whole table or
 * only those linked to bar tabs with a given number, mapping each row to the sync model by
 * matching column names to property names.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class BarTabPrinter : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public BarTabPrinter(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.BarTabPrinter> ListBarTabPrinters()
        {
            string sql = string.Format("SELECT * FROM {0}", TablesEnum.BarTabPrinters);
            List<RalsaZo.Models.Sync.BarTabPrinter> ret = ExecuteList<RalsaZo.Models.Sync.BarTabPrinter>(transaction, sql);
            return ret;
        }

        public List<RalsaZo.Models.Sync.BarTabPrinter> ListBarTabPrintersOfBarTab(long bartabNumber)
        {
            // The number is formatted straight into the SQL as a long, so it needs no quoting; the
            // subquery matches every bar tab carrying that NUMBER, and printers of all of them are
            // returned.
            string sql = string.Format("SELECT * FROM {0} WHERE BarTabID IN (SELECT ID FROM {1} WHERE NUMBER = {2})", TablesEnum.BarTabPrinters, TablesEnum.BarTabs, bartabNumber);
            List<RalsaZo.Models.Sync.BarTabPrinter> ret = ExecuteList<RalsaZo.Models.Sync.BarTabPrinter>(transaction, sql);
            return ret;
        }
    }
}
