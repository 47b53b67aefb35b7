/*
 * Request body carrying two long values, BarTabNumber and UserID, over BaseRequest.
 */
namespace CyraRel.Models
{
    public class ReopenConsumptionBillRequest : BaseRequest
    {
        public long BarTabNumber { get; set; }
        public long UserID { get; set; }
    }
}
