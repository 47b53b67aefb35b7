namespace CyraRel.DataAccess
{
    using CyraRel.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    /// <summary>
    /// Read access to the print records of consumptions.
    /// </summary>
    internal class ConsumptionPrinter : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public ConsumptionPrinter(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        /// <summary>
        /// Lista todas as impressões que constam no banco de dados.
        /// </summary>
        /// <returns>Uma lista com as impressões que foram gravadas no banco de dados</returns>
        public List<RalsaZo.Models.Sync.ConsumptionPrinter> ListConsumptionPrinters()
        {
            var sql = $"SELECT * FROM {RalsaZo.Models.Sync.TablesEnum.ConsumptionPrinters.ToString()}";
            var result = ExecuteList<RalsaZo.Models.Sync.ConsumptionPrinter>(transaction, sql);
            return result;
        }

        /// <summary>
        /// Lista todas as impresões de uma comanda que constam no banco de dados.
        /// </summary>
		public List<RalsaZo.Models.Sync.ConsumptionPrinter> ListConsumptionPrintersOfBarTab(long bartabNumber)
		{
			// Matches by the tab's visible number, not its ID, so every tab sharing that number is
			// included.
			var sql = $"SELECT * FROM {RalsaZo.Models.Sync.TablesEnum.ConsumptionPrinters.ToString()} WHERE BarTabID IN (SELECT ID FROM {RalsaZo.Models.Sync.TablesEnum.BarTabs.ToString()} WHERE NUMBER = {bartabNumber})";
			var result = ExecuteList<RalsaZo.Models.Sync.ConsumptionPrinter>(transaction, sql);
			return result;
		}
	}
}
