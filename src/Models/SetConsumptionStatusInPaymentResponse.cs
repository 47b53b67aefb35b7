/*
 * Result of marking a consumption in payment, with the consumption and invalid flags for bar tab,
 * user and consumption.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class SetConsumptionStatusInPaymentResponse : BaseResponse
    {
        public bool ErrorInvalidBarTab { get; set; }
        public bool ErrorInvalidUser { get; set; }
        public bool ErrorInvalidConsumption { get; set; }
        public Consumption Consumption { get; set; }
    }
}
