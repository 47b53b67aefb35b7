/*
 * Keeps one certificate choice per installation in the configuration store, and formats and
 * collects Windows certificates. Each save or removal reads the collection from
 * UtilsConfiguration, changes it and writes it back. Saving a new choice therefore first removes
 * the installation's entries, then reads the collection again and appends the new entry. Lookups
 * return null when nothing matches. The display helpers take the CN out of distinguished names,
 * and GetWindowsCertificates merges filtered certificates from the current user and local machine
 * personal stores.
 */
using RalsaZo.Interfaces.Security.Certificates;
using CyraRel.Models.Security.Certificates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace CyraRel
{
    public static class UtilsCertificate
    {
        public static void SaveSelectedCertificate(int installID, string installDomain, ICertificate certificate)
        {
            // Every entry of this installation is dropped first (one with the same thumbprint too,
            // so entries do not pile up), so that only the new one stays linked to it.
            RemoveOtherSavedCertificatesIfExists(installID, certificate);

            // Read after the removals so the new entry is appended to the collection as they left
            // it.
            var savedCertificates = UtilsConfiguration.GetSavedCertificates();
            savedCertificates.Add(SavedCertificate.Save(installID, installDomain, certificate));

            UtilsConfiguration.SaveCertificateCollection(savedCertificates);
        }

        private static void RemoveOtherSavedCertificatesIfExists(int installID, ICertificate certificate)
        {
            var certificates = UtilsConfiguration.GetSavedCertificates();

            // Returns early when the installation has no entry, and then nothing is written.
            var keyExists = certificates.FirstOrDefault(existingCertificate => existingCertificate.InstallID == installID) != null;

            if (keyExists == false)
            {
                return;
            }

            // Each match goes through RemoveSavedCertificate, which writes the collection once for
            // every entry it removes.
            foreach (var existingSavedCertificate in certificates.Where(existingSavedCertificate => existingSavedCertificate.InstallID == installID))
            {
                RemoveSavedCertificate(existingSavedCertificate);
            }
        }

        /// <summary>
        /// Returns the certificate of the first entry for the installation, or null when there is
        /// none or no collection.
        /// </summary>
        public static ICertificate GetSavedCertificate(int installID)
        {
            return UtilsConfiguration.GetSavedCertificates()?.Where(savedCertificate => savedCertificate.InstallID == installID)?.FirstOrDefault()?.GetCertificate();
        }

        /// <summary>
        /// Ignores the installation and takes the first saved entry, or null when the collection is
        /// empty or null.
        /// </summary>
        public static ICertificate GetFirstSavedCertificate()
        {
            return UtilsConfiguration.GetSavedCertificates()?.FirstOrDefault()?.GetCertificate();
        }

        public static void RemoveSavedCertificate(SavedCertificate certificateToRemove)
        {
            // Entries are matched by installation and thumbprint, so another installation's entry
            // for the same certificate stays.
            var certificateToRemoveOnCollectionIndex = UtilsConfiguration.GetSavedCertificates().FindIndex(savedCertificate => savedCertificate.InstallID == certificateToRemove.InstallID && savedCertificate.Thumbprint == certificateToRemove.Thumbprint);

            // -1 means no entry matches, and then nothing is written.
            if (certificateToRemoveOnCollectionIndex == -1)
            {
                return;
            }

            var newSavedCertificatesCollection = UtilsConfiguration.GetSavedCertificates();
            newSavedCertificatesCollection.RemoveAt(certificateToRemoveOnCollectionIndex);

            UtilsConfiguration.SaveCertificateCollection(newSavedCertificatesCollection);
        }

        public static string GetCN(X500DistinguishedName distinguishedName)
        {
        // When "CN=" is absent IndexOf gives -1, so startIndex is 2 and the whole name is
        // returned.
        var startIndex = distinguishedName.Name.IndexOf("CN=") + 3;
        if (startIndex < 3)
            return distinguishedName.Name;

        // The name runs to the first comma after "CN=", or to the end when CN is the last part. For
        // example, "O=X, CN=Ana, C=BR" and "O=X, CN=Ana" both give "Ana".
        var endIndex = distinguishedName.Name.IndexOf(",", startIndex);
        return endIndex < 0 ? distinguishedName.Name.Substring(startIndex) : distinguishedName.Name.Substring(startIndex, endIndex - startIndex);
        }

        public static string GetCertificateLabel(X509Certificate2 x509Certificate)
        {
            // Builds three lines: the subject CN, the issuer CN after "Emitido por:", and the
            // validity range as day/month/year.
            return
            $"{GetCN(x509Certificate.SubjectName)}{Environment.NewLine}" +
            $"Emitido por: {GetCN(x509Certificate.IssuerName)}{Environment.NewLine}" +
            $"Válido de {x509Certificate.NotBefore.ToString("dd/MM/yyyy")} até {x509Certificate.NotAfter.ToString("dd/MM/yyyy")}";
        }

        /// <summary>
        /// Both stores are the personal store of their location. A certificate is kept when its
        /// subject contains "A3" in any case, or when it has a private key and its subject lacks
        /// "A1". For example, one named with A1 but not A3 and holding a key is dropped, while an
        /// A3-named one is kept even without a key.
        /// </summary>
        public static List<WindowsCertificate> GetWindowsCertificates()
        {
            var filteredCertificates = new X509Certificate2Collection();

            var currentUserStore = new X509Store(StoreLocation.CurrentUser);
            currentUserStore.Open(OpenFlags.ReadOnly);

            foreach (var certificate in currentUserStore.Certificates)
            {
                if ((certificate.SubjectName.Name.IndexOf("A3", StringComparison.CurrentCultureIgnoreCase) != -1) ||
                    ((certificate.HasPrivateKey && certificate.SubjectName.Name.IndexOf("A1", StringComparison.CurrentCultureIgnoreCase) == -1)))
                {
                    filteredCertificates.Add(certificate);
                }
            }

            var localMachineStore = new X509Store(StoreLocation.LocalMachine);
            localMachineStore.Open(OpenFlags.ReadOnly);

            foreach (var certificate in localMachineStore.Certificates)
            {
                if ((certificate.SubjectName.Name.IndexOf("A3", StringComparison.CurrentCultureIgnoreCase) != -1) ||
                    ((certificate.HasPrivateKey && certificate.SubjectName.Name.IndexOf("A1", StringComparison.CurrentCultureIgnoreCase) == -1)))
                {
                    filteredCertificates.Add(certificate);
                }
            }

            // OfType turns the collection into a typed sequence, and each item is wrapped in a
            // WindowsCertificate.
            var windowsCertificates = filteredCertificates.OfType<X509Certificate2>().Select(x509Certificate => new WindowsCertificate(x509Certificate));

            return windowsCertificates.ToList();
        }
    }
}
