/*
 * Result of clearing the in-payment status, with invalid-operation and invalid-user flags and the
 * consumption.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class ClearConsumptionStatusInPaymentResponse : BaseResponse
    {
        public bool ErrorInvalidOperation { get; set; }
        public bool ErrorInvalidUser { get; set; }
        public Consumption Consumption { get; set; }
    }
}
