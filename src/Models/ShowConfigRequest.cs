/*
 * Configuration display request; it adds nothing to the base request fields.
 */
namespace CyraRel.Models
{
    public class ShowConfigRequest : BaseRequest
    {
        public ShowConfigRequest()
        {
        }
    }
}
