/*
 * Send result with the invoice ID, JSON, HTML and response payload strings.
 */
namespace CyraRel.Models
{
    public class SendResponse : BaseResponse
    {
        public int InvoiceID { get; set; }
        public string InvoiceJson { get; set; }
        public string OmegaNFSendResponse { get; set; }
        public string Html { get; set; }
        public string responseInvoice { get; set; }

        /// <summary>
        /// Copies only success and message; the invoice fields stay at their defaults.
        /// </summary>
        public SendResponse(BaseResponse baseResponse) : base()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }
    }
}
