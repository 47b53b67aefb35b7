/*
 * Represents a PKCS#12 certificate file with its path and password. SavedCertificate stores these
 * and later passes them back to the path-and-password constructor to reload the certificate.
 */
using RalsaZo.Interfaces.Security.Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CyraRel.Models.Security.Certificates
{
    public class PKCS12Certificate : IPKCS12Certificate
    {
        public PKCS12Certificate(X509Certificate2 certificate, string password, string certificatePath)
        {
            X509Certificate = certificate;
            Password = password;
            CertificatePath = certificatePath;
        }

        public PKCS12Certificate(string password, string certificatePath)
        {
            Password = password;
            CertificatePath = certificatePath;
            // The file is loaded right away, so a wrong password or an unreadable file throws from
            // this constructor.
            X509Certificate = new X509Certificate2(certificatePath, password);
        }

        public CertificateType Type => CertificateType.PKCS12;

        public X509Certificate2 X509Certificate { get; private set; }

        /// <summary>
        /// The chain holds only this one certificate, or is empty when none is set.
        /// </summary>
        public X509Certificate2Collection CertificateChain => (X509Certificate != null) ? new X509Certificate2Collection(X509Certificate) : new X509Certificate2Collection();

        public RSA RSAPrivateKey => X509Certificate?.GetRSAPrivateKey();

        public bool HasPrivateKey => X509Certificate?.HasPrivateKey ?? false;

        public string CertificatePath { get; private set; }

        public string Password { get; private set; }
    }
}
