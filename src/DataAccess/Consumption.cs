/*
 * Reads and writes consumption records on one transaction, loading each record's items through
 * ConsumptionItem and, in GetConsumptionByID only, its events through ConsumptionEvent when that
 * table exists. Lookups by operation ID double single quotes in the value and treat null as an
 * empty string. Inserts and updates take their column layout from UtilsDesktop.GetTableStructure
 * but first drop Block when the live Consumptions table lacks it, so databases without that column
 * still accept the statement; insert then reads the new row id back into the object.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraRel.DataAccess
{
    internal class Consumption : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public Consumption(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        /// <summary>
        /// Open consumptions are the rows whose EndDate is NULL; their items are not loaded here.
        /// </summary>
        public List<RalsaZo.Models.Sync.Consumption> ListConsumptionsOpen()
        {
            string sql = string.Format("SELECT * FROM {0} WHERE EndDate IS NULL", TablesEnum.Consumptions);
            List<RalsaZo.Models.Sync.Consumption> ret = ExecuteList<RalsaZo.Models.Sync.Consumption>(transaction, sql);

            return ret;
        }

        public RalsaZo.Models.Sync.Consumption GetConsumptionByID(long id)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE ID = {1}", TablesEnum.Consumptions, id);
            RalsaZo.Models.Sync.Consumption itemRet = ExecuteFirstOrDefault<RalsaZo.Models.Sync.Consumption>(transaction, sql);
            if (itemRet != null)
            {
                itemRet.Items = new ConsumptionItem(transaction).ListConsumptionItemsByConsumptionID(itemRet.ID);

                // V.2.5.x - Gambiarra para quando o Client/Interface ainda não sincronizou a tabela ConsumptionEvents (Por enquanto esse eventSelection é exclusivo do PDV
                var consumptionEventsTableStructure = new Database(transaction).GetTableStructure("ConsumptionEvents");
                // A null structure means the table is not there; Events is then left at whatever
                // the model gives it by default.
                if (consumptionEventsTableStructure != null)
				{
                    itemRet.Events = new ConsumptionEvent(transaction).ListConsumptionEventsByConsumptionID(itemRet.ID);
                }
            }

            return itemRet;
        }

        /// <summary>
        /// Returns only the first match when several consumptions share the operation ID;
        /// GetConsumptionsByOperationID returns all of them with items, and
        /// GetListConsumptionByOperationID all of them without items.
        /// </summary>
        public RalsaZo.Models.Sync.Consumption GetConsumptionByOperationID(string operationID)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE OperationID = '{1}'", TablesEnum.Consumptions, (operationID ?? string.Empty).Replace("'", "''"));
            RalsaZo.Models.Sync.Consumption itemRet = ExecuteFirstOrDefault<RalsaZo.Models.Sync.Consumption>(transaction, sql);
            if (itemRet != null)
                itemRet.Items = new ConsumptionItem(transaction).ListConsumptionItemsByConsumptionID(itemRet.ID);

            return itemRet;
        }

        public List<RalsaZo.Models.Sync.Consumption> GetConsumptionsByOperationID(string operationID)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE OperationID = '{1}'", TablesEnum.Consumptions, (operationID ?? string.Empty).Replace("'", "''"));
            List<RalsaZo.Models.Sync.Consumption> itemsRet = ExecuteList<RalsaZo.Models.Sync.Consumption>(transaction, sql);
            if (itemsRet != null)
            {
                // Each consumption triggers its own item query, one per row returned.
                foreach (var item in itemsRet)
                    item.Items = new ConsumptionItem(transaction).ListConsumptionItemsByConsumptionID(item.ID);
            }

            return itemsRet;
        }

        public List<RalsaZo.Models.Sync.Consumption> GetListConsumptionByOperationID(string operationID)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE OperationID = '{1}'", TablesEnum.Consumptions, (operationID ?? string.Empty).Replace("'", "''"));
            List<RalsaZo.Models.Sync.Consumption> itemsRet = ExecuteList<RalsaZo.Models.Sync.Consumption>(transaction, sql);

            return itemsRet;
        }

        /// <summary>
        /// Returns the rows affected by the INSERT and then sets consumption.ID from
        /// last_insert_rowid(); when the ID is 0 or null before the call, the key column is left
        /// out of the INSERT and SQLite assigns it.
        /// </summary>
        public int InsertConsumption(RalsaZo.Models.Sync.Consumption consumption)
        {
            var tableStructure = CyraRel.UtilsDesktop.GetTableStructure(TablesEnum.Consumptions);

            // Compares the column name exactly, with case, against the columns of the live
            // Consumptions table read through Database.
            var hasBlockColumn = new Database(transaction).GetTableStructure("Consumptions")
                                                          .ColumnDefitions.Any(x => x.Name == "Block");
            if(!hasBlockColumn)
                tableStructure.ColumnDefitions = tableStructure.ColumnDefitions.Where(x => x.Name != "Block").ToList();

            string sql = this.GetSqlInsertOrUpdateFromObject(tableStructure, consumption, Models.SqlOperationType.Insert);

            int ret = this.ExecuteNonQuery(transaction, sql);
            consumption.ID = this.GetLastInsertRowId(transaction);

            // An ID of 0 means last_insert_rowid() reported no insert on this connection, so the
            // new row's id could not be read back.
            if (consumption.ID == 0)
                throw new InvalidOperationException("Registro Consumption inserido, mas o ID não foi atualizado no objeto");

            return ret;
        }

        /// <summary>
        /// Builds UPDATE ... SET for every non-key column WHERE key equals consumption's key, with
        /// the same Block filtering as insert; properties left null become NULL in the row. Returns
        /// the rows affected, 0 when no row has that key.
        /// </summary>
        public int UpdateConsumption(RalsaZo.Models.Sync.Consumption consumption)
        {
            var tableStructure = CyraRel.UtilsDesktop.GetTableStructure(TablesEnum.Consumptions);

            var hasBlockColumn = new Database(transaction).GetTableStructure("Consumptions")
                                                          .ColumnDefitions.Any(x => x.Name == "Block");
            if (!hasBlockColumn)
                tableStructure.ColumnDefitions = tableStructure.ColumnDefitions.Where(x => x.Name != "Block").ToList();


            string sql = this.GetSqlInsertOrUpdateFromObject(tableStructure, consumption, Models.SqlOperationType.Update);

            int ret = this.ExecuteNonQuery(transaction, sql);

            return ret;
        }
    }
}
