/*
 * Reads rows from the Items table on the caller's transaction and, when all five child tables are
 * found, attaches child lists to each item in memory: combo items with their regular and extra
 * tags, item tags, additional tags and combined tags. Each child table is read with a single query
 * and then matched to its parents with LINQ, so the number of queries does not grow with the
 * number of items. The class can also fetch items by a list of IDs and update one item row.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using static CyraRel.UtilsDesktop;
using RalsaZo.Utils;
using CyraRel.Models;
using RalsaZo.Models.Sync;

namespace CyraRel.DataAccess
{
    class Item : BaseDataAccess
    {
        /// <summary>
        /// Supplied by the caller; every query in this class runs on this transaction.
        /// </summary>
        private DatabaseTransaction transaction;

        public Item(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.Item> ListItems()
        {
            var sql = $@"SELECT * FROM {TablesEnum.Items}";

            var items = ExecuteList<RalsaZo.Models.Sync.Item>(transaction, sql);

            // If any of these five lookups returns null, the whole block below is skipped and the
            // items come back without any child lists.
            TableStructure tagTable = new Database(transaction).GetTableStructure("ItemTags");
            TableStructure comboItemTable = new Database(transaction).GetTableStructure("ComboItems");
            TableStructure comboItemTagsTable = new Database(transaction).GetTableStructure("ComboItemTags");
            TableStructure additionalItemTagsTable = new Database(transaction).GetTableStructure("AdditionalItemTags");
            TableStructure combinedItemTagsTable = new Database(transaction).GetTableStructure("CombinedItemTags");

            if (tagTable != null && comboItemTable != null && comboItemTagsTable != null && additionalItemTagsTable != null && combinedItemTagsTable != null)
            {
                // Tag rows are joined to Items and ordered by item name, and the filtering below
                // keeps that order in each item's TagList.
                var tagsSql = $@"SELECT A.ID, A.TagID, A.ItemID, B.Name FROM {TablesEnum.ItemTags} A INNER JOIN {TablesEnum.Items} B ON A.ItemID=B.ID ORDER BY B.Name";

                var itemTags = ExecuteList<RalsaZo.Models.Sync.ItemTag>(transaction, tagsSql);

                var comboSql = $@"SELECT A.ID, A.itemID, A.Name, A.ItemAmount FROM {TablesEnum.ComboItems} A ORDER BY A.Name";

                var itemsCombo = ExecuteList<RalsaZo.Models.Sync.ComboItem>(transaction, comboSql);


                // All combo tags are loaded at once and then split per combo by their IsExtra flag
                // in the loop below.
                var tagsComboSql = $@"SELECT A.ID as ComboItemTagID, A.ComboItemID, A.TagID, A.IsExtra FROM {TablesEnum.ComboItemTags} A ";

                var comboTags = ExecuteList<RalsaZo.Models.Sync.ComboItemTag>(transaction, tagsComboSql);

                // Tags with IsExtra false go to Tags and tags with IsExtra true go to ExtraTags.
                // For example, rows for one combo flagged false, true, false give 2 Tags and 1
                // ExtraTag. A combo with no tag rows gets two empty lists.
                foreach (var itemCombo in itemsCombo.ToList())
                {
                    var tags = comboTags.Where(c => c.ComboItemID.ToString() == itemCombo.ID && c.IsExtra == false).ToList();
                    var extraTags = comboTags.Where(c => c.ComboItemID.ToString() == itemCombo.ID && c.IsExtra == true).ToList();

                    itemCombo.Tags = tags;

                    itemCombo.ExtraTags = extraTags;
                }
                
                var additionalTagsSql = $@"SELECT A.AdditionalItemTagID, A.TagID, A.ItemID, A.Name FROM {TablesEnum.AdditionalItemTags} A ";

                var additionalTags = ExecuteList<RalsaZo.Models.Sync.AdditionalItemTag>(transaction, additionalTagsSql);

                var combinedTagsSql = $@"SELECT A.CombinedItemTagID, A.TagID, A.ItemID, A.Name FROM {TablesEnum.CombinedItemTags} A ";

                var combinedTags = ExecuteList<RalsaZo.Models.Sync.CombinedItemTag>(transaction, combinedTagsSql);

                // Combo items are attached only when IsCombo is true, and combined tags only when
                // IsCombined is true. Tag and additional lists are always assigned, and they are
                // empty when nothing matches.
                foreach (var item in items.ToList())
                {
                    if (item.IsCombo == true)
                    {
                        var listCombo = itemsCombo.Where(c => c.ItemID == item.ID).ToList();

                        item.ComboItems = listCombo;
                    }

                    var listTag = itemTags.Where(c => c.ItemID == item.ItemID).ToList();

                    if (listTag != null)
                    {
                        item.TagList = listTag;
                    }

                    var listAdditional = additionalTags.Where(c => c.ItemID.ToString() == item.ID).ToList();

                    if (listAdditional != null)
                    {
                        item.AdditionalItemTagList = listAdditional;
                    }

                    if (item.IsCombined)
                    {
                        var listCombined = combinedTags.Where(c => c.ItemID.ToString() == item.ID).ToList();

                        item.CombinedItemTagList = listCombined;
                    }
                }
            }

            return items;
        }


        /// <summary>
        /// The IDs are joined with commas into the IN list, so [3, 8] becomes IN (3,8). Items
        /// returned here get no child lists attached.
        /// </summary>
        public List<RalsaZo.Models.Sync.Item> ListItems(List<long> listIds)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Items} WHERE ID IN ({string.Join(",", listIds)})";

            var items = ExecuteList<RalsaZo.Models.Sync.Item>(transaction, sql);

            return items;
        }

        /// <summary>
        /// Builds an UPDATE statement from the Items table structure and the item's properties, and
        /// returns the row count reported by ExecuteNonQuery.
        /// </summary>
        public int UpdateItem(RalsaZo.Models.Sync.Item item)
        {
            TableStructure table = GetTableStructure(TablesEnum.Items);
            var sql = GetSqlInsertOrUpdateFromObject(table, item, SqlOperationType.Update);
            var rowsAffected = this.ExecuteNonQuery(this.transaction, sql);
            return rowsAffected;
        }
    }
}
