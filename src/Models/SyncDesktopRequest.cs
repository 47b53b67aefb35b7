/*
 * Sync request with a full-sync flag and the sync data as a string.
 */
namespace CyraRel.Models
{
    public class SyncDesktopRequest : BaseRequest
    {
        public bool IsSyncFull { get; set; }
        public string SyncData { get; set; }
    }
}
