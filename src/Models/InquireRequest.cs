namespace CyraRel.Models
{
    public class InquireRequest : BaseRequest
    {
        /// <summary>
        /// Raw serialized inquiry payload (OmegaNFHelper.InquireSendRequest).
        /// </summary>
        public string OmegaNFSendRequest { get; set; }
    }
}
