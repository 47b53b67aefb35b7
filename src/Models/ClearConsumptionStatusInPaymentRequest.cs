/*
 * Request to clear a consumption's in-payment status, identified by operation and consumption IDs,
 * with an approving user.
 */
namespace CyraRel.Models
{
    public class ClearConsumptionStatusInPaymentRequest : BaseRequest
    {
        public string OperationID { get; set; }
        public long ApprovalUserID { get; set; }
        public string ConsumptionID { get; set; }
    }
}
