namespace CyraRel.DataAccess
{
	using CyraRel.Models;
	using System.Collections.Generic;
	using RalsaZo.Models.Sync;
	using CyraRel.Utils;
	using System.Data.SQLite;

	/// <summary>
	/// Read access to the reasons a bar tab can be changed.
	/// </summary>
	internal class BarTabChangeReason : BaseDataAccess
	{
		private DatabaseTransaction transaction;

		public BarTabChangeReason(DatabaseTransaction transaction)
		{
			this.transaction = transaction;
		}

		/// <summary>
		/// Lista todas as razões pelo os quais uma comanda pode ser alterada
		/// </summary>
		/// <returns>Uma lista com as razões de uma comanda ser alterada</returns>
		public List<RalsaZo.Models.Sync.BarTabChangeReason> ListBarTabChangeReason()
		{
			var sql = $"SELECT * FROM {TablesEnum.BarTabChangeReasonList.ToString()}";
			var result = ExecuteList<RalsaZo.Models.Sync.BarTabChangeReason>(transaction, sql);
			return result;
		}
	}
}
