/*
 * Offline coupon result with invoice ID, model, number, series, JSON and HTML.
 */
namespace CyraRel.Models
{
    public class CouponOfflineResponse : BaseResponse
    {
        /// <summary>
        /// Chains to the parameterless constructor, which runs the base constructor, and then
        /// copies only success and message.
        /// </summary>
        public CouponOfflineResponse(BaseResponse baseResponse) : this()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }

        public CouponOfflineResponse()
        {
        }

        public int id_invoice { get; set; }
        public int invoice_model { get; set; }
        public long nl_invoice { get; set; }
        public string ds_invoice_serie { get; set; }
        public string invoiceJSON { get; set; }
        public string html { get; set; }
    }
}
