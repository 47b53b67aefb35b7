/*
 * Result of closing a consumption, with the consumption and flags for an invalid operation or
 * user.
 */
namespace CyraRel.Models
{
    public class CloseConsumptionResponse : BaseResponse
    {
        public RalsaZo.Models.Sync.Consumption Consumption { get; set; }
        public bool ErrorInvalidOperation { get; set; }
        public bool ErrorInvalidUser { get; set; }
    }
}
