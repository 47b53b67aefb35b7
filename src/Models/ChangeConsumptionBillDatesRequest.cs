namespace CyraRel.Models
{
    /// <summary>
    /// Fill sets the date to now and Clear empties it, for the bill request and bill print dates of
    /// the consumption being paid by OperationID.
    /// </summary>
    public class ChangeConsumptionBillDatesRequest : BaseRequest
    {
        public string OperationID { get; set; }
        public long UserID { get; set; }
        public bool FillRequestDate { get; set; }
        public bool ClearRequestDate { get; set; }
        public bool FillPrintDate { get; set; }
        public bool ClearPrintDate { get; set; }
    }
}
