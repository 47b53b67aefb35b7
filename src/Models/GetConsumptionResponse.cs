/*
 * Requested consumption with its operation ID and an invalid-consumption flag.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class GetConsumptionResponse : BaseResponse
    {
        public Consumption Consumption { get; set; }
        public long ConsumptionOperationID { get; set; }
        public bool ErrorInvalidConsumption { get; set; }
    }
}
