/*
 * Result of checking a bar tab and an attendant. It holds two error flags, the attendant's ID,
 * number and name, the bar tab's ID and number, and the current consumption's identifiers and
 * state.
 */
using System;

namespace CyraRel.Models
{
    public class CheckBarTabNumberAndAttendantUserNumberResponse : BaseResponse
    {
        public bool ErrorAttendantUserInvalid { get; set; }
        public bool ErrorBarTabInvalid { get; set; }
        public long AttendantUserID { get; set; }
        public long AttendantUserNumber { get; set; }
        public string AttendantUserName { get; set; }
        public long BarTabID { get; set; }
        public long BarTabNumber { get; set; }
        public long ConsumptionID { get; set; }
        public string ConsumptionOperationID { get; set; }
        /// <summary>
        /// Nullable, so a consumption with no bill request or print keeps null rather than a
        /// default date.
        /// </summary>
        public DateTime? BillRequestDate { get; set; }
        public DateTime? BillPrintDate { get; set; }
        public bool Block { get; set; }
        public string ClientAlias { get; set; }
    }
}
