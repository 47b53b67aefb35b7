using RalsaZo.Models.Fiscal;

namespace CyraRel.Models
{
    /// <summary>
    /// The invoice-issuer API's reading of the authority's reply to a send. invoice.Issued false
    /// means the document still waits for its protocol (asynchronous authorisation).
    /// </summary>
    public class ProcessSignAndSendResultResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string errorMessage { get; set; }
        public string description { get; set; }
        public string invoiceData { get; set; }
        public InvoiceBasicInfo invoice { get; set; }
        public int methodRequest { get; set; }

        public override string ToString()
        {
            return string.Format("success: {0}; description: {1}; errorMessage: {2}", success, description, errorMessage);
        }
    }
}
