using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Configuration;
using RalsaZo.Interfaces.Logging;
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.InvoiceIssuer.Models.Configuration;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// Signs and packs the XML of a tax-authority web service.
    /// </summary>
    public class ProviderService
    {
        private readonly SoapClient soapClient;
        private readonly ILoggerInvoiceIssuer logger;
        private readonly IConfiguration configuration;

        public ProviderService(SoapClient soapClient, ILoggerInvoiceIssuer logger, IConfiguration configuration)
        {
            this.soapClient = soapClient;
            this.logger = logger;
            this.configuration = configuration;
        }

        public SoapClient SoapClient => soapClient;

        /// <summary>
        /// Enveloped XML-DSig of every element the provider names (infNFe, infEvento, infInut...):
        /// reference to its Id, enveloped-signature and C14N transforms, SHA-1 digest, RSA-SHA1
        /// signature with the certificate's private key and the certificate in X509Data. The
        /// Signature goes after the signed element, inside its parent, as the NF-e schemas want.
        /// </summary>
        public string Sign(Provider provider, string xml, ICertificate certificate)
        {
            if (certificate?.X509Certificate == null)
                throw new ArgumentNullException(nameof(certificate), "Certificado não informado.");

            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);

            if (string.IsNullOrEmpty(provider?.SignTag))
                return document.OuterXml;

            RSA key = certificate.X509Certificate.GetRSAPrivateKey() ?? certificate.X509Certificate.PrivateKey as RSA;
            if (key == null)
                throw new CryptographicException("O certificado selecionado não possui chave privada.");

            var elements = document.GetElementsByTagName(provider.SignTag, "*");
            if (elements.Count == 0)
                elements = document.GetElementsByTagName(provider.SignTag);
            if (elements.Count == 0)
                throw new InvalidOperationException(string.Format("Elemento {0} não encontrado no XML a assinar.", provider.SignTag));

            var toSign = new XmlElement[elements.Count];
            for (int i = 0; i < elements.Count; i++)
                toSign[i] = (XmlElement)elements[i];

            foreach (XmlElement element in toSign)
            {
                string id = element.GetAttribute("Id");

                var signedXml = new SignedXml(document) { SigningKey = key };
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

                var reference = new Reference(string.IsNullOrEmpty(id) ? "" : "#" + id) { DigestMethod = SignedXml.XmlDsigSHA1Url };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificate.X509Certificate));
                signedXml.KeyInfo = keyInfo;

                signedXml.ComputeSignature();
                XmlElement signature = signedXml.GetXml();
                element.ParentNode.InsertAfter(document.ImportNode(signature, true), element);
            }

            logger?.Information(null, "Sign [" + provider.SignTag + "]", certificate.X509Certificate.Subject);
            return document.OuterXml;
        }

        /// <summary>
        /// GZip of the UTF-8 text, in Base64 (the nfeDadosMsgZip payload).
        /// </summary>
        public string CompressString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                    gzip.Write(bytes, 0, bytes.Length);
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
