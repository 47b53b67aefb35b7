/*
 * Reads and maintains bar tabs (BarTabs rows) and the consumption records linked to them through
 * ConsumptionID. Each method builds SQL as a string and runs it through the BaseDataAccess helpers
 * in one transaction supplied by the caller. The listing and lookup methods join Consumptions, and
 * in one case Users and ConsumptionItems, to add consumption fields to each tab. The cleanup
 * methods remove tabs that have no consumption, and consumptions and items that no tab references.
 * DeleteInactiveConsumptionItems has to run before DeleteInactiveConsumptions. UpdateBarTab shapes
 * its column list to match the live table schema.
 */
namespace CyraRel.DataAccess
{
    using CyraRel.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using RalsaZo.Models.Sync;
    using CyraRel.Utils;
    using System.Text;
    using System.Data.SQLite;

    internal class BarTab : BaseDataAccess
    {
        /// <summary>
        /// The caller creates and owns this transaction; no method here commits, rolls back or
        /// disposes it, so every statement of one instance shares it.
        /// </summary>
        private DatabaseTransaction transaction;

        public BarTab(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        /// <summary>
        /// Lista todas as comandas (BarTabs) que constam no banco de dados.
        /// </summary>
        public List<RalsaZo.Models.Sync.BarTab> ListBarTabs()
        {
            // TotalValue is a correlated sum over the tab's non-canceled items, so items of 10.00
            // and 5.50 plus a canceled 3.00 give 15.50; with no such items SUM yields NULL. The
            // LEFT JOINs keep tabs that have no consumption or no courtesy user and leave those
            // columns null, and Number > 0 drops rows numbered zero or below.
            var sql = $"SELECT b.*, c.OperationID as ConsumptionOperationID, (SELECT SUM(x.ItemTotalValue) FROM ConsumptionItems x WHERE x.ConsumptionID = b.ConsumptionID AND x.isCanceled = 0) as TotalValue, c.IsCourtesy as IsCourtesy, c.BillRequestDate as BillRequestDate, u.Name as CourtesyUserName FROM {TablesEnum.BarTabs.ToString()} b LEFT JOIN {TablesEnum.Consumptions.ToString()} c ON b.ConsumptionID = c.ID LEFT JOIN {TablesEnum.Users.ToString()} u ON c.CourtesyUserID = u.ID WHERE b.Number > 0 ORDER BY b.Number";
            var result = ExecuteList<RalsaZo.Models.Sync.BarTab>(transaction, sql);
            return result;
        }

		public RalsaZo.Models.Sync.BarTab GetBarTabByNumber(long number)
		{
			// The LEFT JOIN returns the tab even without a linked consumption, whereas
			// GetBarTabByConsumptionID uses an INNER JOIN and finds nothing unless the
			// Consumptions row exists.
			var sql = $"SELECT b.*, c.OperationID as ConsumptionOperationID, c.IsCourtesy as IsCourtesy FROM {TablesEnum.BarTabs.ToString()} b LEFT JOIN {TablesEnum.Consumptions.ToString()} c ON b.ConsumptionID = c.ID WHERE Number = {number}";
			var result = ExecuteFirstOrDefault<RalsaZo.Models.Sync.BarTab>(transaction, sql);
			return result;
		}

		public RalsaZo.Models.Sync.BarTab GetBarTabByConsumptionID(long consumptionID)
		{
			var sql = $"SELECT b.*, c.OperationID as ConsumptionOperationID, c.IsCourtesy as IsCourtesy FROM {TablesEnum.BarTabs.ToString()} b INNER JOIN {TablesEnum.Consumptions.ToString()} c ON b.ConsumptionID = c.ID WHERE b.ConsumptionID = {consumptionID}";
			var result = ExecuteFirstOrDefault<RalsaZo.Models.Sync.BarTab>(transaction, sql);
			return result;
		}

		/// <summary>
		/// Resgata as comandas que têm uma conta de consumo
		/// </summary>
		public List<RalsaZo.Models.Sync.BarTab> GetBarTabWithConsumption()
        {
            // A NULL ConsumptionID fails the > 0 test, so this set and the NULL-or-0 set deleted
            // by DeleteBarTabWithoutConsumption together cover every tab except those with a
            // negative ConsumptionID.
            var sql = $"SELECT * FROM {TablesEnum.BarTabs.ToString()} WHERE ConsumptionID > 0";
            var result = ExecuteList<RalsaZo.Models.Sync.BarTab>(transaction, sql);
            return result;
        }

        /// <summary>
        /// Remove todas as comandas que não têm uma conta de consumo
        /// </summary>
        public int DeleteBarTabWithoutConsumption()
        {
            var sql = $"DELETE FROM {TablesEnum.BarTabs.ToString()} WHERE ConsumptionID IS NULL or ConsumptionID = 0";
            var result = ExecuteNonQuery(transaction, sql);
            return result;
        }

        public int DeleteInactiveConsumptions()
        {
            // The LEFT JOIN with b.ID IS NULL finds consumptions that no tab points to; only the
            // ID column is selected, and it is read into ConsumptionItem objects just to carry it.
            var inactiveConsumptions = ExecuteList<RalsaZo.Models.Sync.ConsumptionItem>(transaction, "SELECT c.ID FROM Consumptions c LEFT JOIN BarTabs b ON b.ConsumptionID = c.ID WHERE b.ID IS NULL");
            var inactiveConsumptionIds = inactiveConsumptions.Select(x => x.ID).ToList();

            if (inactiveConsumptionIds.Count() == 0)
                return 0;

            if (inactiveConsumptionIds.Count == 0)
                return 0;

            StringBuilder inactiveConsumptionIdsToDelete = new StringBuilder();

            inactiveConsumptionIds.ForEach(consumptionID =>
            {
                inactiveConsumptionIdsToDelete.Append($"{consumptionID},");
            });

            // The IDs become one comma-separated IN list, and Substring cuts the trailing comma,
            // so 4, 7, 9 give "4,7,9," and then "4,7,9". The early return above keeps Substring
            // from getting a length of -1 on an empty builder.
            return ExecuteNonQuery(transaction, $"DELETE FROM Consumptions WHERE ID IN ({inactiveConsumptionIdsToDelete.ToString().Substring(0, inactiveConsumptionIdsToDelete.Length - 1)})");
        }

        public int DeleteInactiveConsumptionItems()
        {
            // This reaches items only through a Consumptions row that still exists, so their
            // orphan consumptions must not be deleted yet; the IDs are then joined and trimmed as
            // in DeleteInactiveConsumptions.
            var inactiveConsumptionItems = ExecuteList<RalsaZo.Models.Sync.ConsumptionItem>(transaction, "SELECT ci.ID FROM Consumptions c LEFT JOIN BarTabs b ON b.ConsumptionID = c.ID INNER JOIN ConsumptionItems ci ON c.ID = ci.ConsumptionID WHERE b.ID IS NULL");
            var inactiveConsumptionItemIds = inactiveConsumptionItems.Select(x => x.ID).ToList();

            if (inactiveConsumptionItemIds.Count() == 0)
                return 0;

            if (inactiveConsumptionItemIds.Count == 0)
                return 0;

            StringBuilder inactiveConsumptionItemIdsToDelete = new StringBuilder();

            inactiveConsumptionItemIds.ForEach(consumptionItemID =>
            {
                inactiveConsumptionItemIdsToDelete.Append($"{consumptionItemID},");
            });

            return ExecuteNonQuery(transaction, $"DELETE FROM ConsumptionItems WHERE ID IN ({inactiveConsumptionItemIdsToDelete.ToString().Substring(0, inactiveConsumptionItemIdsToDelete.Length - 1)})");
        }

        /// <summary>
        /// Atualiza os dados da comanda de acordo com as informações passadas por parâmetro
        /// </summary>
        public int UpdateBarTab(RalsaZo.Models.Sync.BarTab barTab)
        {
            var table = TablesEnum.BarTabs;

            // Each flag asks the live BarTabs schema whether an optional column exists; the name
            // comparisons are exact and case-sensitive.
            bool hasIsBarTabColumn = new Database(transaction).GetTableStructure("BarTabs").ColumnDefitions.Any(x => x.Name == "IsBartab");
            bool hasParentIdBartabColumn = new Database(transaction).GetTableStructure("BarTabs").ColumnDefitions.Any(x => x.Name == "ParentIdBartab");
            bool hasPosSquareIDColumn = new Database(transaction).GetTableStructure("BarTabs").ColumnDefitions.Any(x => x.Name == "PosSquareID");
            bool hasPosPrintQueueIDColumn = new Database(transaction).GetTableStructure("BarTabs").ColumnDefitions.Any(x => x.Name == "PosPrintQueueID");

            // The UPDATE is generated from this column list; columns the live table lacks are
            // filtered out below so the statement never names them, and on a table without
            // PosSquareID that column is simply not written.
            var barTabStructure = UtilsDesktop.GetTableStructure(table);

            if(!hasIsBarTabColumn)
                barTabStructure.ColumnDefitions = barTabStructure.ColumnDefitions.Where(x => x.Name != "IsBartab").ToList();
            if (!hasParentIdBartabColumn)
                barTabStructure.ColumnDefitions = barTabStructure.ColumnDefitions.Where(x => x.Name != "ParentIdBartab").ToList();
            if (!hasPosSquareIDColumn)
                barTabStructure.ColumnDefitions = barTabStructure.ColumnDefitions.Where(x => x.Name != "PosSquareID").ToList();
			if (!hasPosPrintQueueIDColumn)
				barTabStructure.ColumnDefitions = barTabStructure.ColumnDefitions.Where(x => x.Name != "PosPrintQueueID").ToList();

			var sql = GetSqlInsertOrUpdateFromObject(barTabStructure, barTab, Models.SqlOperationType.Update);
            var result = ExecuteNonQuery(transaction, sql);
            return result;
        }
    }
}
