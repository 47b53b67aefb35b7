/*
 * Lists the active rows that link POS squares to print queues, optionally narrowed by square and
 * by queue, on the caller's transaction.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using static CyraRel.UtilsDesktop;
using RalsaZo.Utils;
using CyraRel.Models;
using RalsaZo.Models.Sync;

namespace CyraRel.DataAccess
{
    class PosPrintQueueSquare : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public PosPrintQueueSquare(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        /// <summary>
        /// Each filter is added only when its argument is above zero, so zero or a negative value
        /// means any. For example, (5, 0) returns every active queue linked to square 5, and (0, 0)
        /// returns every active link.
        /// </summary>
        public List<RalsaZo.Models.Sync.PosPrintQueueSquare> GetPosPrintQueueSquare(int posSquareID, int posPrintQueueID = 0)
        {
            var query = "SELECT pqs.ID, pqs.PosSquareID, pqs.PosSquareName, pqs.PosPrintQueueID, pqs.PosPrintQueueName, pqs.PrintQueue, pqs.PrintQueueCopy, pqs.PrintQueueContingency, pqs.PrintQuantity FROM " + TablesEnum.Pos_Print_Queue_Square.ToString() + " pqs WHERE pqs.Active = 1";
            if (posSquareID > 0) query += " AND pqs.PosSquareID = " + posSquareID.ToString();
            if (posPrintQueueID > 0) query += " AND pqs.PosPrintQueueID = " + posPrintQueueID.ToString();
            var posPrintQueueSquare = this.ExecuteList<RalsaZo.Models.Sync.PosPrintQueueSquare>(this.transaction, query);
            return posPrintQueueSquare;
        }
    }
}
