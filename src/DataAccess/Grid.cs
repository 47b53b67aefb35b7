/*
 * Reads every row of the Grid table, with the inherited ExecuteList mapping rows to
 * RalsaZo.Models.Sync.Grid objects.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace CyraRel.DataAccess
{
    class Grid : BaseDataAccess
    {
        #region "Constructor"

        public Grid(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        #endregion

        #region "Fields"

        private DatabaseTransaction transaction;

        #endregion

        #region "Methods"

        public List<RalsaZo.Models.Sync.Grid> ListGrids()
        {
            var tableName = TablesEnum.Grid;

            // The table name comes from TablesEnum and is placed in the text directly, not as a
            // parameter.
            string sql = string.Format("SELECT * FROM {0}", tableName);
            var returnValue = ExecuteList<RalsaZo.Models.Sync.Grid>(transaction, sql);

            return returnValue;
        }
        #endregion
    }
}
