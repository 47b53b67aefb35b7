/*
 * Request pairing a bar tab number with an attendant user number.
 */
namespace CyraRel.Models
{
    public class CheckBarTabNumberAndAttendantUserNumberRequest : BaseRequest
    {
        public long BarTabNumber { get; set; }
        public long AttendantUserNumber { get; set; }
    }
}
