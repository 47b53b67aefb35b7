/*
 * Request to cancel the consumption on a bar tab, with an approving user.
 */
namespace CyraRel.Models
{
    public class CancelConsumptionRequest : BaseRequest
    {
        public long ApprovalUserID { get; set; }
        public long BarTabNumber { get; set; }
    }
}
