/*
 * Like the item transfer request but without item IDs. It gives the source and target bar tabs,
 * the user, reason ID, name and date.
 */
using System;

namespace CyraRel.Models
{
    public class TransferConsumptionRequest : BaseRequest
    {
        public long UserID { get; set; }
        public long BarTabNumberFrom { get; set; }
        public long BarTabNumberTo { get; set; }
        public long ReasonID { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
    }
}
