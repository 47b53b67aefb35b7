using RalsaZo.Models.Sync;
using System.Collections.Generic;

namespace CyraRel.Models
{
    /// <summary>
    /// The delivery order and its items as the client holds them; new, changed and removed items
    /// are printed on the printers named in each item's PrinterNumbers.
    /// </summary>
    public class PrintDeliveryConsumptionKitchenChangesRequest : BaseRequest
    {
        public DeliveryConsumption DeliveryConsumption { get; set; }
        public List<ConsumptionItem> ConsumptionItems { get; set; }
        public int CurrentPrinterCount { get; set; }
        public int TotalPrinterCount { get; set; }
    }
}
