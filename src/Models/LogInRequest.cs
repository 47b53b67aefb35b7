/*
 * Login credentials added to the base request fields.
 */
namespace CyraRel.Models
{
    public class LogInRequest : BaseRequest
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
