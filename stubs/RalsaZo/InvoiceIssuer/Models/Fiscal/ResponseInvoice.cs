using System.Collections.Generic;
using System.Net;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Response;
using RalsaZo.InvoiceIssuer.Models.Validation;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// The issuer's answer: success, the authority's status (code = cStat, description = xMotivo),
    /// protocol, the DANFE as HTML, the invoice as updated, the XML sent and received, and the
    /// validation errors when the job never reached the authority.
    /// </summary>
    public class ResponseInvoice
    {
        public HttpStatusCode statusCode { get; set; }
        public bool success { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public string protocol { get; set; }
        public string qrcode { get; set; }
        public string danfe { get; set; }
        public string XML { get; set; }
        public long? invoiceNumber { get; set; }
        public Invoice invoice { get; set; }
        public List<ErrorMessage> errors { get; set; }
        public FileInvoice file { get; set; }
        public CertificateInformation certificateInformation { get; set; }

        public ResponseInvoice()
        {
            statusCode = HttpStatusCode.OK;
            errors = new List<ErrorMessage>();
        }

        public ResponseInvoice(HttpStatusCode statusCode, string description) : this()
        {
            this.statusCode = statusCode;
            this.description = description;
            this.success = (int)statusCode >= 200 && (int)statusCode < 300;
        }
    }

    /// <summary>
    /// The XML exchanged with the authority: request = what was sent (signed), response = its answer.
    /// </summary>
    public class FileInvoice
    {
        public FileXml request { get; set; }
        public FileXml response { get; set; }
    }

    public class FileXml
    {
        public string xml { get; set; }

        public FileXml() { }

        public FileXml(string xml)
        {
            this.xml = xml;
        }
    }

    /// <summary>
    /// Request to render the DANFE of an invoice that already carries its XML.
    /// </summary>
    public class GenerateDanfeRequest
    {
        public Invoice invoice { get; set; }
    }
}
