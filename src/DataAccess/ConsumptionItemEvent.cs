/*
 * Stores and reads the events of individual consumption items on a caller-supplied transaction.
 * ConsumptionItem uses it to load events for listed items and to insert or update them when an
 * item is saved.
 */
using CyraRel.Models;
using System.Collections.Generic;
using RalsaZo.Models.Sync;
using System.Linq;

namespace CyraRel.DataAccess
{
    class ConsumptionItemEvent : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ConsumptionItemEvent(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }
        public List<RalsaZo.Models.Sync.ItemEvent> ListConsumptionItemEventsByConsumptionItemID(long consumptionItemID)
        {
            // The query filters only by consumption item ID and requests no ordering.
            string selectQuery = $"SELECT ci.ID, ci.ConsumptionItemID, ci.ReasonID, ci.Name, ci.UserID, ci.Date, ci.BarTabNumberTo, ci.BarTabNumberFrom " +
                $"FROM {TablesEnum.ConsumptionItemEvents.ToString("g")} ci " +
                $"WHERE ci.ConsumptionItemID = {consumptionItemID} ";
            List<RalsaZo.Models.Sync.ItemEvent> consumptionItemEvents = ExecuteList<RalsaZo.Models.Sync.ItemEvent>(transaction, selectQuery);
            return consumptionItemEvents;
        }

        public int InsertConsumptionItemEvent(RalsaZo.Models.Sync.ItemEvent consumptionItemEvent)//https://stackoverflow.com/questions/692042/how-to-return-the-value-from-an-sqlcommands-insert-command
        {
            TablesEnum table = TablesEnum.ConsumptionItemEvents;
            string insert = GetSqlInsertOrUpdateFromObject(UtilsDesktop.GetTableStructure(table), consumptionItemEvent, SqlOperationType.Insert);
                         
            // execute it and get id of last identity
            int rowsAffected = ExecuteNonQuery(transaction, insert);
            // The ID is written into the passed object, so a later save of the same item sees a
            // non-zero ID and updates the event instead of inserting it again.
            consumptionItemEvent.ID = GetLastInsertRowId(transaction);

            // A zero ID aborts with an exception even though the row was already written.
            if (consumptionItemEvent.ID == 0) throw new System.InvalidOperationException("Registro Consumption inserido, mas o ID não foi atualizado no objeto");
            return rowsAffected;
        }


        public int UpdateConsumptionItemEvent(RalsaZo.Models.Sync.ItemEvent consumptionItemEvent)
        {
            TablesEnum table = TablesEnum.ConsumptionItemEvents;
            // The generated statement runs as is; unlike the item update, it gets no
            // ConsumptionItemID condition.
            string sqlInsertOrUpdateFromObject = GetSqlInsertOrUpdateFromObject(UtilsDesktop.GetTableStructure(table), consumptionItemEvent, SqlOperationType.Update);

            int rowsAffected = ExecuteNonQuery(transaction, sqlInsertOrUpdateFromObject);
            return rowsAffected;
        }
    }
}
