using System.Collections.Generic;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// The data the PDV pushes through SyncDesktop: one list per local table, named as the table,
    /// and for a partial sync the ids to keep in each table (&lt;Name&gt;IdsList).
    /// </summary>
    public class SyncData
    {
        public List<Company> Company { get; set; }
        public List<long> CompanyIdsList { get; set; }
        public List<User> Users { get; set; }
        public List<long> UsersIdsList { get; set; }
        public List<Seller> Seller { get; set; }
        public List<long> SellerIdsList { get; set; }
        public List<ItemCategory> ItemCategory { get; set; }
        public List<long> ItemCategoryIdsList { get; set; }
        public List<ItemCategoryNote> ItemCategoryNote { get; set; }
        public List<long> ItemCategoryNoteIdsList { get; set; }
        public List<Item> Items { get; set; }
        public List<long> ItemsIdsList { get; set; }
        public List<ItemTag> ItemTags { get; set; }
        public List<long> ItemTagsIdsList { get; set; }
        public List<AdditionalItemTag> AdditionalItemTags { get; set; }
        public List<long> AdditionalItemTagsIdsList { get; set; }
        public List<CombinedItemTag> CombinedItemTags { get; set; }
        public List<long> CombinedItemTagsIdsList { get; set; }
        public List<ComboItem> ComboItems { get; set; }
        public List<long> ComboItemsIdsList { get; set; }
        public List<ComboItemTag> ComboItemTags { get; set; }
        public List<long> ComboItemTagsIdsList { get; set; }
        public List<Grid> Grid { get; set; }
        public List<long> GridIdsList { get; set; }
        public List<ButtonGroup> ButtonGroups { get; set; }
        public List<long> ButtonGroupsIdsList { get; set; }
        public List<Button> Buttons { get; set; }
        public List<long> ButtonsIdsList { get; set; }
        public List<ButtonItem> ButtonItem { get; set; }
        public List<long> ButtonItemIdsList { get; set; }
        public List<ButtonGroupPrinter> ButtonGroupPrinters { get; set; }
        public List<long> ButtonGroupPrintersIdsList { get; set; }
        public List<ButtonItemComboPrinter> ButtonItemComboPrinters { get; set; }
        public List<long> ButtonItemComboPrintersIdsList { get; set; }
        public List<ButtonComboItemPrinter> ButtonComboItemPrinters { get; set; }
        public List<long> ButtonComboItemPrintersIdsList { get; set; }
        public List<BarTab> BarTabs { get; set; }
        public List<long> BarTabsIdsList { get; set; }
        public List<BarTabPrinter> BarTabPrinters { get; set; }
        public List<long> BarTabPrintersIdsList { get; set; }
        public List<BarTabChangeReason> BarTabChangeReasonList { get; set; }
        public List<long> BarTabChangeReasonListIdsList { get; set; }
        public List<ConsumptionPrinter> ConsumptionPrinters { get; set; }
        public List<long> ConsumptionPrintersIdsList { get; set; }
        public List<PosSquare> Pos_Square { get; set; }
        public List<long> Pos_SquareIdsList { get; set; }
        public List<PosPrintQueue> Pos_Print_Queue { get; set; }
        public List<long> Pos_Print_QueueIdsList { get; set; }
        public List<PosPrintQueueSquare> Pos_Print_Queue_Square { get; set; }
        public List<long> Pos_Print_Queue_SquareIdsList { get; set; }
    }
}
