/*
 * Result of cancelling a consumption. Flags tell which input was invalid, and the bar tab and
 * consumption are returned.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class CancelConsumptionResponse : BaseResponse
    {
        public bool ErrorInvalidBarTab { get; set; }
        public bool ErrorInvalidApprovalUser { get; set; }
        public bool ErrorInvalidConsumption { get; set; }
        public BarTab BarTab { get; set; }
        public Consumption Consumption { get; set; }
    }
}
