/*
 * Looks up one active print queue by ID on the caller's transaction. It returns the queue's name,
 * its main, copy and contingency queue fields, and its print quantity.
 */
using System.Data.SQLite;
using static CyraRel.UtilsDesktop;
using RalsaZo.Utils;
using CyraRel.Models;
using RalsaZo.Models.Sync;

namespace CyraRel.DataAccess
{
    class PosPrintQueue : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public PosPrintQueue(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public RalsaZo.Models.Sync.PosPrintQueue PosPrintQueueID(int posPrintQueueID)
        {
            // Only rows with Active = 1 match, so an inactive queue gives the same result as an ID
            // that does not exist.
            var query = "SELECT psq.ID, psq.Name, psq.PrintQueue, psq.PrintQueueCopy, psq.PrintQueueContingency, psq.PrintQuantity FROM " + TablesEnum.Pos_Print_Queue.ToString() + " psq WHERE psq.Active = 1 AND psq.ID = " + posPrintQueueID.ToString();
            var posPrintQueue = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.PosPrintQueue>(this.transaction, query);
            return posPrintQueue;
        }
    }
}
