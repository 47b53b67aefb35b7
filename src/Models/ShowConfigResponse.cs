/*
 * Configuration display result.
 */
namespace CyraRel.Models
{
    public class ShowConfigResponse : BaseResponse
    {
        public ShowConfigResponse()
        {

        }

        /// <summary>
        /// Copies only success and message from the given response.
        /// </summary>
        public ShowConfigResponse(BaseResponse baseResponse) : this()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }
    }
}
