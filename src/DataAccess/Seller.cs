/*
 * Reads every row and column of the Seller table into seller models on the caller's transaction,
 * with no filtering.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using static CyraRel.UtilsDesktop;
using RalsaZo.Utils;
using CyraRel.Models;
using RalsaZo.Models.Sync;

namespace CyraRel.DataAccess
{
    class Seller : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public Seller(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.Seller> ListSellers()
        {
            var sql = $@"SELECT * FROM {TablesEnum.Seller}";
            var sellers = ExecuteList<RalsaZo.Models.Sync.Seller>(transaction, sql);
            return sellers;
        }
    }
}
