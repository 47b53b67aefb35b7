using RalsaZo.InvoiceIssuer.Models.Configuration;

namespace CyraRel.Models
{
    /// <summary>
    /// The invoice-issuer API's answer to the Generate*Xml calls: the XML to sign and post and the
    /// web service (provider) it goes to.
    /// </summary>
    public class GenerateXmlResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string errorMessage { get; set; }
        public string invoiceData { get; set; }
        public string xml { get; set; }
        public Provider provider { get; set; }

        public override string ToString()
        {
            return string.Format("success: {0}; errorMessage: {1}; provider: {2}", success, errorMessage, provider?.Url);
        }
    }
}
