using RalsaZo.Interfaces.Security.Certificates;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// One job for the issuer: the invoice (send, cancel, inquire), the number range to void
    /// (skipNumber) or the event (incident), with the certificate that signs it. The sat* fields
    /// serve the CF-e (SAT) jobs.
    /// </summary>
    public class RequestInvoice
    {
        public Invoice invoice { get; set; }
        public ICertificate certificate { get; set; }
        public SkipNumber skipNumber { get; set; }
        public Incident incident { get; set; }

        public string satSignature { get; set; }
        public string satBrand { get; set; }
        public string satSerialNumber { get; set; }
        public string satActivationCode { get; set; }
        public string satIssuerCNPJ { get; set; }
        public string satIssuerIE { get; set; }
        public string satSoftwareHouseCNPJ { get; set; }
        public string satLayoutVersion { get; set; }
        public int satCashierNumber { get; set; }
    }
}
