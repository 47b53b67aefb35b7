using System;
using System.Collections.Generic;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// What is open on a tab (table Consumptions). A non-null OperationID means it is being paid.
    /// Items, Events, Client and StartUserName are not columns.
    /// </summary>
    public class Consumption
    {
        public long ID { get; set; }
        public DateTime StartDate { get; set; }
        public long StartUserID { get; set; }
        public DateTime? EndDate { get; set; }
        public long? EndUserID { get; set; }
        public bool IsCanceled { get; set; }
        public long? ClientQuantity { get; set; }
        public bool IsCourtesy { get; set; }
        public double? CourtesyLimit { get; set; }
        public long? CourtesyUserID { get; set; }
        public double? ConsumptionLimit { get; set; }
        public long? DeliveryTypeID { get; set; }
        public bool Block { get; set; }
        public string ClientCpf { get; set; }
        public string ClientCnpj { get; set; }
        public string ClientName { get; set; }
        public string ClientAlias { get; set; }
        public string ClientEmail { get; set; }
        public DateTime? BillRequestDate { get; set; }
        public DateTime? BillPrintDate { get; set; }
        public string BarTabNumber { get; set; }
        public string OperationID { get; set; }

        public string StartUserName { get; set; }
        public Client Client { get; set; }
        public List<ConsumptionItem> Items { get; set; }
        public List<ConsumptionEvent> Events { get; set; }
    }

    /// <summary>
    /// One item on a consumption (table ConsumptionItems). Add-ons point at their main item through
    /// ParentConsumptionItemID. The names, IsNew, Changed, Item, children and events are not columns.
    /// </summary>
    public class ConsumptionItem
    {
        public long ID { get; set; }
        public long ConsumptionID { get; set; }
        public DateTime Date { get; set; }
        public long UserID { get; set; }
        public long AttendantUserID { get; set; }
        public string ItemID { get; set; }
        public string ItemName { get; set; }
        public string ItemBarcode { get; set; }
        public double ItemAmount { get; set; }
        public double ItemUnitValue { get; set; }
        public double ItemTotalValue { get; set; }
        public bool IsCanceled { get; set; }
        public long? CanceledUserID { get; set; }
        public long? MovedToConsumptionID { get; set; }
        public long? MovedUserID { get; set; }
        public string ItemNotes { get; set; }
        public string ItemObservation { get; set; }
        public string PrinterNumbers { get; set; }
        public string ItemInformation { get; set; }
        public long? ParentConsumptionItemID { get; set; }
        public bool? ExcludeBilling { get; set; }
        public bool? IsAdditionalItem { get; set; }

        public string UserName { get; set; }
        public string AttendantUserName { get; set; }
        public string CanceledUserName { get; set; }
        public string MovedUserName { get; set; }
        public bool IsNew { get; set; }
        public bool Changed { get; set; }
        public Item Item { get; set; }
        public List<ConsumptionItem> ChildrenConsumptionItems { get; set; }
        public List<ItemEvent> ItemEvents { get; set; }
    }

    /// <summary>Event of one item, such as a move between tabs (table ConsumptionItemEvents).</summary>
    public class ItemEvent
    {
        public long ID { get; set; }
        public string ConsumptionItemID { get; set; }
        public int ReasonID { get; set; }
        public string Name { get; set; }
        public int UserID { get; set; }
        public DateTime Date { get; set; }
        public int BarTabNumberTo { get; set; }
        public int BarTabNumberFrom { get; set; }
    }

    /// <summary>Event of a whole consumption (table ConsumptionEvents).</summary>
    public class ConsumptionEvent
    {
        public long? ID { get; set; }
        public int? ReasonTypeID { get; set; }
        public long? ConsumptionID { get; set; }
        public string Name { get; set; }
        public long? UserID { get; set; }
        public DateTime? Date { get; set; }
        public int? BarTabNumberFrom { get; set; }
    }
}
