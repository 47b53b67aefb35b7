/*
 * Request for one consumption by its numeric ID.
 */
namespace CyraRel.Models
{
    public class GetConsumptionRequest : BaseRequest
    {
        public long ConsumptionID { get; set; }
    }
}
