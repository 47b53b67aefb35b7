/*
 * Reads every row of the ItemCategoryNote table, with the inherited ExecuteList mapping rows to
 * RalsaZo.Models.Sync.ItemCategoryNote objects.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace CyraRel.DataAccess
{
    class ItemCategoryNote : BaseDataAccess
    {
        #region "Constructor"

        public ItemCategoryNote(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        #endregion

        #region "Fields"

        private DatabaseTransaction transaction;

        #endregion

        #region "Methods"

        public List<RalsaZo.Models.Sync.ItemCategoryNote> ListItemCategoryNotes()
        {
            var tableName = TablesEnum.ItemCategoryNote;

            // The table name comes from TablesEnum and is placed in the text directly, not as a
            // parameter.
            string sql = string.Format("SELECT * FROM {0}", tableName);
            var returnValue = ExecuteList<RalsaZo.Models.Sync.ItemCategoryNote>(transaction, sql);

            return returnValue;
        }
        #endregion
    }
}
