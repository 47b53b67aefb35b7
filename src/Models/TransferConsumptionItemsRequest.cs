/*
 * Request to move selected consumption items from one bar tab to another, with the user, a reason
 * ID, a name and a date.
 */
using System;

namespace CyraRel.Models
{
    public class TransferConsumptionItemsRequest : BaseRequest
    {
        public long UserID { get; set; }
        public long BarTabNumberFrom { get; set; }
        public long BarTabNumberTo { get; set; }
        public long[] ConsumptionItemIDs { get; set; }
        public long ReasonID { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
    }
}
