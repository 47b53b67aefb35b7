/*
 * Requested bar tab and its consumption, with an invalid-bar-tab flag.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class GetBarTabResponse : BaseResponse
    {
        public BarTab BarTab { get; set; }
        public Consumption Consumption { get; set; }
        public bool ErrorInvalidBarTab { get; set; }
    }
}
