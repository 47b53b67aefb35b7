/*
 * Consumption sent for a bar tab. It holds the users involved, client count and details, limits,
 * courtesy settings, delivery type, bill request date, operation and printer counts. It also
 * carries the items, events and client.
 */
using RalsaZo.Models.Sync;
using System;
using System.Collections.Generic;

namespace CyraRel.Models
{
    public class SendConsumptionRequest : BaseRequest
    {
        public long BarTabNumber { get; set; }
        public long UserID { get; set; }
        public long AttendantUserID { get; set; }
        public long ClientQuantity { get; set; }
        public double ConsumptionLimit { get; set; }
        public bool IsConsumptionUpdate { get; set; }
        public bool IsCourtesy { get; set; }
        /// <summary>
        /// Nullable, unlike ConsumptionLimit, so it can be left unset.
        /// </summary>
        public double? CourtesyLimit { get; set; }
        public long CourtesyUserID { get; set; }
        /// <summary>
        /// Nullable, so a consumption with no delivery type leaves this null.
        /// </summary>
        public long? DeliveryTypeID { get; set; }
        public string ClientName { get; set; }
        public string ClientAlias { get; set; }
        public string ClientCpf { get; set; }
        public string ClientCnpj { get; set; }
        public string ClientEmail { get; set; }
        public DateTime? BillRequestDate { get; set; }
        public string OperationID { get; set; }
        /// <summary>
        /// Has three states: null when unset, otherwise true or false.
        /// </summary>
        public bool? CancelBill { get; set; }
        public int CurrentPrinterCount { get; set; }
        public int TotalPrinterCount { get; set; }
        public bool Block { get; set; }
        public bool PrintConsumptionItems { get; set; }
        public List<ConsumptionItem> Items { get; set; }
        public List<ConsumptionEvent> Events { get; set; }
        public Client Client { get; set; }
    }
}
