using RalsaZo.Models.Sync;
using System;
using System.Collections.Generic;

namespace CyraRel.Models
{
    /// <summary>What the bill ("CONFERENCIA DE MESA") of one tab prints, on one printer slot.</summary>
    public class BarTabConsumptionPrint
    {
        public List<Company> Companies { get; set; }
        public Consumption Consumption { get; set; }
        public long BarTabNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public List<ConsumptionItem> ListItems { get; set; }
        public string attendant { get; set; }
        public int PrinterNumber { get; set; }
    }
}
