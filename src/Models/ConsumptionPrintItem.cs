using RalsaZo.Models.Sync;
using System;
using System.Collections.Generic;

namespace CyraRel.Models
{
    /// <summary>What one kitchen ticket prints: the items of one order for one printer slot.</summary>
    public class ConsumptionPrintItem
    {
        public int CurrentPrinterCount { get; set; }
        public int TotalPrinterCount { get; set; }
        public Consumption Consumption { get; set; }
        public int PrinterNumber { get; set; }
        public long BarTabNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public List<ConsumptionItem> ListItems { get; set; }
        public List<ItemCategoryNote> ListItemCategoryNotes { get; set; }
    }
}
