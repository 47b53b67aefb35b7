/*
 * Wraps a certificate from the Windows store, with an optional PKCS#11 certificate that can be
 * attached after construction, as SavedCertificate.GetCertificate does when it restores a saved
 * link.
 */
using RalsaZo.Interfaces.Security.Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CyraRel.Models.Security.Certificates
{
    public class WindowsCertificate: IWindowsCertificate
    {
        public WindowsCertificate(X509Certificate2 certificate) => X509Certificate = certificate;

        public CertificateType Type => CertificateType.Windows;

        public X509Certificate2 X509Certificate { get; private set; }

        public X509Certificate2Collection CertificateChain => (X509Certificate != null) ? new X509Certificate2Collection(X509Certificate) : new X509Certificate2Collection();

        /// <summary>
        /// Unlike CertificateChain, this and HasPrivateKey dereference X509Certificate directly and
        /// need a non-null certificate.
        /// </summary>
        public RSA RSAPrivateKey => X509Certificate.GetRSAPrivateKey();

        public bool HasPrivateKey => X509Certificate.HasPrivateKey;

        public IPKCS11Certificate PKCS11Certificate { get; set; }

        public bool HasPKCS11CertificateSupport => PKCS11Certificate != null;
    }
}
