namespace CyraRel.Models
{
    public class ShowConfigResponse : BaseResponse
    {
        public ShowConfigResponse()
        {

        }

        /// <summary>
        /// Copies only success and message from a generic response.
        /// </summary>
        public ShowConfigResponse(BaseResponse baseReponse) : this()
        {
            this.success = baseReponse.success;
            this.message = baseReponse.message;
        }
    }
}
