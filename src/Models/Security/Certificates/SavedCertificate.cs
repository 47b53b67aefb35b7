/*
 * Stores enough about a certificate to find or reload it later. Save copies the thumbprint, type
 * and label, plus the type-specific fields: PKCS#11 library and URIs, or PKCS#12 path and
 * password. GetCertificate rebuilds an ICertificate from these fields according to Type. Windows
 * store certificates are found again by thumbprint, and their PKCS#11 link is restored when all
 * three PKCS#11 strings were saved.
 */
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Interoperability.Security.Certificates;
using CyraRel.Utils;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace CyraRel.Models.Security.Certificates
{
    public class SavedCertificate
    {
        public int InstallID { get; set; }
        public string InstallDomain { get; set; }
        public string Thumbprint { get; set; }
        public CertificateType Type { get; set; }
        public string Label { get; set; }
        public string LibraryPath { get; set; }
        public string CertificateURI { get; set; }
        public string PrivateKeyURI { get; set; }
        public string CertificatePath { get; set; }
        public string CertificatePassword { get; set; }

        public static SavedCertificate Save(int installID, string installDomain, ICertificate certificate)
        {
            var savedCertificate = new SavedCertificate
            {
                InstallID = installID,
                InstallDomain = installDomain,
                Thumbprint = certificate.X509Certificate.Thumbprint,
                Type = certificate.Type,
                Label = UtilsCertificate.GetCertificateLabel(certificate.X509Certificate)
            };

            // The three type checks are independent, not else-if, so an object implementing
            // several interfaces gets every matching block; the Windows block runs last and
            // overwrites any PKCS#11 fields set above.
            if (certificate is IPKCS11Certificate)
            {
                var pkcs11Certificate = (IPKCS11Certificate)certificate;
                savedCertificate.LibraryPath = pkcs11Certificate.LibraryPath;
                savedCertificate.CertificateURI = pkcs11Certificate.CertificateURI;
                savedCertificate.PrivateKeyURI = pkcs11Certificate.PrivateKeyURI;
            }

            if (certificate is IPKCS12Certificate)
            {
                var pkcs12Certificate = (IPKCS12Certificate)certificate;
                savedCertificate.CertificatePath = pkcs12Certificate.CertificatePath;
                savedCertificate.CertificatePassword = pkcs12Certificate.Password;
            }

            if (certificate is IWindowsCertificate)
            {
                var windowsCertificate = (IWindowsCertificate)certificate;
                // Without an attached PKCS#11 certificate the PKCS#11 fields stay null, which
                // makes GetCertificate skip restoring the link.
                if (windowsCertificate.HasPKCS11CertificateSupport)
                {
                    savedCertificate.LibraryPath = windowsCertificate.PKCS11Certificate.LibraryPath;
                    savedCertificate.CertificateURI = windowsCertificate.PKCS11Certificate.CertificateURI;
                    savedCertificate.PrivateKeyURI = windowsCertificate.PKCS11Certificate.PrivateKeyURI;
                }
            }

            return savedCertificate;
        }

        public ICertificate GetCertificate()
        {
            // Any exception while rebuilding, such as a PKCS#12 file that no longer opens, is
            // logged and turned into null; an unknown Type also gives null.
            try
            {
                switch (Type)
                {
                    case CertificateType.Windows:
                        var windowsCertificate = GetWindowsCertificate();
                        // When the thumbprint is not in the store, windowsCertificate is null.
                        // With no PKCS#11 strings that null is returned; otherwise the assignment
                        // throws and the catch returns null.
                        if (!string.IsNullOrEmpty(LibraryPath) && !string.IsNullOrEmpty(CertificateURI) && !string.IsNullOrEmpty(PrivateKeyURI))
                            windowsCertificate.PKCS11Certificate = PKCS11Certificates.GetPKCS11CertificateFromURI(LibraryPath, CertificateURI, PrivateKeyURI);
                        return windowsCertificate;

                    case CertificateType.PKCS12: return new PKCS12Certificate(CertificatePassword, CertificatePath);

                    case CertificateType.PKCS11: return PKCS11Certificates.GetPKCS11CertificateFromURI(LibraryPath, CertificateURI, PrivateKeyURI);

                    default: return null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Erro ao resgatar certificados salvos", ex);
                return null;
            }
        }

        private WindowsCertificate GetWindowsCertificate()
        {
            var certificates = UtilsCertificate.GetWindowsCertificates();
            // The thumbprint is matched by exact string equality, and a null certificate list
            // gives null.
            return certificates?.FirstOrDefault(windowsCertificate => windowsCertificate.X509Certificate.Thumbprint == Thumbprint);
        }
    }
}
