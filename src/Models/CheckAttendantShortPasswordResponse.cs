/*
 * Answer to a short-password check: the attendant's ID, number and name, or an invalid-user flag.
 */
namespace CyraRel.Models
{
    public class CheckAttendantShortPasswordResponse : BaseResponse
    {
        public bool ErrorAttendantUserInvalid { get; set; }
        public long AttendantUserID { get; set; }
        public long AttendantUserNumber { get; set; }
        public string AttendantUserName { get; set; }
    }
}
