/*
 * Returns every row of the button group printer table with no filter or ordering, mapped onto sync
 * ButtonGroupPrinter models through the base class reader on the transaction passed to the
 * constructor.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class ButtonGroupPrinter : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ButtonGroupPrinter(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ButtonGroupPrinter> ListButtonGroupPrinters()
        {
            string sql = string.Format("SELECT * FROM {0}", TablesEnum.ButtonGroupPrinters);
            List<RalsaZo.Models.Sync.ButtonGroupPrinter> ret = ExecuteList<RalsaZo.Models.Sync.ButtonGroupPrinter>(transaction, sql);
            return ret;
        }
    }
}
