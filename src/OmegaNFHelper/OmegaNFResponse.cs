/*
 * Response models for send, inquire and cancel operations. All of them share NFResponse's status,
 * XML, protocol, message, numeric code, invoice number and certificate details. SendResponse,
 * InquireResponse and CancelResponse each add their own fields. The NFResponse and SendResponse
 * constructors pre-create their nested objects so these start non-null. Every class is marked
 * Obsolete, so the compiler warns wherever one is used.
 */
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace CyraRel.OmegaNFHelper
{
    [System.Obsolete("Dependência RalsaZo.OmegaNF")]
    public class NFResponse
    {
        public NFResponse()
        {
            this.CertificateInformation = new CertificateInformation();
        }
        public bool Success { get; set; }
        public string SentXml { get; set; }
        public string SentXmlUrl { get; set; }
        public string ReceivedXml { get; set; }
        public string ProtocolXml { get; set; }
        public string Protocol { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
        public long InvoiceNumber { get; set; }
        public CertificateInformation CertificateInformation { get; set; }
    }

    [System.Obsolete("Dependência RalsaZo.OmegaNF")]
    public class CertificateInformation
    {
        public CertificateInformation()
        {

        }
        /// <summary>
        /// Reads the certificate's expiry, issuer and subject. ValidityDate stays null when
        /// NotAfter equals DateTime.MinValue. Type is "A3" when the subject name contains the text
        /// "A3,", as in an OU=A3, component, and "A1" otherwise.
        /// </summary>
        public CertificateInformation(X509Certificate2 certificate)
        {
            if (certificate.NotAfter != System.DateTime.MinValue)
                ValidityDate = certificate.NotAfter;
            Issuer = certificate.Issuer;
            Subject = certificate.Subject;
            Type = certificate.SubjectName.Name.IndexOf("A3,") > -1 ? "A3" : "A1";
        }
        public System.DateTime? ValidityDate { get; set; }
        public string Issuer { get; set; }
        public string Type { get; set; }
        public string Subject { get; set; }
        public bool UsedDesktop { get; set; }
    }

    [System.Obsolete("Dependência RalsaZo.OmegaNF")]
    public class SendResponse : NFResponse
    {
        /// <summary>
        /// Pre-creates InquireResponse so a send with no inquire result still holds an empty,
        /// non-null instance.
        /// </summary>
        public SendResponse()
        {
            this.InquireResponse = new InquireResponse();
        }
        public InquireResponse InquireResponse { get; set; }
        public string QRCode { get; set; }
        public string InvoiceKey { get; set; }
    }

    [System.Obsolete("Dependência RalsaZo.OmegaNF")]
    public class InquireResponse : NFResponse
    {
        public string XML { get; set; }
    }

    [System.Obsolete("Dependência RalsaZo.OmegaNF")]
    public class CancelResponse : NFResponse
    {
        public string Html { get; set; }
    }
}
