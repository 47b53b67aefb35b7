/*
 * Cancel request carrying cancel payload strings on top of the base request fields.
 */
namespace CyraRel.Models
{
    public class CancelRequest : BaseRequest
    {
        public string OmegaNFCancelRequest { get; set; }
        public string requestInvoice { get; set; }
    }
}
