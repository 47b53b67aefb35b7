using System;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// A table/tab of the local server (table BarTabs). TotalValue, IsCourtesy, BillRequestDate,
    /// CourtesyUserName and ConsumptionOperationID are read-only values joined in by the queries.
    /// </summary>
    public class BarTab
    {
        public string ID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public long? ConsumptionID { get; set; }
        public bool? IsBartab { get; set; }
        public long? ParentIdBartab { get; set; }
        public long? PosSquareID { get; set; }
        public long? PosPrintQueueID { get; set; }

        public string ConsumptionOperationID { get; set; }
        public double? TotalValue { get; set; }
        public bool? IsCourtesy { get; set; }
        public DateTime? BillRequestDate { get; set; }
        public string CourtesyUserName { get; set; }
        public Consumption Consumption { get; set; }
    }

    /// <summary>Printer slot of a tab's kitchen tickets (table BarTabPrinters).</summary>
    public class BarTabPrinter
    {
        public string ID { get; set; }
        public long BarTabID { get; set; }
        public int PrinterNumber { get; set; }
    }

    /// <summary>Printer slot of a tab's bill (table ConsumptionPrinters).</summary>
    public class ConsumptionPrinter
    {
        public string ID { get; set; }
        public long BarTabID { get; set; }
        public int PrinterNumber { get; set; }
    }

    /// <summary>Reason offered when items are moved or cancelled (table BarTabChangeReasonList).</summary>
    public class BarTabChangeReason
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int? ReasonTypeID { get; set; }
    }
}
