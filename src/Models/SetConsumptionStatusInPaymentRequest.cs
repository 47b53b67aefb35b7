/*
 * Request to mark a bar tab's consumption as in payment, with the operation and user.
 */
namespace CyraRel.Models
{
    public class SetConsumptionStatusInPaymentRequest : BaseRequest
    {
        public long BarTabNumber { get; set; }
        public string OperationID { get; set; }
        public long UserID { get; set; }
    }
}
