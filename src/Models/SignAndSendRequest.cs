namespace CyraRel.Models
{
    /// <summary>
    /// Request of the SignAnd* operations (SignAndSend, SignAndInquire, SignAndCancel,
    /// SignAndSkipNumber, SignAndEvent).
    /// </summary>
    public class SignAndSendRequest : BaseRequest
    {
        /// <summary>
        /// JSON of OmegaNFHelper.SignAndSendRequest (InvoiceData, InvoiceBasicInfo,
        /// InvoiceControlDataList, Incident).
        /// </summary>
        public string OmegaNFSendRequest { get; set; }
    }
}
