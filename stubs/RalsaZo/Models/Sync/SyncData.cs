using System.Collections.Generic;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// The data the PDV pushes through SyncDesktop: one list per local table, named as the table,
    /// and for a partial sync the ids to keep in each table (&lt;Name&gt;IdsList). A list the PDV
    /// leaves out is empty.
    /// </summary>
    public class SyncData
    {
        public List<Company> Company { get; set; } = new List<Company>();
        public List<long> CompanyIdsList { get; set; } = new List<long>();
        public List<User> Users { get; set; } = new List<User>();
        public List<long> UsersIdsList { get; set; } = new List<long>();
        public List<Seller> Seller { get; set; } = new List<Seller>();
        public List<long> SellerIdsList { get; set; } = new List<long>();
        public List<ItemCategory> ItemCategory { get; set; } = new List<ItemCategory>();
        public List<long> ItemCategoryIdsList { get; set; } = new List<long>();
        public List<ItemCategoryNote> ItemCategoryNote { get; set; } = new List<ItemCategoryNote>();
        public List<long> ItemCategoryNoteIdsList { get; set; } = new List<long>();
        public List<Item> Items { get; set; } = new List<Item>();
        public List<long> ItemsIdsList { get; set; } = new List<long>();
        public List<ItemTag> ItemTags { get; set; } = new List<ItemTag>();
        public List<long> ItemTagsIdsList { get; set; } = new List<long>();
        public List<AdditionalItemTag> AdditionalItemTags { get; set; } = new List<AdditionalItemTag>();
        public List<long> AdditionalItemTagsIdsList { get; set; } = new List<long>();
        public List<CombinedItemTag> CombinedItemTags { get; set; } = new List<CombinedItemTag>();
        public List<long> CombinedItemTagsIdsList { get; set; } = new List<long>();
        public List<ComboItem> ComboItems { get; set; } = new List<ComboItem>();
        public List<long> ComboItemsIdsList { get; set; } = new List<long>();
        public List<ComboItemTag> ComboItemTags { get; set; } = new List<ComboItemTag>();
        public List<long> ComboItemTagsIdsList { get; set; } = new List<long>();
        public List<Grid> Grid { get; set; } = new List<Grid>();
        public List<long> GridIdsList { get; set; } = new List<long>();
        public List<ButtonGroup> ButtonGroups { get; set; } = new List<ButtonGroup>();
        public List<long> ButtonGroupsIdsList { get; set; } = new List<long>();
        public List<Button> Buttons { get; set; } = new List<Button>();
        public List<long> ButtonsIdsList { get; set; } = new List<long>();
        public List<ButtonItem> ButtonItem { get; set; } = new List<ButtonItem>();
        public List<long> ButtonItemIdsList { get; set; } = new List<long>();
        public List<ButtonGroupPrinter> ButtonGroupPrinters { get; set; } = new List<ButtonGroupPrinter>();
        public List<long> ButtonGroupPrintersIdsList { get; set; } = new List<long>();
        public List<ButtonItemComboPrinter> ButtonItemComboPrinters { get; set; } = new List<ButtonItemComboPrinter>();
        public List<long> ButtonItemComboPrintersIdsList { get; set; } = new List<long>();
        public List<ButtonComboItemPrinter> ButtonComboItemPrinters { get; set; } = new List<ButtonComboItemPrinter>();
        public List<long> ButtonComboItemPrintersIdsList { get; set; } = new List<long>();
        public List<BarTab> BarTabs { get; set; } = new List<BarTab>();
        public List<long> BarTabsIdsList { get; set; } = new List<long>();
        public List<BarTabPrinter> BarTabPrinters { get; set; } = new List<BarTabPrinter>();
        public List<long> BarTabPrintersIdsList { get; set; } = new List<long>();
        public List<BarTabChangeReason> BarTabChangeReasonList { get; set; } = new List<BarTabChangeReason>();
        public List<long> BarTabChangeReasonListIdsList { get; set; } = new List<long>();
        public List<ConsumptionPrinter> ConsumptionPrinters { get; set; } = new List<ConsumptionPrinter>();
        public List<long> ConsumptionPrintersIdsList { get; set; } = new List<long>();
        public List<PosSquare> Pos_Square { get; set; } = new List<PosSquare>();
        public List<long> Pos_SquareIdsList { get; set; } = new List<long>();
        public List<PosPrintQueue> Pos_Print_Queue { get; set; } = new List<PosPrintQueue>();
        public List<long> Pos_Print_QueueIdsList { get; set; } = new List<long>();
        public List<PosPrintQueueSquare> Pos_Print_Queue_Square { get; set; } = new List<PosPrintQueueSquare>();
        public List<long> Pos_Print_Queue_SquareIdsList { get; set; } = new List<long>();
    }
}
