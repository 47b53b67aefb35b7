/*
 * Number skip result with response payload strings.
 */
namespace CyraRel.Models
{
    public class SkipNumberResponse : BaseResponse
    {
        public string OmegaNFSkipNumberResponse { get; set; }
        public string responseInvoice { get; set; }

        /// <summary>
        /// Copies only success and message from the given response.
        /// </summary>
        public SkipNumberResponse(BaseResponse baseResponse) : base()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }
    }
}
