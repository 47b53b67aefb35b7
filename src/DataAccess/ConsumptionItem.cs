/*
 * Loads and saves consumption items with their per-item events, and adapts to databases that may
 * lack the ItemInformation column or the ConsumptionItemEvents table. Listing maps a join with
 * users into models, nests child items under their parents, then attaches events to each top-level
 * item. Insert and update first trim the column list to the live schema and write the item. They
 * then insert its events that have ID 0 and update the rest, stamping each with the item's ID. All
 * work runs on the transaction given at construction.
 */
using CyraRel.Models;
using System.Collections.Generic;
using RalsaZo.Models.Sync;
using System.Linq;

namespace CyraRel.DataAccess
{
    class ConsumptionItem : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ConsumptionItem(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ConsumptionItem> ListConsumptionItemsByConsumptionID(long consumptionID)
        {
            // This checks the live schema rather than the static table structure, so the SELECT
            // names ItemInformation only where the column is present; selecting a missing column
            // would fail.
            bool columnExists = new Database(transaction).GetTableStructure("ConsumptionItems").ColumnDefitions.Any(x => x.Name == "ItemInformation");
            // Flags are cast to BOOL for the boolean properties. The four LEFT JOINs to Users fill
            // in the names of the user, attendant, canceller and mover, and leave a name null
            // where no user matches. The Items join adds no columns.
            string selectQuery = $"SELECT ci.ID, ci.ConsumptionID, ci.Date, ci.UserID, ci.AttendantUserID, ci.ItemID, ci.ItemName, ci.ItemBarcode, ci.ItemAmount, ci.ItemUnitValue, ci.ItemTotalValue, CAST(ci.IsCanceled AS BOOL) as IsCanceled, ci.CanceledUserID, ci.MovedToConsumptionID, ci.MovedUserID, ci.ItemNotes, ci.ItemObservation, ci.PrinterNumbers, " +
                $"{(columnExists ?"ci.ItemInformation, ":string.Empty ) }" +//coluna criada por conta de atualização de versão 
                $"ci.ParentConsumptionItemID,CAST(ci.ExcludeBilling AS BOOL) as ExcludeBilling,CAST(ci.IsAdditionalItem AS BOOL) as IsAdditionalItem,u.Name as UserName, u2.Name as AttendantUserName, u3.Name as CanceledUserName, u4.Name as MovedUserName " +
                $"FROM {TablesEnum.ConsumptionItems.ToString("g")} ci " +
                $"LEFT JOIN {TablesEnum.Items.ToString("g")} i ON ci.ItemID = i.ID " +
                $"LEFT JOIN {TablesEnum.Users.ToString("g")} u ON ci.UserID = u.ID " +
                $"LEFT JOIN {TablesEnum.Users.ToString("g")} u2 ON ci.AttendantUserID = u2.ID " +
                $"LEFT JOIN {TablesEnum.Users.ToString("g")} u3 ON ci.CanceledUserID = u3.ID " +
                $"LEFT JOIN {TablesEnum.Users.ToString("g")} u4 ON ci.MovedUserID = u4.ID " +
                $"WHERE ci.ConsumptionID = {consumptionID} " +
                $"ORDER BY ci.ID DESC";
            // Rows come newest first (ID DESC), and GroupConsumptionItems keeps that order while
            // returning only top-level items.
            List<RalsaZo.Models.Sync.ConsumptionItem> consumptionItems = GroupConsumptionItems(ExecuteList<RalsaZo.Models.Sync.ConsumptionItem>(transaction, selectQuery));


            if (consumptionItems.Count > 0)
            {
                foreach (var consumptionItem in consumptionItems)
                {
                    // The structure is looked up for each item; null means the events table is
                    // absent, and ItemEvents is then left as loaded. Events are attached to
                    // top-level items only, not to their children.
                    var tableConsumptionItemsEvents = new Database(transaction).GetTableStructure("ConsumptionItemEvents");
                    if (tableConsumptionItemsEvents != null)
                    {
                        var consumptionItemEvents = new ConsumptionItemEvent(transaction).ListConsumptionItemEventsByConsumptionItemID(consumptionItem.ID);
                        consumptionItem.ItemEvents = consumptionItemEvents.ToList();
                    }
                }
            }

            return consumptionItems;
        }

        public int InsertConsumptionItem(RalsaZo.Models.Sync.ConsumptionItem consumptionItem)//https://stackoverflow.com/questions/692042/how-to-return-the-value-from-an-sqlcommands-insert-command
        {
            TablesEnum table = TablesEnum.ConsumptionItems;
            // This uses the same live-schema check as the listing. When ItemInformation is
            // missing, it is dropped from the column list so the generated INSERT does not name
            // it.
            bool columnExists = new Database(transaction).GetTableStructure("ConsumptionItems").ColumnDefitions.Any(x => x.Name == "ItemInformation");
            TableStructure tableStructure = UtilsDesktop.GetTableStructure(table);
            if (!columnExists) tableStructure.ColumnDefitions = tableStructure.ColumnDefitions.Where(x => x.Name != "ItemInformation").ToList();//coluna criada por conta de atualização de versão 

            string insert = GetSqlInsertOrUpdateFromObject(tableStructure, consumptionItem, SqlOperationType.Insert);

            // execute it and get id of last identity
            int rowsAffected = ExecuteNonQuery(transaction, insert);
            // The new ID is needed before the events loop, which copies it into each event's
            // ConsumptionItemID.
            consumptionItem.ID = GetLastInsertRowId(transaction);

            if (consumptionItem.ID == 0) throw new System.InvalidOperationException("Registro Consumption inserido, mas o ID não foi atualizado no objeto");

            var tableConsumptionItemsEvents = new Database(transaction).GetTableStructure("ConsumptionItemEvents");
            if (tableConsumptionItemsEvents != null)
            {

                // A null list is replaced on the caller's object, so after the call ItemEvents is
                // not null whenever the events table exists.
                if(consumptionItem.ItemEvents == null)
                {
                    consumptionItem.ItemEvents = new List<RalsaZo.Models.Sync.ItemEvent>();
                }
                if( consumptionItem.ItemEvents.Count > 0)
                {
                    foreach (var consumptionItemEvent in  consumptionItem.ItemEvents)
                    {
                        // ID 0 marks an event not yet stored, which is inserted and gets its own
                        // ID; any other ID is updated in place. Both branches first point the
                        // event at this item.
                        if (consumptionItemEvent.ID == 0)
                        {
                            consumptionItemEvent.ConsumptionItemID = consumptionItem.ID.ToString();
                            new ConsumptionItemEvent(transaction).InsertConsumptionItemEvent(consumptionItemEvent);
                        }
                        else
                        {
                            consumptionItemEvent.ConsumptionItemID = consumptionItem.ID.ToString();
                            new ConsumptionItemEvent(transaction).UpdateConsumptionItemEvent(consumptionItemEvent);
                        }
                    }
                }
                
            }

            return rowsAffected;
        }
        public int UpdateConsumptionItem(RalsaZo.Models.Sync.ConsumptionItem consumptionItem)
        {
            TablesEnum table = TablesEnum.ConsumptionItems;

            bool columnExists = new Database(transaction).GetTableStructure("ConsumptionItems").ColumnDefitions.Any(x => x.Name == "ItemInformation");
            TableStructure tableStructure = UtilsDesktop.GetTableStructure(table);
            if (!columnExists) tableStructure.ColumnDefitions = tableStructure.ColumnDefitions.Where(x => x.Name != "ItemInformation").ToList();//coluna criada por conta de atualização de versão 

            string sqlInsertOrUpdateFromObject = GetSqlInsertOrUpdateFromObject(tableStructure, consumptionItem, SqlOperationType.Update);
            // The generated UPDATE gets an extra condition, so the row changes only when its
            // ConsumptionID also matches. When it does not, rowsAffected is 0.
            sqlInsertOrUpdateFromObject = sqlInsertOrUpdateFromObject + $" and ConsumptionID = {consumptionItem.ConsumptionID}";
            int rowsAffected = ExecuteNonQuery(transaction, sqlInsertOrUpdateFromObject);

            var tableConsumptionItemsEvents = new Database(transaction).GetTableStructure("ConsumptionItemEvents");
            // The event sync is the same as in InsertConsumptionItem and uses the ID already on
            // the item.
            if (tableConsumptionItemsEvents != null)
            {
                if (consumptionItem.ItemEvents == null)
                {
                    consumptionItem.ItemEvents = new List<RalsaZo.Models.Sync.ItemEvent>();
                }

                if (consumptionItem.ItemEvents.Count > 0)
                {
                    foreach (var consumptionItemEvent in consumptionItem.ItemEvents)
                    {
                        if (consumptionItemEvent.ID == 0)
                        {
                            consumptionItemEvent.ConsumptionItemID = consumptionItem.ID.ToString();
                            new ConsumptionItemEvent(transaction).InsertConsumptionItemEvent(consumptionItemEvent);
                        }
                        else
                        {
                            consumptionItemEvent.ConsumptionItemID = consumptionItem.ID.ToString();
                            new ConsumptionItemEvent(transaction).UpdateConsumptionItemEvent(consumptionItemEvent);
                        }
                    }
                }
            }

            return rowsAffected;
        }

        /// <summary>
        /// Splits the flat list into items with and without a ParentConsumptionItemID, and sets
        /// each parent's ChildrenConsumptionItems to its matching children. Example: rows 5 (parent
        /// 3), 4 and 3 give [4, 3], with item 3 holding [5]. A child whose parent is not in the
        /// list appears nowhere in the result.
        /// </summary>
        private List<RalsaZo.Models.Sync.ConsumptionItem> GroupConsumptionItems(List<RalsaZo.Models.Sync.ConsumptionItem> consumptionItems)
        {
            // Both are deferred queries. The final ToList re-runs the filter over the same
            // objects, so the children assigned in the loop stay on the returned items.
            var parentItems = consumptionItems.Where(consumptionItem => consumptionItem.ParentConsumptionItemID == null);
            var childrenItems = consumptionItems.Where(consumptionItem => consumptionItem.ParentConsumptionItemID != null);

            foreach (var currentParentItem in parentItems)
            {
                currentParentItem.ChildrenConsumptionItems = childrenItems.Where(consumptionItem => consumptionItem.ParentConsumptionItemID == currentParentItem.ID).ToList();
            }

            return parentItems.ToList();
        }
    }
}
