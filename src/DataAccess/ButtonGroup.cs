/*
 * Lists all button groups on the transaction given at construction, sorted by OrderNumber, each
 * row mapped to the sync ButtonGroup model by matching column names to its property names.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class ButtonGroup : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ButtonGroup(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ButtonGroup> ListButtonGroups()
        {
            string sql = string.Format("SELECT * FROM {0} ORDER BY OrderNumber", TablesEnum.ButtonGroups);
            List<RalsaZo.Models.Sync.ButtonGroup> ret = ExecuteList<RalsaZo.Models.Sync.ButtonGroup>(transaction, sql);
            return ret;
        }
    }
}
