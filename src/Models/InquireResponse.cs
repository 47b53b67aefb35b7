/*
 * Answer to an inquiry: the invoice and its ID, a certificate string and the raw reply XML.
 */
namespace CyraRel.Models
{
    public class InquireResponse : BaseResponse
    {
        public int InvoiceID { get; set; }
        public RalsaZo.Models.Fiscal.Invoice Invoice { get; set; }
        public string Certificate { get; set; }
        public string XmlInquireResponse { get; set; }

        /// <summary>
        /// Only success and message are copied; the other fields keep their defaults.
        /// </summary>
        public InquireResponse(BaseResponse baseResponse) : base()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }
    }
}
