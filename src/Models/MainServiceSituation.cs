/*
 * Main service status with an accompanying message.
 */
namespace CyraRel.Models
{
    public class MainServiceSituation
    {
        public MainServiceStatus Status { get; set; }
        public string Message { get; set; }
    }
}
