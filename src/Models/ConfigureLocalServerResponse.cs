/*
 * Local server configuration result carrying the local server address and port.
 */
namespace CyraRel.Models
{
    public class ConfigureLocalServerResponse : BaseResponse
    {
        public string LocalServerIp { get; set; }
        public int LocalServerPort { get; set; }

        public ConfigureLocalServerResponse() : base()
        {

        }

        /// <summary>
        /// Copies only success and message; the address and port stay unset.
        /// </summary>
        public ConfigureLocalServerResponse(BaseResponse baseResponse) : base()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }
    }
}
