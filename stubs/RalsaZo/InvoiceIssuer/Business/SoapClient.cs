using System.Security;
using System.Text;
using System.Xml;
using RalsaZo.Interfaces.Logging;
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.InvoiceIssuer.Models.Configuration;
using RalsaZo.InvoiceIssuer.Models.ViewModel;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// Builds the SOAP 1.2 calls to the tax authority's NF-e web services.
    /// </summary>
    public class SoapClient
    {
        private readonly ILoggerInvoiceIssuer logger;

        public SoapClient(ILoggerInvoiceIssuer logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Wraps the XML in the envelope of the provider's web service: nfeDadosMsg with the XML
        /// itself, or nfeDadosMsgZip with compressedXml when the provider takes it zipped. The
        /// certificate is the client certificate of the TLS connection.
        /// xmlDocument is the parsed xml (used when the string is not given); extra is unused.
        /// </summary>
        public Request buildRequest(RequestInfoMup requestInfo, Provider provider, string xml, string compressedXml, ICertificate certificate, XmlDocument xmlDocument, object extra = null)
        {
            if (string.IsNullOrEmpty(xml) && xmlDocument != null)
                xml = xmlDocument.DocumentElement.OuterXml;

            string body;
            if (provider.Compress && !string.IsNullOrEmpty(compressedXml))
                body = string.Format("<nfeDadosMsgZip xmlns=\"{0}\">{1}</nfeDadosMsgZip>", provider.Namespace, SecurityElement.Escape(compressedXml));
            else
                body = string.Format("<nfeDadosMsg xmlns=\"{0}\">{1}</nfeDadosMsg>", provider.Namespace, RemoveDeclaration(xml));

            var envelope = new StringBuilder();
            envelope.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            envelope.Append("<soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">");
            envelope.Append("<soap12:Body>").Append(body).Append("</soap12:Body>");
            envelope.Append("</soap12:Envelope>");

            logger?.Information(requestInfo, "SEFAZ [request] " + provider.Service + " " + provider.Url, envelope.ToString());
            return new Request(logger, provider, envelope.ToString(), certificate?.X509Certificate);
        }

        private static string RemoveDeclaration(string xml)
        {
            xml = xml.Trim();
            if (xml.StartsWith("<?xml"))
                xml = xml.Substring(xml.IndexOf("?>") + 2).TrimStart();
            return xml;
        }
    }
}
