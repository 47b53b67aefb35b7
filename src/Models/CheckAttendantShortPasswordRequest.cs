/*
 * Request carrying an attendant's short password to be checked.
 */
namespace CyraRel.Models
{
    public class CheckAttendantShortPasswordRequest : BaseRequest
    {
        public string ShortPassword { get; set; }
    }
}
