/*
 * Keeps the desktop client's settings as string values under one HKEY_LOCAL_MACHINE key whose path
 * is AppGlobalConfiguration.REGISTRY_ROOT_PATH. Every property goes through the private
 * GetRegistryKey and SaveRegistryKey pair. Getters parse the stored text back into numbers,
 * booleans, dates, enums, a printer map or JSON objects, and several fall back to
 * AppGlobalConfiguration defaults when a value is missing or not positive. The NFC-e offline
 * certificate and its password are stored DPAPI-protected at machine scope. Start-with-Windows is
 * handled separately through the Windows Run key.
 */
namespace CyraRel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RalsaZo.Library.Peripherals;
    using RalsaZo.Library.Peripherals.Models;
    using RalsaZo.Library.SAT;
    using RalsaZo.Library.SAT.Models;
    using CyraRel.Models;
    using CyraRel.Models.Security.Certificates;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Forms = System.Windows.Forms;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public static class UtilsConfiguration
    {
        /// <summary>
        /// Read once when the class is first used. Every registry read and write takes
        /// REGISTRY_ROOT_PATH from this snapshot, while the port and waiting-time properties fetch
        /// a fresh configuration for their defaults.
        /// </summary>
        private static AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Plain string settings like this one store the value unchanged; assigning null stores an
        /// empty string, which reads back as null.
        /// </summary>
        public static string DesktopClientID
        {
            get
            {
                return GetRegistryKey("ClientID");
            }
            set
            {
                SaveRegistryKey("ClientID", value);
            }
        }

        public static int InstallID
        {
            get
            {
                // The stored text goes through the library parser, and when nothing is stored the
                // parser receives null.
                return RalsaZo.Library.Parser.ToInt32(GetRegistryKey("InstallId"));
            }
            set
            {
                SaveRegistryKey("InstallId", value.ToString());
            }
        }

        public static string InstallationDomain
        {
            get
            {
                return GetRegistryKey("InstallationDomain");
            }
            set
            {
                SaveRegistryKey("InstallationDomain", value);
            }
        }

        public static string FullInstallationDomain
        {
            get
            {
                return GetRegistryKey("FullInstallationDomain");
            }
            set
            {
                SaveRegistryKey("FullInstallationDomain", value);
            }
        }

        public static string ContactEmail
        {
            get
            {
                return GetRegistryKey("ContactEmail");
            }
            set
            {
                SaveRegistryKey("ContactEmail", value);
            }
        }

        public static DateTime? LastExecutionDate
        {
            get
            {
                return RalsaZo.Library.Parser.ToDateTimeNullable(GetRegistryKey("LastExecutionDate"));
            }
            set
            {
                // Dates are written with the fixed pattern yyyy-MM-dd HH:mm:ss.fff so they keep
                // their milliseconds; null is saved as an empty string and therefore reads back as
                // null.
                SaveRegistryKey("LastExecutionDate", value.HasValue ? value.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") : null);
            }
        }

        public static string LastExecutionVersion
        {
            get
            {
                return GetRegistryKey("LastExecutionVersion");
            }
            set
            {
                SaveRegistryKey("LastExecutionVersion", value);
            }
        }

        public static string Authorization
        {
            get
            {
                return GetRegistryKey("Authorization");
            }
            set
            {
                SaveRegistryKey("Authorization", value);
            }
        }

        public static DateTime? AuthorizationDate
        {
            get
            {
                return RalsaZo.Library.Parser.ToDateTimeNullable(GetRegistryKey("AuthorizationDate"));
            }
            set
            {
                // Uses the same fixed date pattern and null handling as LastExecutionDate.
                SaveRegistryKey("AuthorizationDate", value.HasValue ? value.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") : null);
            }
        }

        public static int ServicePort
        {
            get
            {
                AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

                int port = RalsaZo.Library.Parser.ToInt32(GetRegistryKey("ServicePort"));

                // A missing, zero or negative stored port falls back to SERVICE_DEFAULT_PORT, so a
                // stored 0 returns the default rather than 0.
                if (port <= 0)
                    port = appGlobalConfiguration.SERVICE_DEFAULT_PORT;

                return port;
            }
            set
            {
                // Non-positive values are replaced by the default before saving, so setting -5
                // stores the default port's text.
                if (value <= 0)
                {
                    AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
                    SaveRegistryKey("ServicePort", appGlobalConfiguration.SERVICE_DEFAULT_PORT.ToString());
                }
                else
                {
                    SaveRegistryKey("ServicePort", value.ToString());
                }
            }
        }

        /// <summary>
        /// Checks the raw registry value, because the ServicePort getter always returns a port and
        /// never shows that nothing is stored.
        /// </summary>
        public static bool HasServicePort()
        {
            return !string.IsNullOrEmpty(GetRegistryKey("ServicePort"));
        }

        public static string LocalServerIp
        {
            get
            {
                return GetRegistryKey("LocalServerIp");
            }
            set
            {
                SaveRegistryKey("LocalServerIp", value);
            }
        }

        public static int LocalServerPort
        {
            get
            {
                AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

                int port = RalsaZo.Library.Parser.ToInt32(GetRegistryKey("LocalServerPort"));

                // Follows the same fallback rule as ServicePort, using LOCAL_SERVER_DEFAULT_PORT.
                if (port <= 0)
                    port = appGlobalConfiguration.LOCAL_SERVER_DEFAULT_PORT;

                return port;
            }
            set
            {
                if (value <= 0)
                {
                    AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
                    SaveRegistryKey("LocalServerPort", appGlobalConfiguration.LOCAL_SERVER_DEFAULT_PORT.ToString());
                }
                else
                {
                    SaveRegistryKey("LocalServerPort", value.ToString());
                }
            }
        }

        public static bool NFceOfflineEnabled
        {
            get
            {
                return RalsaZo.Library.Parser.ToBool(GetRegistryKey("NfceOfflineEnabled"));
            }
            set
            {
                // Stored as bool.ToString(), that is True or False, and read back through the
                // library parser.
                SaveRegistryKey("NfceOfflineEnabled", value.ToString());
            }
        }

        public static long NfceOfflineNumber
        {
            get
            {
                return RalsaZo.Library.Parser.ToInt64(GetRegistryKey("NfceOfflineNumber"));
            }
            set
            {
                SaveRegistryKey("NfceOfflineNumber", value.ToString());
            }
        }

        public static int NfceOfflineSerie
        {
            get
            {
                return RalsaZo.Library.Parser.ToInt32(GetRegistryKey("NfceOfflineSerie"));
            }
            set
            {
                SaveRegistryKey("NfceOfflineSerie", value.ToString());
            }
        }

        public static string NfceOfflineCertificatePath
        {
            get
            {
                try
                {
                    string certificatePath = GetRegistryKey("NfceOfflineCertificatePath");

                    // An empty stored path is reported as null, and any registry error also yields
                    // null instead of an exception.
                    if (string.IsNullOrEmpty(certificatePath))
                        return null;

                    return certificatePath;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // Assigning null leaves the previous path in place. To clear it, assign an empty
                // string, which then reads back as null.
                if (value != null)
                {
                    SaveRegistryKey("NfceOfflineCertificatePath", value);
                }
            }
        }

        public static string NfceOfflineCertificatePassword
        {
            get
            {
                try
                {
                    string certificatePassword = GetRegistryKey("NfceOfflineCertificatePassword");

                    if (string.IsNullOrEmpty(certificatePassword))
                        return null;
                    
                    try
                    {
                        // The stored form is Base64 of the UTF-8 password protected with DPAPI at
                        // machine scope, so reading it means Base64 decode, Unprotect, then UTF-8
                        // decode.
                        return System.Text.Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(certificatePassword), null, DataProtectionScope.LocalMachine));
                    }
                    catch
                    {
                        // Senha gravada sem proteção por versões anteriores
                        return certificatePassword;
                    }
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                if (value != null)
                {
                    // Null leaves the stored password untouched, and an empty string is saved
                    // unprotected, which the getter reads as null. Any other value is encrypted
                    // with LocalMachine scope, so the ciphertext is tied to this machine rather
                    // than to the user who wrote it.
                    SaveRegistryKey("NfceOfflineCertificatePassword", value.Length == 0 ? value : Convert.ToBase64String(ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine)));
                }
            }
        }

        public static X509Certificate2 NfceOfflineCertificate
        {
            get
            {
                try
                {
                    string certificateString = GetRegistryKey("NfceOfflineCertificate");

                    if (string.IsNullOrEmpty(certificateString))
                        return null;

                    X509Certificate2 certificate = new X509Certificate2();
                    // The registry holds Base64 of a DPAPI-protected PFX export. Any failure in
                    // decoding, unprotecting or importing is swallowed, and the getter returns
                    // null.
                    certificate.Import(ProtectedData.Unprotect(Convert.FromBase64String(certificateString), null, DataProtectionScope.LocalMachine));

                    return certificate;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                if (value != null)
                {
                    // The certificate is exported as PFX bytes, protected at machine scope, then
                    // Base64-encoded so it fits a string registry value.
                    string strCertificate = Convert.ToBase64String(ProtectedData.Protect(value.Export(X509ContentType.Pfx), null, DataProtectionScope.LocalMachine));
                    SaveRegistryKey("NfceOfflineCertificate", strCertificate);
                }
                else
                {
                    // Unlike the path and password setters, null here clears the stored
                    // certificate.
                    SaveRegistryKey("NfceOfflineCertificate", null);
                }
            }
        }

        public static string SatBrand
        {
            get
            {
                return GetRegistryKey("SatBrand");
            }
            set
            {
                SaveRegistryKey("SatBrand", value);
            }
        }

        public static SatModelEnum SatBrandEnum
        {
            get
            {
                // Matches the exact, case-sensitive brand text written through SatBrand. CS
                // Devices maps to PcSat, and a brand that is missing or not listed throws.
                switch (SatBrand)
                {
                    case "Sweda":
                        return SatModelEnum.Sweda;

                    case "Bematech":
                        return SatModelEnum.Bematech;

                    case "Bematech Sat Go":
                        return SatModelEnum.BematechSatGo;

                    case "Elgin SAT I":
                        return SatModelEnum.ElginSATI;

                    case "Elgin SAT II":
                        return SatModelEnum.ElginSATII;

                    case "Elgin Smart Sat":
                        return SatModelEnum.ElginSmartSat;

                    case "Elgin MFE":
                        return SatModelEnum.ElginMFE;

                    case "Gertec":
                        return SatModelEnum.Gertec;

                    case "Urano":
                        return SatModelEnum.Urano;

                    case "Kryptus":
                        return SatModelEnum.Kryptus;

                    case "Dimep":
                        return SatModelEnum.Dimep;

                    case "Tanca":
                        return SatModelEnum.Tanca;

                    case "Nitere":
                        return SatModelEnum.Nitere;

                    case "Daruma":
                        return SatModelEnum.Daruma;

                    case "Control iD":
                        return SatModelEnum.ControlID;

                    case "Epson":
                        return SatModelEnum.Epson;

                    case "CS Devices":
                        return SatModelEnum.PcSat;

                    default:
                        throw new ArgumentOutOfRangeException("Não foi possível encontrar a marca do SAT.");
                }
            }
        }
        public static string SatSerialNumber
        {
            get
            {
                return GetRegistryKey("SatSerialNumber");
            }
            set
            {
                SaveRegistryKey("SatSerialNumber", value);
            }
        }

        public static string SatActivationCode
        {
            get
            {
                return GetRegistryKey("SatActivationCode");
            }
            set
            {
                SaveRegistryKey("SatActivationCode", value);
            }
        }

        public static string SatVersion
        {
            get
            {
                return GetRegistryKey("SatVersion");
            }
            set
            {
                SaveRegistryKey("SatVersion", value);
            }
        }

        public static Dictionary<int, string> BarTabPrinterName
        {
            get
            {
                // The stored value is a semicolon-separated list with one entry per key of the
                // returned dictionary.
                string printerNameString = GetRegistryKey("BarTabPrinterName");

                List<string> printerNames = new List<string>();

                if (!string.IsNullOrEmpty(printerNameString))
                    printerNames = printerNameString.Split(';').ToList();

                // sempre adiciona as 10 impressoras para não dar erro de IndexOfRange
                while (printerNames.Count < 10)
                    printerNames.Add(",");

                Dictionary<int, string> result = new Dictionary<int, string>();

                // Keys start at 1, and entries without a comma become a lone comma. For example,
                // stored A,B;C gives key 1 holding A,B, key 2 holding a comma, and keys 3 to 10 a
                // comma from the padding; more than ten stored entries produce more than ten keys.
                for (int i = 0; i < printerNames.Count; i++)
                    result.Add(i + 1, printerNames[i].IndexOf(',') > -1 ? printerNames[i] : ",");

                return result;
            }
            set
            {
                List<string> printerNames = new List<string>();

                // Values are joined in the dictionary's enumeration order and the keys are not
                // stored, so each entry's position comes from that order alone.
                foreach (KeyValuePair<int, string> kvp in value)
                    printerNames.Add(kvp.Value);

                string printerNamesString = string.Join(";", printerNames);
                SaveRegistryKey("BarTabPrinterName", printerNamesString);
            }
        }

        public static ScaleModelsEnum ScaleModel
        {
            get
            {
                // The empty-string default keeps null out of the switch. Only the two names
                // written by the setter's ToString() map to a model, and everything else maps to
                // Empty.
                switch (GetRegistryKey("ScaleModel", string.Empty))
                {
                    case "UranoPOP":
                        return ScaleModelsEnum.UranoPOP;
                    case "ToledoPrix":
                        return ScaleModelsEnum.ToledoPrix;

                    default:
                        return ScaleModelsEnum.Empty;
                }
            }
            set
            {
                SaveRegistryKey("ScaleModel", value.ToString());
            }
        }

        public static ScaleConfiguration ScaleConfiguration
        {
            get
            {
                string scaleConfigurationString = GetRegistryKey("ScaleConfiguration");
                // Absent or empty values give null. A null set through the setter is stored as the
                // JSON text null, which also deserializes to null.
                if (scaleConfigurationString == null)
                    return null;

                return JsonConvert.DeserializeObject<ScaleConfiguration>(scaleConfigurationString);
            }
            set
            {
                SaveRegistryKey("ScaleConfiguration", JsonConvert.SerializeObject(value));
            }
        }
        
        public static int CertificateWaitingTime
        {
            get
            {
                AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

                // The value name CertificateWaintingTime is how it appears in the registry, so
                // getter and setter must keep that spelling to find existing data. Non-positive
                // values fall back to CERTIFICATE_DEFAULT_WAITING_TIME.
                int waitingTime = RalsaZo.Library.Parser.ToInt32(GetRegistryKey("CertificateWaintingTime"));

                if (waitingTime <= 0)
                    waitingTime = appGlobalConfiguration.CERTIFICATE_DEFAULT_WAITING_TIME;

                return waitingTime;
            }
            set
            {
                if (value <= 0)
                {
                    AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
                    SaveRegistryKey("CertificateWaintingTime", appGlobalConfiguration.CERTIFICATE_DEFAULT_WAITING_TIME.ToString());
                }
                else
                {
                    SaveRegistryKey("CertificateWaintingTime", value.ToString());
                }
            }
        }

        public static bool UseWindowsCertificateInterfaceOnly
        {
            // A missing value defaults to the text false, and unparseable text also gives false;
            // the setter writes lowercase true or false.
            get => bool.TryParse(GetRegistryKey("UseWindowsCertificateInterfaceOnly", "false"), out bool enabled) ? enabled : false;
            set => SaveRegistryKey("UseWindowsCertificateInterfaceOnly", value.ToString().ToLowerInvariant());
        }

        public static bool GetStartWindows()
        {
            AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

            // A 32-bit system uses the current user's Run key and a 64-bit one the machine-wide
            // Wow6432Node Run key. The entry counts as present when a value named after
            // APPLICATION_TITLE exists there.
            if (!Environment.Is64BitOperatingSystem)
            {
                using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (runKey.GetValue(appGlobalConfiguration.APPLICATION_TITLE) == null)
                        return false;

                    return true;
                }
            }
            else
            {
                using (RegistryKey runKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (runKey.GetValue(appGlobalConfiguration.APPLICATION_TITLE) == null)
                        return false;

                    return true;
                }
            }
        }

        public static void SetStartWindows(bool enabled)
        {
            AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

            // Must pick the same Run key as GetStartWindows. Enabling writes the quoted executable
            // path followed by PARAM_SYSTEM_START, and disabling deletes the value without
            // throwing if it is already gone.
            if (!Environment.Is64BitOperatingSystem)
            {
                using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (enabled)
                        runKey.SetValue(appGlobalConfiguration.APPLICATION_TITLE, $"\"{ Forms.Application.ExecutablePath }\" {appGlobalConfiguration.PARAM_SYSTEM_START}");
                    else
                        runKey.DeleteValue(appGlobalConfiguration.APPLICATION_TITLE, false);
                }
            }
            else
            {
                using (RegistryKey runKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (enabled)
                        runKey.SetValue(appGlobalConfiguration.APPLICATION_TITLE, $"\"{ Forms.Application.ExecutablePath }\" {appGlobalConfiguration.PARAM_SYSTEM_START}");
                    else
                        runKey.DeleteValue(appGlobalConfiguration.APPLICATION_TITLE, false);
                }
            }
        }

        private static void SaveRegistryKey(string name, string value)
        {
            // Null becomes an empty string, which GetRegistryKey treats as absent, so writing null
            // clears the setting.
            if (value == null)
                value = string.Empty;

            // The root key is created on first write when it is missing, and every value is stored
            // as a plain string.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(appGlobalConfiguration.REGISTRY_ROOT_PATH, true);
            if (key == null)
                key = Registry.LocalMachine.CreateSubKey(appGlobalConfiguration.REGISTRY_ROOT_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);

            key.SetValue(name, value, RegistryValueKind.String);
        }

        private static string GetRegistryKey(string name, string defaultValue = null)
        {
            // Returns defaultValue when the root key, the value or its text is missing or empty;
            // non-string registry values come back through ToString().
            RegistryKey key = Registry.LocalMachine.OpenSubKey(appGlobalConfiguration.REGISTRY_ROOT_PATH, true);
            if (key == null)
                return defaultValue;

            var value = key.GetValue(name);

            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return defaultValue;

            return value.ToString();
        }

        public static void SaveCertificateCollection(List<SavedCertificate> savedCertificates)
        {
            string savedJson = JsonConvert.SerializeObject(savedCertificates);
            // The value name comes from nameof on the enum member, so renaming that member changes
            // where the collection is stored.
            SaveRegistryKey(nameof(UtilsDesktop.SavedCertificatesEnum.MUPCertificateCollection), savedJson);
        }
        public static List<SavedCertificate> GetSavedCertificates()
        {
            // The [] default yields an empty list when nothing is saved. A list saved as null is
            // stored as JSON null and comes back as null.
            string savedJson = GetRegistryKey(nameof(UtilsDesktop.SavedCertificatesEnum.MUPCertificateCollection), "[]");
            return JsonConvert.DeserializeObject<List<SavedCertificate>>(savedJson);
        }
    }
}
