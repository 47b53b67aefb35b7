/*
 * Reference lists returned together: companies, items with categories and notes, grids, and
 * buttons with their groups, items and printer links. It also holds bar tabs with their printers,
 * consumption printers and bar tab change reasons. Lists that are never set stay null, not empty.
 */
using RalsaZo.Models.Sync;
using System.Collections.Generic;

namespace CyraRel.Models
{
    public class GetBarTabDataResponse : BaseResponse
    {
        public List<Company> Companies { get; set; }
        public List<Item> Items { get; set; }
        public List<ItemCategory> ItemCategories { get; set; }
        public List<ItemCategoryNote> ItemCategoryNotes { get; set; }
        public List<Grid> Grids { get; set; }
        public List<Button> Buttons { get; set; }
        public List<ButtonGroup> ButtonGroups { get; set; }
        public List<ButtonGroupPrinter> ButtonGroupPrinters { get; set; }
        public List<ButtonItemComboPrinter> ButtonItemComboPrinters { get; set; }
        public List<ButtonComboItemPrinter> ButtonComboItemPrinters { get; set; }
        public List<ButtonItem> ButtonItems { get; set; }
        public List<BarTab> BarTabs { get; set; }
        public List<BarTabPrinter> BarTabPrinters { get; set; }
        public List<ConsumptionPrinter> ConsumptionPrinters { get; set; }
        public List<BarTabChangeReason> BarTabChangeReason { get; set; }
    }
}
