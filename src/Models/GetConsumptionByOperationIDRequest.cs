/*
 * Request naming the operation whose consumption is to be fetched.
 */
namespace CyraRel.Models
{
    public class GetConsumptionByOperationIDRequest : BaseRequest
    {
        public string OperationID { get; set; }
    }
}
