/*
 * Sent consumption result with the consumption and invalid flags for bar tab, user and attendant.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class SendConsumptionResponse : BaseResponse
    {
        public Consumption Consumption { get; set; }
        public bool ErrorInvalidBarTab { get; set; }
        public bool ErrorInvalidUser { get; set; }
        public bool ErrorInvalidAttendant { get; set; }
    }
}
