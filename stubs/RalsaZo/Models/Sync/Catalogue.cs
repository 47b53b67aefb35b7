using System.Collections.Generic;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// A sale item (table Items). The tag, combo and combined lists are filled by the queries and
    /// are not columns.
    /// </summary>
    public class Item
    {
        public string ID { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public long? ItemCategoryID { get; set; }
        public double? SaleValue { get; set; }
        public string Unit { get; set; }
        public string PrinterNumbers { get; set; }
        public bool? IsCombo { get; set; }
        public bool IsCombined { get; set; }
        public bool? Active { get; set; }

        public List<ComboItem> ComboItems { get; set; }
        public List<ItemTag> TagList { get; set; }
        public List<AdditionalItemTag> AdditionalItemTagList { get; set; }
        public List<CombinedItemTag> CombinedItemTagList { get; set; }
    }

    /// <summary>Tag of an item (table ItemTags).</summary>
    public class ItemTag
    {
        public string ID { get; set; }
        public string TagID { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Additional-item tag (table AdditionalItemTags).</summary>
    public class AdditionalItemTag
    {
        public string AdditionalItemTagID { get; set; }
        public string TagID { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Combined-item tag (table CombinedItemTags).</summary>
    public class CombinedItemTag
    {
        public string CombinedItemTagID { get; set; }
        public string TagID { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Part of a combo (table ComboItems); Tags and ExtraTags are filled by the queries.</summary>
    public class ComboItem
    {
        public string ID { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public double ItemAmount { get; set; }
        public List<ComboItemTag> Tags { get; set; }
        public List<ComboItemTag> ExtraTags { get; set; }
    }

    /// <summary>Tag of a combo part (table ComboItemTags).</summary>
    public class ComboItemTag
    {
        public string ID { get; set; }
        public string ComboItemTagID { get; set; }
        public string ComboItemID { get; set; }
        public string TagID { get; set; }
        public bool IsExtra { get; set; }
    }

    /// <summary>Item category (table ItemCategory).</summary>
    public class ItemCategory
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string PrinterNumbers { get; set; }
    }

    /// <summary>Preset note of a category, printed on kitchen tickets (table ItemCategoryNote).</summary>
    public class ItemCategoryNote
    {
        public long ID { get; set; }
        public long? ItemCategoryID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Grid (table Grid).</summary>
    public class Grid
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int? Columns { get; set; }
        public int? Rows { get; set; }
    }

    /// <summary>Group of screen buttons (table ButtonGroups).</summary>
    public class ButtonGroup
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int OrderNumber { get; set; }
        public string Color { get; set; }
    }

    /// <summary>Screen button (table Buttons).</summary>
    public class Button
    {
        public string ID { get; set; }
        public long? ButtonGroupID { get; set; }
        public string Name { get; set; }
        public int OrderNumber { get; set; }
        public string Color { get; set; }
    }

    /// <summary>Item behind a button (table ButtonItem).</summary>
    public class ButtonItem
    {
        public string ID { get; set; }
        public long? ButtonID { get; set; }
        public long? ItemID { get; set; }
    }

    /// <summary>Printer slot of a button group (table ButtonGroupPrinters).</summary>
    public class ButtonGroupPrinter
    {
        public string ID { get; set; }
        public long? ButtonGroupID { get; set; }
        public int PrinterNumber { get; set; }
    }

    /// <summary>Printer slot of a combo button item (table ButtonItemComboPrinters).</summary>
    public class ButtonItemComboPrinter
    {
        public string ID { get; set; }
        public long? ButtonItemID { get; set; }
        public int PrinterNumber { get; set; }
    }

    /// <summary>Printer slot of a combo part behind a button (table ButtonComboItemPrinters).</summary>
    public class ButtonComboItemPrinter
    {
        public string ID { get; set; }
        public long? ComboItemID { get; set; }
        public int PrinterNumber { get; set; }
    }

    /// <summary>Service area (table Pos_Square).</summary>
    public class PosSquare
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool? Active { get; set; }
    }

    /// <summary>Print queue (table Pos_Print_Queue).</summary>
    public class PosPrintQueue
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string PrintQueue { get; set; }
        public string PrintQueueCopy { get; set; }
        public string PrintQueueContingency { get; set; }
        public int? PrintQuantity { get; set; }
        public bool? Active { get; set; }
    }

    /// <summary>Print queue of a service area (table Pos_Print_Queue_Square).</summary>
    public class PosPrintQueueSquare
    {
        public string ID { get; set; }
        public long? PosSquareID { get; set; }
        public string PosSquareName { get; set; }
        public long? PosPrintQueueID { get; set; }
        public string PosPrintQueueName { get; set; }
        public string PrintQueue { get; set; }
        public string PrintQueueCopy { get; set; }
        public string PrintQueueContingency { get; set; }
        public int? PrintQuantity { get; set; }
        public bool? Active { get; set; }
    }
}
