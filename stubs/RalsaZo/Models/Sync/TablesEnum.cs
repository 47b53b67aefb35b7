namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// Names of the local tables; ToString() is the table name, spelled as the SyncData list that fills it.
    /// </summary>
    public enum TablesEnum
    {
        Company,
        Users,
        Seller,
        ItemCategory,
        ItemCategoryNote,
        Items,
        ItemTags,
        AdditionalItemTags,
        CombinedItemTags,
        ComboItems,
        ComboItemTags,
        Grid,
        ButtonGroups,
        Buttons,
        ButtonItem,
        ButtonGroupPrinters,
        ButtonItemComboPrinters,
        ButtonComboItemPrinters,
        BarTabs,
        BarTabPrinters,
        BarTabChangeReasonList,
        ConsumptionPrinters,
        Consumptions,
        ConsumptionItems,
        ConsumptionEvents,
        ConsumptionItemEvents,
        Pos_Square,
        Pos_Print_Queue,
        Pos_Print_Queue_Square,
    }
}
