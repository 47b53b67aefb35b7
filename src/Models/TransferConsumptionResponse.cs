/*
 * Consumption transfer result with both consumptions and invalid flags for the approval user and
 * both bar tabs.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class TransferConsumptionResponse : BaseResponse
    {
        public Consumption ConsumptionFrom { get; set; }
        public Consumption ConsumptionTo { get; set; }
        public bool ErrorInvalidApprovalUser { get; set; }
        public bool ErrorInvalidBarTabFrom { get; set; }
        public bool ErrorInvalidBarTabTo { get; set; }
    }
}
