/*
 * SAT send result with invoice ID, model, number, series, JSON, HTML and response payload.
 */
namespace CyraRel.Models
{
    public class SendSatResponse : BaseResponse
    {
        /// <summary>
        /// Chains to the parameterless constructor and then copies only success and message.
        /// </summary>
        public SendSatResponse(BaseResponse baseResponse) : this()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }

        public SendSatResponse()
        {
        }

        public int InvoiceID { get; set; }
        public int InvoiceModelID { get; set; }
        public long InvoiceNumber { get; set; }
        public string InvoiceSerie { get; set; }
        public string InvoiceJson { get; set; }
        public string Html { get; set; }
        public string OmegaNFSendResponse { get; set; }
    }
}
