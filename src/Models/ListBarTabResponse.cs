/*
 * Bar tab list with total, in-use and available counts alongside the tabs themselves.
 */
using RalsaZo.Models.Sync;
using System.Collections.Generic;

namespace CyraRel.Models
{
    public class ListBarTabResponse : BaseResponse
    {
        public int TotalQuantity { get; set; }
        public int InUseQuantity { get; set; }
        public int AvailableQuantity { get; set; }
        public List<BarTab> BarTabs { get; set; }
    }
}
