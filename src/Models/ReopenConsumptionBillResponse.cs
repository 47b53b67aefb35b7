/*
 * Adds three error flags, one for each input that can be rejected.
 */
namespace CyraRel.Models
{
    public class ReopenConsumptionBillResponse : BaseResponse
    {
        public bool ErrorInvalidBarTab { get; set; }
        public bool ErrorInvalidUser { get; set; }
        public bool ErrorInvalidConsumption { get; set; }
    }
}
