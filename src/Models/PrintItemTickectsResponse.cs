/*
 * Answer to an item-ticket print; the first constructor copies only success and message from a
 * base response.
 */
namespace CyraRel.Models
{
    public class PrintItemTickectsResponse : BaseResponse
    {
        public PrintItemTickectsResponse(BaseResponse baseResponse) : this()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }

        public PrintItemTickectsResponse() : base()
        {
        }
    }
}
