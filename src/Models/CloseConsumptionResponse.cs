using Sync = RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class CloseConsumptionResponse : BaseResponse
    {
        /// <summary>
        /// Fully qualified type name, so the Sync alias above is not needed here.
        /// </summary>
        public RalsaZo.Models.Sync.Consumption Consumption { get; set; }
        public bool ErrorInvalidOperation { get; set; }
        public bool ErrorInvalidUser { get; set; }
    }
}
