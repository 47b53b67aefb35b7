/*
 * Sync result reporting how many records were affected.
 */
namespace CyraRel.Models
{
    public class SyncDesktopResponse : BaseResponse
    {
        public long AffectedRecords { get; set; }
    }
}
