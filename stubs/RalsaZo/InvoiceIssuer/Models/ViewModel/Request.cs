using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using RalsaZo.Interfaces.Logging;
using RalsaZo.InvoiceIssuer.Models.Configuration;

namespace RalsaZo.InvoiceIssuer.Models.ViewModel
{
    /// <summary>
    /// One SOAP 1.2 call to the tax authority, built by SoapClient.buildRequest: the envelope, the
    /// address and action from the Provider and the client certificate of the TLS connection.
    /// </summary>
    public class Request
    {
        public const string INVALID_HANDSHAKE = "InvalidHandShake";
        private const int TIMEOUT_MILLISECONDS = 60000;

        private readonly ILoggerInvoiceIssuer logger;

        public Request(ILoggerInvoiceIssuer logger, Provider provider, string envelope, X509Certificate2 certificate)
        {
            this.logger = logger;
            Provider = provider;
            Envelope = envelope;
            Certificate = certificate;
        }

        public Provider Provider { get; }
        public string Envelope { get; }
        public X509Certificate2 Certificate { get; }
        public string Url => Provider?.Url;
        public string SoapAction => Provider == null ? null : Provider.Namespace + "/" + Provider.Method;

        /// <summary>
        /// Posts the envelope and returns what the authority put in nfeResultMsg (the ret* XML).
        /// A failed TLS handshake returns "InvalidHandShake" (the caller retries with TLS 1.2);
        /// anything else that keeps the answer from arriving returns an empty string.
        /// url, when given, replaces the provider's address; soapAction replaces its action.
        /// </summary>
        public string post(RequestInfoMup requestInfo, string url = null, string soapAction = null)
        {
            string address = string.IsNullOrEmpty(url) ? Url : url;
            string action = string.IsNullOrEmpty(soapAction) ? SoapAction : soapAction;

            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(address);
                httpRequest.Method = "POST";
                httpRequest.ContentType = string.Format("application/soap+xml; charset=utf-8; action=\"{0}\"", action);
                httpRequest.Timeout = TIMEOUT_MILLISECONDS;
                httpRequest.KeepAlive = false;
                if (Certificate != null)
                    httpRequest.ClientCertificates.Add(Certificate);

                byte[] body = Encoding.UTF8.GetBytes(Envelope);
                httpRequest.ContentLength = body.Length;
                using (var stream = httpRequest.GetRequestStream())
                    stream.Write(body, 0, body.Length);

                string answer;
                using (var httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                using (var reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
                    answer = reader.ReadToEnd();

                logger?.Information(requestInfo, "SEFAZ [" + Provider?.Service + "] " + address, answer);
                return ReadResult(answer);
            }
            catch (WebException ex) when (IsHandshakeFailure(ex))
            {
                logger?.Error(requestInfo, "SEFAZ [handshake] " + address, ex);
                return INVALID_HANDSHAKE;
            }
            catch (WebException ex)
            {
                string fault = null;
                if (ex.Response != null)
                    using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                        fault = reader.ReadToEnd();
                logger?.Error(requestInfo, "SEFAZ [" + ex.Status + "] " + address, ex, fault);
                // A SOAP fault is the authority's answer; only no answer at all gives an empty string.
                return ReadResult(fault);
            }
        }

        /// <summary>
        /// The content of nfeResultMsg; the whole answer when it has none (a SOAP fault, a page).
        /// </summary>
        private static string ReadResult(string answer)
        {
            if (string.IsNullOrEmpty(answer))
                return string.Empty;

            var document = new XmlDocument();
            try
            {
                document.LoadXml(answer);
            }
            catch (XmlException)
            {
                return answer;
            }
            var result = document.GetElementsByTagName("nfeResultMsg", "*");
            if (result.Count == 0)
                result = document.GetElementsByTagName("nfeResultMsg");
            if (result.Count == 0)
                return answer;

            foreach (XmlNode child in result[0].ChildNodes)
                if (child.NodeType == XmlNodeType.Element)
                    return child.OuterXml;

            return result[0].InnerText;
        }

        private static bool IsHandshakeFailure(WebException ex)
        {
            if (ex.Status == WebExceptionStatus.SecureChannelFailure || ex.Status == WebExceptionStatus.TrustFailure)
                return true;

            for (Exception inner = ex; inner != null; inner = inner.InnerException)
            {
                if (inner is AuthenticationException)
                    return true;
                if (inner.Message.IndexOf("handshake", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }
    }
}
