using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using RalsaZo.Interfaces.Security.Certificates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace RalsaZo.Interoperability.Security.Certificates
{
    /// <summary>
    /// A3 certificates on PKCS#11 tokens (smart cards, USB tokens), found by RFC 7512 "pkcs11:" URIs.
    /// The private key never leaves the token: it signs there (C_Sign).
    /// </summary>
    public static class PKCS11Certificates
    {
        /// <summary>
        /// PKCS#11 modules of the usual A3 token vendors and of the generic drivers; only those
        /// present on this computer are opened.
        /// </summary>
        public static readonly string[] KnownLibraryPaths = new[]
        {
            @"C:\Windows\System32\eTPKCS11.dll",
            @"C:\Windows\System32\aetpkss1.dll",
            @"C:\Windows\System32\WDPKCS.dll",
            @"C:\Windows\System32\ngp11v211.dll",
            @"C:\Windows\System32\opensc-pkcs11.dll",
            "/usr/lib/x86_64-linux-gnu/opensc-pkcs11.so",
            "/usr/lib/aarch64-linux-gnu/opensc-pkcs11.so",
            "/usr/lib/softhsm/libsofthsm2.so",
        };

        private static readonly Pkcs11InteropFactories factories = new Pkcs11InteropFactories();

        // Each call loads the module (C_Initialize) and unloads it (C_Finalize); two loads at the
        // same time would fail with CKR_CRYPTOKI_ALREADY_INITIALIZED.
        private static readonly object moduleLock = new object();

        /// <summary>
        /// Opens the certificate and checks that its private key is reachable, logging in with the
        /// PIN given as "pin-value" in the private key URI. Throws when the module, the certificate
        /// or the key cannot be found, or the PIN is wrong.
        /// </summary>
        public static IPKCS11Certificate GetPKCS11CertificateFromURI(string libraryPath, string certificateURI, string privateKeyURI)
        {
            if (string.IsNullOrEmpty(libraryPath)) throw new ArgumentNullException(nameof(libraryPath));
            if (string.IsNullOrEmpty(certificateURI)) throw new ArgumentNullException(nameof(certificateURI));
            if (string.IsNullOrEmpty(privateKeyURI)) throw new ArgumentNullException(nameof(privateKeyURI));

            var certificateUri = new Pkcs11Uri(certificateURI);
            byte[] certificateValue = null;

            Execute(libraryPath, certificateUri, session =>
            {
                var certificateHandle = FindObject(session, certificateUri, CKO.CKO_CERTIFICATE);
                if (certificateHandle == null)
                    throw new InvalidOperationException(string.Format("Certificado não encontrado no token -- {0}", certificateURI));

                certificateValue = session.GetAttributeValue(certificateHandle, new List<CKA> { CKA.CKA_VALUE })[0].GetValueAsByteArray();
            });

            var certificate = new PKCS11Certificate(libraryPath, certificateURI, privateKeyURI, new X509Certificate2(certificateValue));

            // The key is looked up once here, so that a wrong PIN or a missing key fails at once.
            WithPrivateKey(libraryPath, privateKeyURI, (session, key) => { });

            return certificate;
        }

        /// <summary>
        /// Lists the X.509 certificates on every token of the module, each with the URI of the
        /// private key that has the same CKA_ID. The URIs carry no PIN.
        /// </summary>
        public static List<IPKCS11Certificate> GetPKCS11Certificates(string libraryPath)
        {
            var certificates = new List<IPKCS11Certificate>();

            lock (moduleLock)
            {
                using (IPkcs11Library library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, libraryPath, AppType.MultiThreaded))
                {
                    foreach (ISlot slot in library.GetSlotList(SlotsType.WithTokenPresent))
                    {
                        ITokenInfo tokenInfo = slot.GetTokenInfo();
                        if (!tokenInfo.TokenFlags.TokenInitialized)
                            continue;

                        using (ISession session = slot.OpenSession(SessionType.ReadOnly))
                        {
                            var template = new List<IObjectAttribute>
                            {
                                factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                                factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509)
                            };

                            foreach (IObjectHandle handle in session.FindAllObjects(template))
                            {
                                var attributes = session.GetAttributeValue(handle, new List<CKA> { CKA.CKA_VALUE, CKA.CKA_LABEL, CKA.CKA_ID });
                                byte[] value = attributes[0].GetValueAsByteArray();
                                string label = attributes[1].GetValueAsString();
                                byte[] id = attributes[2].GetValueAsByteArray();

                                string certificateURI = BuildURI(tokenInfo, label, id, CKO.CKO_CERTIFICATE, null);
                                string privateKeyURI = BuildURI(tokenInfo, null, id, CKO.CKO_PRIVATE_KEY, null);

                                certificates.Add(new PKCS11Certificate(libraryPath, certificateURI, privateKeyURI, new X509Certificate2(value), false));
                            }
                        }
                    }
                }
            }

            return certificates;
        }

        /// <summary>
        /// Lists the token certificates of every known module present on this computer; a module
        /// that fails (no token, driver error) is skipped.
        /// </summary>
        public static List<IPKCS11Certificate> GetPKCS11Certificates()
        {
            var certificates = new List<IPKCS11Certificate>();

            foreach (string libraryPath in KnownLibraryPaths.Where(File.Exists))
            {
                try
                {
                    certificates.AddRange(GetPKCS11Certificates(libraryPath));
                }
                catch (Exception)
                {
                }
            }

            return certificates;
        }

        /// <summary>
        /// Returns the URI with "pin-value" set to the given PIN.
        /// </summary>
        public static string SetPinValue(string uri, string pin)
        {
            var builder = new Pkcs11UriBuilder(new Pkcs11Uri(uri));
            builder.PinValue = pin;
            return builder.ToString();
        }

        private static string BuildURI(ITokenInfo tokenInfo, string label, byte[] id, CKO type, string pin)
        {
            var builder = new Pkcs11UriBuilder();
            builder.Token = tokenInfo.Label.Trim();
            builder.Serial = tokenInfo.SerialNumber.Trim();
            if (!string.IsNullOrEmpty(label))
                builder.Object = label;
            if (id != null && id.Length > 0)
                builder.Id = id;
            builder.Type = type;
            if (pin != null)
                builder.PinValue = pin;
            return builder.ToString();
        }

        /// <summary>
        /// Runs the action with a session on the first token that matches the URI, logged in
        /// as the user when the URI carries a PIN.
        /// </summary>
        private static void Execute(string libraryPath, Pkcs11Uri uri, Action<ISession> action)
        {
            lock (moduleLock)
            {
                using (IPkcs11Library library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, libraryPath, AppType.MultiThreaded))
                {
                    ISlot slot = Pkcs11UriUtils.GetMatchingSlotList(uri, library, SlotsType.WithTokenPresent).FirstOrDefault();
                    if (slot == null)
                        throw new InvalidOperationException(string.Format("Token não encontrado -- {0}", uri));

                    using (ISession session = slot.OpenSession(SessionType.ReadOnly))
                    {
                        bool loggedIn = false;
                        if (uri.PinValue != null)
                        {
                            session.Login(CKU.CKU_USER, uri.PinValue);
                            loggedIn = true;
                        }

                        try
                        {
                            action(session);
                        }
                        finally
                        {
                            if (loggedIn)
                                session.Logout();
                        }
                    }
                }
            }
        }

        internal static void WithPrivateKey(string libraryPath, string privateKeyURI, Action<ISession, IObjectHandle> action)
        {
            var keyUri = new Pkcs11Uri(privateKeyURI);

            Execute(libraryPath, keyUri, session =>
            {
                var keyHandle = FindObject(session, keyUri, CKO.CKO_PRIVATE_KEY);
                if (keyHandle == null)
                    throw new InvalidOperationException(string.Format("Chave privada não encontrada no token -- {0}", new Pkcs11UriBuilder(keyUri) { PinValue = null }));

                action(session, keyHandle);
            });
        }

        internal static byte[] Sign(string libraryPath, string privateKeyURI, CKM mechanism, byte[] data)
        {
            byte[] signature = null;
            WithPrivateKey(libraryPath, privateKeyURI, (session, key) =>
            {
                signature = session.Sign(factories.MechanismFactory.Create(mechanism), key, data);
            });
            return signature;
        }

        private static IObjectHandle FindObject(ISession session, Pkcs11Uri uri, CKO objectClass)
        {
            var template = Pkcs11UriUtils.GetObjectAttributes(uri, factories.ObjectAttributeFactory);
            if (!uri.Type.HasValue)
                template.Add(factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, objectClass));

            return session.FindAllObjects(template).FirstOrDefault();
        }
    }
}
