/*
 * Result of changing a consumption's bill dates, with invalid-operation and invalid-user flags and
 * the consumption.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class ChangeConsumptionBillDatesResponse : BaseResponse
    {
        public bool ErrorInvalidOperation { get; set; }
        public bool ErrorInvalidUser { get; set; }
        public Consumption Consumption { get; set; }
    }
}
