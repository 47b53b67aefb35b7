/*
 * Local server status, its ERP status and a message.
 */
namespace CyraRel.Models
{
    public class LocalServerServiceSituation
    {
        public LocalServerStatus Status { get; set; }
        public string Message { get; set; }
        public LocalServerErpStatus ErpStatus { get; set; }
    }
}
