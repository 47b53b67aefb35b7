/*
 * Reads every row of the ItemCategory table, with the inherited ExecuteList mapping rows to
 * RalsaZo.Models.Sync.ItemCategory objects.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace CyraRel.DataAccess
{
    class ItemCategory : BaseDataAccess
    {
        #region "Constructor"

        public ItemCategory(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        #endregion

        #region "Fields"

        private DatabaseTransaction transaction;

        #endregion

        #region "Methods"

        public List<RalsaZo.Models.Sync.ItemCategory> ListItemCategories()
        {
            var tableName = TablesEnum.ItemCategory;

            // The table name comes from TablesEnum and is placed in the text directly, not as a
            // parameter.
            string sql = string.Format("SELECT * FROM {0}", tableName);
            var returnValue = ExecuteList<RalsaZo.Models.Sync.ItemCategory>(transaction, sql);

            return returnValue;
        }
        #endregion
    }
}
