/*
 * Cancel result with invoice payloads, invoice JSON and invoice ID.
 */
namespace CyraRel.Models
{
    public class CancelResponse : BaseResponse
    {
        public string OmegaNFCancelResponse { get; set; }
        public string responseInvoice { get; set; }
        public string InvoiceJson { get; set; }
        public int InvoiceID { get; set; }

        /// <summary>
        /// Copies only success and message; errorMessage and the other fields keep the defaults set
        /// by the base constructor.
        /// </summary>
        public CancelResponse(BaseResponse baseResponse) : base()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }
    }
}
