/*
 * Reads and writes consumption event rows through one DatabaseTransaction given at construction.
 * Listing filters by consumption ID, and inserting builds the SQL from the table structure and the
 * object, then writes the new row ID back into that object.
 */
using CyraRel.Models;
using System.Collections.Generic;
using RalsaZo.Models.Sync;
using System.Linq;

namespace CyraRel.DataAccess
{
    class ConsumptionEvent : BaseDataAccess
    {
        /// <summary>
        /// Every query of this instance runs on this transaction, so its reads and inserts are part
        /// of the caller's transaction.
        /// </summary>
        private DatabaseTransaction transaction;

        public ConsumptionEvent(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.ConsumptionEvent> ListConsumptionEventsByConsumptionID(long consumptionID)
        {
            string selectQuery = $"SELECT ci.ID, ci.ReasonTypeID, ci.ConsumptionID, ci.Name, ci.UserID, ci.Date, ci.BarTabNumberFrom " +
                $"FROM {TablesEnum.ConsumptionEvents.ToString("g")} ci " +
                $"WHERE ci.ConsumptionID = {consumptionID} ";
            // There is no ORDER BY, so rows come back in whatever order the database returns them.
            List <RalsaZo.Models.Sync.ConsumptionEvent>consumptionEvents= ExecuteList<RalsaZo.Models.Sync.ConsumptionEvent>(transaction, selectQuery);
            return consumptionEvents;
        }

        public int InsertConsumptionEvent(RalsaZo.Models.Sync.ConsumptionEvent consumptionEvent)//https://stackoverflow.com/questions/692042/how-to-return-the-value-from-an-sqlcommands-insert-command
        {
            TablesEnum table = TablesEnum.ConsumptionEvents;
            string insert = GetSqlInsertOrUpdateFromObject(UtilsDesktop.GetTableStructure(table), consumptionEvent, SqlOperationType.Insert);

            // execute it and get id of last identity
            int rowsAffected = ExecuteNonQuery(transaction, insert);
            // The ID is read on the same transaction right after the insert. A result of 0 counts
            // as failure and raises an exception instead of returning the row count.
            consumptionEvent.ID = GetLastInsertRowId(transaction);
            
            if(consumptionEvent.ID == 0) throw new System.InvalidOperationException("Registro Consumption inserido, mas o ID não foi atualizado no objeto");
            return rowsAffected;
        }
    }
}
