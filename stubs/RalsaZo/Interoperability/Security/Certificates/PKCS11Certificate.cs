/*
 * Wraps a certificate on a PKCS#11 token as an ICertificate whose chain holds only the certificate
 * itself. Each read of RSAPrivateKey builds a new PKCS11RSA. That key sends SignHash and
 * DecryptValue to PKCS11Certificates.Sign, which loads the module for each call and logs in when
 * the key URI carries a PIN. Verifying, encrypting, key size and public export use the
 * certificate's public key. SignHash accepts only PKCS#1 v1.5 padding and SHA-1, SHA-256, SHA-384,
 * SHA-512 or MD5, and throws on anything else. Private export and import both throw.
 */
using Net.Pkcs11Interop.Common;
using RalsaZo.Interfaces.Security.Certificates;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RalsaZo.Interoperability.Security.Certificates
{
    /// <summary>
    /// Certificate on a PKCS#11 token. RSAPrivateKey is an RSA whose private operations run on the
    /// token; the public ones use the certificate's public key.
    /// </summary>
    public class PKCS11Certificate : IPKCS11Certificate
    {
        public PKCS11Certificate(string libraryPath, string certificateURI, string privateKeyURI, X509Certificate2 certificate, bool hasPrivateKey = true)
        {
            LibraryPath = libraryPath;
            CertificateURI = certificateURI;
            PrivateKeyURI = privateKeyURI;
            X509Certificate = certificate;
            HasPrivateKey = hasPrivateKey;
        }

        public CertificateType Type => CertificateType.PKCS11;

        public X509Certificate2 X509Certificate { get; private set; }

        public X509Certificate2Collection CertificateChain => new X509Certificate2Collection(X509Certificate);

        public RSA RSAPrivateKey => new PKCS11RSA(LibraryPath, PrivateKeyURI, X509Certificate);

        public bool HasPrivateKey { get; private set; }

        public string LibraryPath { get; private set; }

        public string CertificateURI { get; private set; }

        public string PrivateKeyURI { get; private set; }
    }

    /// <summary>
    /// RSA key held by a PKCS#11 token: signs with CKM_RSA_PKCS (PKCS#1 v1.5 over a DigestInfo),
    /// and answers the raw private operation (DecryptValue) with CKM_RSA_X_509.
    /// </summary>
    public class PKCS11RSA : RSA
    {
        private readonly string libraryPath;
        private readonly string privateKeyURI;
        private readonly RSA publicKey;

        public PKCS11RSA(string libraryPath, string privateKeyURI, X509Certificate2 certificate)
        {
            this.libraryPath = libraryPath;
            this.privateKeyURI = privateKeyURI;
            this.publicKey = certificate.GetRSAPublicKey();
            this.KeySizeValue = publicKey.KeySize;
            this.LegalKeySizesValue = new[] { new KeySizes(publicKey.KeySize, publicKey.KeySize, 0) };
        }

        public override string SignatureAlgorithm => "RSA";

        public override string KeyExchangeAlgorithm => "RSA";

        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (includePrivateParameters)
                throw new CryptographicException("A chave privada do token não pode ser exportada");

            return publicKey.ExportParameters(false);
        }

        public override void ImportParameters(RSAParameters parameters)
        {
            throw new NotSupportedException();
        }

        public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            if (padding != RSASignaturePadding.Pkcs1)
                throw new CryptographicException("Somente assinatura PKCS#1 v1.5 é suportada pelo token");

            byte[] digestInfo = GetDigestInfoPrefix(hashAlgorithm).Concat(hash).ToArray();
            return PKCS11Certificates.Sign(libraryPath, privateKeyURI, CKM.CKM_RSA_PKCS, digestInfo);
        }

        public override bool VerifyHash(byte[] hash, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            return publicKey.VerifyHash(hash, signature, hashAlgorithm, padding);
        }

        public override byte[] DecryptValue(byte[] rgb)
        {
            return PKCS11Certificates.Sign(libraryPath, privateKeyURI, CKM.CKM_RSA_X_509, rgb);
        }

        public override byte[] Encrypt(byte[] data, RSAEncryptionPadding padding)
        {
            return publicKey.Encrypt(data, padding);
        }

        protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm)
        {
            using (var algorithm = HashAlgorithm.Create(hashAlgorithm.Name))
                return algorithm.ComputeHash(data, offset, count);
        }

        protected override byte[] HashData(System.IO.Stream data, HashAlgorithmName hashAlgorithm)
        {
            using (var algorithm = HashAlgorithm.Create(hashAlgorithm.Name))
                return algorithm.ComputeHash(data);
        }

        /// <summary>
        /// DER prefix of the DigestInfo (AlgorithmIdentifier + OCTET STRING header) for each hash.
        /// </summary>
        private static byte[] GetDigestInfoPrefix(HashAlgorithmName hashAlgorithm)
        {
            if (hashAlgorithm == HashAlgorithmName.SHA1)
                return new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
            if (hashAlgorithm == HashAlgorithmName.SHA256)
                return new byte[] { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
            if (hashAlgorithm == HashAlgorithmName.SHA384)
                return new byte[] { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
            if (hashAlgorithm == HashAlgorithmName.SHA512)
                return new byte[] { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
            if (hashAlgorithm == HashAlgorithmName.MD5)
                return new byte[] { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x05, 0x05, 0x00, 0x04, 0x10 };

            throw new CryptographicException(string.Format("Algoritmo de hash não suportado: {0}", hashAlgorithm.Name));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                publicKey.Dispose();
            base.Dispose(disposing);
        }
    }
}
