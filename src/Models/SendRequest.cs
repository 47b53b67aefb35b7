/*
 * Send request carrying a send payload string.
 */
namespace CyraRel.Models
{
    public class SendRequest : BaseRequest
    {
        public string OmegaNFSendRequest { get; set; }
    }
}
