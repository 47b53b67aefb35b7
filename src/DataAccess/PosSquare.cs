/*
 * Fetches the ID and name of one active POS square by its ID, using the caller's transaction.
 */
using System.Data.SQLite;
using static CyraRel.UtilsDesktop;
using RalsaZo.Utils;
using CyraRel.Models;
using RalsaZo.Models.Sync;

namespace CyraRel.DataAccess
{
    class PosSquare : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public PosSquare(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public RalsaZo.Models.Sync.PosSquare PosSquareID(int posSquareID)
        {
            // Only rows with Active = 1 match, so an inactive square gives the same result as a
            // missing one.
            var query = "SELECT ps.ID, ps.Name FROM " + TablesEnum.Pos_Square.ToString() + " ps WHERE ps.Active =  1 AND ps.ID = " + posSquareID.ToString();
            var posSquare = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.PosSquare>(this.transaction, query);
            return posSquare;
        }
    }
}
