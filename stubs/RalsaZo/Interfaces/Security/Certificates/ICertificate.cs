using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RalsaZo.Interfaces.Security.Certificates
{
    /// <summary>
    /// A signing certificate: the X.509 certificate, its chain and the private key that signs.
    /// </summary>
    public interface ICertificate
    {
        CertificateType Type { get; }

        X509Certificate2 X509Certificate { get; }

        X509Certificate2Collection CertificateChain { get; }

        RSA RSAPrivateKey { get; }

        bool HasPrivateKey { get; }
    }

    /// <summary>
    /// Certificate read from a PKCS#12 (.pfx) file with its password.
    /// </summary>
    public interface IPKCS12Certificate : ICertificate
    {
        string CertificatePath { get; }

        string Password { get; }
    }

    /// <summary>
    /// Certificate on a PKCS#11 token, found by the module path and the RFC 7512 URIs of the
    /// certificate and of its private key.
    /// </summary>
    public interface IPKCS11Certificate : ICertificate
    {
        string LibraryPath { get; }

        string CertificateURI { get; }

        string PrivateKeyURI { get; }
    }

    /// <summary>
    /// Certificate from the Windows store, optionally linked to the token that holds its key.
    /// </summary>
    public interface IWindowsCertificate : ICertificate
    {
        IPKCS11Certificate PKCS11Certificate { get; }

        bool HasPKCS11CertificateSupport { get; }
    }
}
