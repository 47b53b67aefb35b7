/*
 * Local server removal result.
 */
namespace CyraRel.Models
{
    public class RemoveLocalServerResponse : BaseResponse
    {
        public RemoveLocalServerResponse() : base()
        {

        }

        /// <summary>
        /// Copies only success and message from the given response.
        /// </summary>
        public RemoveLocalServerResponse(BaseResponse response) : base()
        {
            this.success = response.success;
            this.message = response.message;
        }
    }
}
