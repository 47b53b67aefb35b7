/*
 * Request to close the consumption of an operation on behalf of a user.
 */
namespace CyraRel.Models
{
    public class CloseConsumptionRequest : BaseRequest
    {
        public string OperationID { get; set; }
        public int UserID { get; set; }
    }
}
