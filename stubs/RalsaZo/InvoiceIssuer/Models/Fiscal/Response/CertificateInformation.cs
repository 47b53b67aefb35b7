using System;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal.Response
{
    /// <summary>
    /// The certificate that signed a document, as reported back to the caller.
    /// </summary>
    public class CertificateInformation
    {
        public string issuer { get; set; }
        public string subject { get; set; }
        public string type { get; set; }
        public DateTime validityDate { get; set; }
    }
}
