using RalsaZo.InvoiceIssuer.Models.Configuration;

namespace CyraRel.Models
{
    /// <summary>
    /// Body of the invoice-issuer API's /ProcessDesktopResults after a send: the XML posted, the
    /// authority's reply and the certificate used (Base64 of the JSON of CertificateInfo).
    /// </summary>
    public class ProcessSignAndSendResultRequest
    {
        public string invoiceData { get; set; }
        public Provider provider { get; set; }
        public int invoiceID { get; set; }
        public string certificate { get; set; }
        public string xmlRequest { get; set; }
        public string xmlResponse { get; set; }
        public bool useDesktop { get; set; }
        public int methodRequest { get; set; }
    }
}
