/*
 * Static helpers for a Windows Forms desktop client. They lazily build one shared configuration
 * object, and the message-box, update, URL and certificate helpers read their titles, file names
 * and server settings from it. The update flow has three steps: CheckHasUpdate fetches the
 * server's version string, DownloadUpdate empties the update folder and fills it with the setup,
 * the updater and its config, and StartUpdate launches that updater. The .NET installer follows
 * the same download-then-start pattern. Other members read the registry and network interfaces to
 * report installed runtimes and local IPv4 addresses, choose API base URLs from the installation
 * domain, let the user pick a signing certificate, and map enum values to and from their
 * Description attributes.
 */
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Library;
using RalsaZo.Library.Extensions;
using RalsaZo.Models.Sync;
using CyraRel.BusinessDesktop;
using CyraRel.Models;
using CyraRel.Models.Security.Certificates;
using CyraRel.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace CyraRel
{
    public static class UtilsDesktop
    {
        /// <summary>
        /// Cache that stays null until the first GetAppGlobalConfiguration call, after which every
        /// caller in the process gets this same object.
        /// </summary>
        private static AppGlobalConfiguration appGlobalConfiguration = null;

        /// <summary>
        /// Creates the configuration on the first call and returns the cached instance afterwards,
        /// so any change made to it is visible to every helper that reads it.
        /// </summary>
        public static AppGlobalConfiguration GetAppGlobalConfiguration()
        {
            if (appGlobalConfiguration != null)
                return appGlobalConfiguration;

            appGlobalConfiguration = new AppGlobalConfiguration();
            return appGlobalConfiguration;
        }

        public static bool ValidateBaseRequest(BaseRequest request)
        {
            // A request passes only with a nonzero install id and both domain strings non-empty; a
            // null request throws NullReferenceException here rather than returning false.
            return request.installId != 0 && !string.IsNullOrEmpty(request.installationDomain) && !string.IsNullOrEmpty(request.fullInstallationDomain);
        }

        public static bool LocalServerEnabled
        {
            get
            {
                // Both a positive port and a non-empty IP are required, so a port of 0 or below
                // turns the local server off even when an IP is set.
                return UtilsConfiguration.LocalServerPort > 0 && !string.IsNullOrEmpty(UtilsConfiguration.LocalServerIp);
            }
        }

        public static string LocalServerHost
        {
            get
            {
                // Dots in the configured IP become hyphens, so an IP of the form a.b.c.d yields
                // local-a-b-c-d followed by the fixed suffix; with no IP configured Replace
                // throws, so check LocalServerEnabled first.
                return string.Format("local-{0}.dsk.erp.example", UtilsConfiguration.LocalServerIp.Replace(".", "-"));
            }
        }

        /// <summary>
        /// Logs the error with its exception, method and extra info before showing a modal OK box
        /// with an exclamation icon, titled with the configured application title; a null owner
        /// shows the box without a parent window.
        /// </summary>
        public static void ShowMessageBoxError(IWin32Window owner, string message, Exception exception = null, MethodBase method = null, string additionalInfo = null)
        {
            AppGlobalConfiguration config = GetAppGlobalConfiguration();
            Log.WriteError(message, exception, method, additionalInfo);
            MessageBox.Show(owner, message, config.APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static DialogResult ShowMessageBoxConfirmation(IWin32Window owner, string message)
        {
            // The question is logged as information, not as an error, and the caller reads
            // DialogResult.Yes or No from the return value.
            Log.WriteInformation(message);
            AppGlobalConfiguration config = GetAppGlobalConfiguration();
            return MessageBox.Show(owner, message, config.APPLICATION_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
        }

        public static void ShowCriticalError(IWin32Window owner, string message, Exception exception = null, MethodBase method = null, string additionalInfo = null)
        {
            // The error is logged first, so it is recorded even if the dialog fails to show.
            Log.WriteError(message, exception, method, additionalInfo);
            string errorDetails = message;

            // Only with a debugger attached are the full exception details appended after a blank
            // line; otherwise the form's details text equals the message.
            if (Debugger.IsAttached)
                errorDetails = string.Format("{0}\r\n\r\n{1}", errorDetails, exception.GetFullExceptionMessage());

            ErrorForm.ShowDialog(owner, message, errorDetails);
        }

        public static void ShowCustomErrorOrCriticalError(IWin32Window owner, string message, Exception exception = null, MethodBase method = null, string additionalInfo = null)
        {
            // Forwards every argument unchanged, so callers get the critical error form.
            ShowCriticalError(owner, message, exception, method, additionalInfo);
        }

        public static void ShowCustomErrorOrMessageBoxError(IWin32Window owner, string message, Exception exception = null, MethodBase method = null, string additionalInfo = null)
        {
            // Forwards every argument unchanged, so callers get the logged message box.
            ShowMessageBoxError(owner, message, exception, method, additionalInfo);
        }

        /// <summary>
        /// Same box as ShowMessageBoxError but nothing is logged.
        /// </summary>
        public static void ShowMessageBoxAlert(IWin32Window owner, string message)
        {
            AppGlobalConfiguration config = GetAppGlobalConfiguration();
            MessageBox.Show(owner, message, config.APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static bool ShowQuestionOKCancel(IWin32Window owner, string message)
        {
            AppGlobalConfiguration config = GetAppGlobalConfiguration();
            // Returns true only for OK; Cancel or closing the box gives false.
            return MessageBox.Show(owner, message, config.APPLICATION_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        public static DialogResult ShowQuestionYesNoCancel(IWin32Window owner, string message)
        {
            AppGlobalConfiguration config = GetAppGlobalConfiguration();
            // Returns the raw result so the caller can tell Yes, No and Cancel apart.
            return MessageBox.Show(owner, message, config.APPLICATION_TITLE, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        public static void ShowMessageBoxInformation(IWin32Window owner, string message)
        {
            AppGlobalConfiguration config = GetAppGlobalConfiguration();
            MessageBox.Show(owner, message, config.APPLICATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public static void ShowMessageBoxWindowsIncompatible(IWin32Window window)
        {
            // Goes through ShowMessageBoxError, so the incompatible-Windows text is also written
            // to the error log.
            UtilsDesktop.ShowMessageBoxError(null, UtilsDesktop.GetAppGlobalConfiguration().ERROR_INCOMPATIBLE_WINDOWS_VERSION);
        }

        public static string GetAppVersion(bool includeRevision = false)
        {
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            if(includeRevision == false)
                return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
            else
                return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision.ToString());
        }

        /// <summary>
        /// Always four parts. CheckHasUpdate compares this exact string with the server's version
        /// file, so that file must use the same four-part form to count as equal.
        /// </summary>
        public static string GetFullAppVersion()
        {
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        /// <summary>
        /// Folder of the executing assembly; the makecert, certificate and resource paths below are
        /// built from it.
        /// </summary>
        public static string GetExecuteDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Looks in the 32-bit system folder (SystemX86) and throws InvalidOperationException
        /// naming the path when netsh.exe is absent, so a returned path existed at the time of the
        /// check.
        /// </summary>
        public static string GetNetshPath()
        {
            string netshPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "netsh.exe");
            if(!File.Exists(netshPath))
                throw new InvalidOperationException(string.Format("Aplicativo do Windows netsh.exe não encontrado -- Caminho: {0}", netshPath));
            return netshPath;
        }

        /// <summary>
        /// Same lookup and failure rule as GetNetshPath, for certutil.exe.
        /// </summary>
        public static string GetCertUtilPath()
        {
            string certUtilPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "certutil.exe");
            if(!File.Exists(certUtilPath))
                throw new InvalidOperationException(string.Format("Aplicativo do Windows certutil.exe não encontrado -- Caminho: {0}", certUtilPath));
            return certUtilPath;
        }

        /// <summary>
        /// Chooses the bundled copy under Utils\win64 or Utils\win32 beside the executable by the
        /// operating system's bitness, not the process's, and throws when that copy is absent.
        /// </summary>
        public static string GetMakecertPath()
        {
            string makecertPath;
            if(Environment.Is64BitOperatingSystem)
                makecertPath = Path.Combine(GetExecuteDirectory(), "Utils\\win64\\makecert.exe");
            else
                makecertPath = Path.Combine(GetExecuteDirectory(), "Utils\\win32\\makecert.exe");
            if(!File.Exists(makecertPath))
                throw new InvalidOperationException(string.Format("Aplicativo makecert.exe não encontrado -- Caminho: {0}", makecertPath));

            return makecertPath;
        }

        /// <summary>
        /// Returns the Certificate folder beside the executable; Directory.CreateDirectory leaves
        /// an existing folder untouched, so the folder exists on return.
        /// </summary>
        public static string GetCertificateFolderPath()
        {
            string certificatePath = Path.Combine(GetExecuteDirectory(), "Certificate");
            if(!File.Exists(certificatePath))
                Directory.CreateDirectory(certificatePath);

            return certificatePath;
        }

        /// <summary>
        /// Only joins the file name to the certificate folder and does not check that the file
        /// exists; ValidateCertificateExists does that.
        /// </summary>
        public static string GetCertificatePath(string certificateFilename)
        {
            return Path.Combine(GetCertificateFolderPath(), certificateFilename);
        }

        /// <summary>
        /// Resource folder beside the executable; unlike the certificate folder, it is not created
        /// here.
        /// </summary>
        public static string GetResourcesOmegaNFPath()
        {
            return Path.Combine(GetExecuteDirectory(), "ResourcesOmegaNF");
        }

        /// <summary>
        /// Loads the password-protected certificate named in the configuration from the
        /// certificates subfolder of the resource folder. It returns null when the file is absent
        /// or when any step throws. In the throwing case the error is logged with the path, which
        /// is still null if the failure came before the path was built.
        /// </summary>
        public static X509Certificate2 GetCertificateRalsaZo()
        {
            string filepath = null;
            try
            {
                AppGlobalConfiguration config = GetAppGlobalConfiguration();

                filepath = Path.Combine(GetResourcesOmegaNFPath(), string.Format("certificates\\{0}", config.CERTIFICATE_RALSAZO_NAME));
                if(!File.Exists(filepath))
                    return null;

                return new CertificateManager().GetCertificateFromFile(filepath, config.CERTIFICATE_RALSAZO_PASSWORD, false);
            }
            catch(Exception ex)
            {
                Log.WriteError(string.Format("Erro ao obter o arquivo do certificado RalsaZo -- path: {0} -- {1}", filepath, ex.Message), ex);
                return null;
            }
        }
        /// <summary>
        /// With throwException true a missing file raises InvalidOperationException naming the full
        /// path; otherwise the method returns false, and it returns true whenever the file exists.
        /// </summary>
        public static bool ValidateCertificateExists(string certificateFilename, bool throwException)
        {
            string certificateFilepath = GetCertificatePath(certificateFilename);
            if(!File.Exists(certificateFilepath))
            {
                if(throwException)
                    throw new InvalidOperationException(string.Format("Arquivo do certificado não encontrado -- Caminho: {0}", certificateFilepath));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Integer percentage, truncated toward zero: step 1 of 3 gives 33 and step 2 of 3 gives
        /// 66. A total of zero or less returns 0 instead of dividing by zero, and a step past the
        /// total gives more than 100.
        /// </summary>
        public static int CalculateProgress(int step, int totalSteps)
        {
            if(totalSteps <= 0)
                return 0;
            else
                return (step * 100) / totalSteps;
        }

        /// <summary>
        /// Without a configured installation domain, the installation form is shown first, and
        /// anything other than OK returns without opening a page. The URL is https, then the
        /// installation domain, a dot and the configured ERP domain; any failure to open it is
        /// logged and rethrown as InvalidOperationException wrapping the original.
        /// </summary>
        public static void OpenLoginWebsite()
        {
            if(string.IsNullOrEmpty(UtilsConfiguration.InstallationDomain))
            {
                InstallationForm form = new InstallationForm();
                if(form.ShowDialog() != DialogResult.OK)
                    return;
            }

            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();
            string url = "https://" + UtilsConfiguration.InstallationDomain + "." + config.ERP_DOMAIN;
            try
            {
                // On .NET Framework ProcessStartInfo defaults to shell execute, which lets
                // Process.Start hand a URL to the default browser instead of treating it as an
                // executable.
                ProcessStartInfo psi = new ProcessStartInfo(url);
                Process.Start(psi);
            }
            catch(Exception ex)
            {
                string message = string.Format("Erro ao tentar abrir a url da instalação -- url: {0} -- exception: {1}", url, ex.Message);
                Log.WriteError(message, ex, MethodBase.GetCurrentMethod());
                throw new InvalidOperationException(message, ex);
            }
        }

        /// <summary>
        /// Translates the well-known world SID into its account name, which is localized by Windows
        /// language, so grants by name match the local system; if translation fails it logs and
        /// falls back to the literal "everyone".
        /// </summary>
        public static string GetEveryoneUsername()
        {
            try
            {
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                NTAccount ntAccount = (NTAccount)everyone.Translate(typeof(NTAccount));
                return ntAccount.Value;
            }
            catch(Exception ex)
            {
                Log.WriteError("Erro ao obter o nome do usuário Everyone do Windows", ex, MethodBase.GetCurrentMethod());
                return "everyone";
            }
        }
        /// <summary>
        /// A port counts as taken when any active TCP connection uses it as its local port or any
        /// TCP listener is bound to it; UDP is not checked, and a port found free here can be taken
        /// right after this returns.
        /// </summary>
        public static bool CheckPortIsAvailable(int port)
        {
            bool isAvailable = true;

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();

            foreach(TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                if(tcpi.LocalEndPoint.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }

            if(ipGlobalProperties.GetActiveTcpListeners().Any(listener => listener.Port == port))
                isAvailable = false;

            return isAvailable; 
        }
        /// <summary>
        /// Downloads the server's version file as a string and compares it to the four-part client
        /// version with exact equality, so any difference, older or newer, reports an update. On
        /// any failure it logs and returns false, and serverVersion stays empty unless the download
        /// itself succeeded.
        /// </summary>
        public static bool CheckHasUpdate(out string serverVersion)
        {
            bool hasUpdate = false;

            serverVersion = string.Empty;
            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();
            try
            {
                // The server URL is the configured update base, a slash and the version file name;
                // a malformed base makes the Uri constructor throw, and the catch below turns that
                // into false.
                Uri urlServerVersion = new Uri(string.Format("{0}/{1}", config.URL_SERVER_UPDATE, config.VERSION_FILE_NAME));
                string clientVersion = GetFullAppVersion();

                Assembly assembly = Assembly.GetExecutingAssembly();
                string executableFolderPath = IO.GetExecutableFolderPath(assembly);
                
                JsonWebClient serverVersionClient = new JsonWebClient();
                serverVersion = serverVersionClient.GetReturnString(urlServerVersion);

                if(!string.Equals(serverVersion, clientVersion))
                    hasUpdate = true;
            }
            catch(Exception ex)
            {
                string message = string.Format("Erro ao verificar atualizações -- {0}", ex.Message);
                Log.WriteError(message, ex, MethodBase.GetCurrentMethod());
                hasUpdate = false;
            }

            return hasUpdate;
        }

        /// <summary>
        /// Intended to follow CheckHasUpdate with the version it returned and to precede
        /// StartUpdate, which runs the updater from the same folder. It empties the update folder,
        /// downloads the setup, the updater and the updater's .config into it, and writes the
        /// server version into the version file. Any failure is logged and rethrown as
        /// InvalidOperationException carrying only the message text, without the original exception
        /// as inner exception.
        /// </summary>
        public static void DownloadUpdate(string serverVersion)

        {
            try
            {
                AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();
                Uri urlServerVersion = new Uri(string.Format("{0}/{1}", config.URL_SERVER_UPDATE, config.VERSION_FILE_NAME));
                Uri urlServerUpdate = new Uri(string.Format("{0}/{1}", config.URL_SERVER_UPDATE, config.UPDATE_FILE_NAME));
                Uri urlServerSetupExe = new Uri(string.Format("{0}/{1}", config.URL_SERVER_UPDATE, config.SETUP_FILE_NAME));
                Uri urlServerSoftwareUpdateExe = new Uri(string.Format("{0}/{1}", config.URL_SERVER_UPDATE, config.SOFTWARE_UPDATE_FILE_NAME));
                Uri urlServerSoftwareConfigExe = new Uri(string.Format("{0}/{1}.config", config.URL_SERVER_UPDATE, config.SOFTWARE_UPDATE_FILE_NAME));
                
                string clientVersion = GetFullAppVersion();

                Assembly assembly = Assembly.GetExecutingAssembly();
                string executableFolderPath = IO.GetExecutableFolderPath(assembly);

                Log.WriteInformation(string.Format("CyraRel está desatualizado -- serverVersion={0} -- clientVersion={1}", serverVersion, clientVersion), MethodBase.GetCurrentMethod());

                string[] server = serverVersion.Split('.');
                string[] clientParts = clientVersion.Split('.');

                bool clientVersionIsLessThanServerVersion = false;

                FileInfo fiUpdateToUncompress = new FileInfo(Path.Combine(executableFolderPath, config.UPDATE_FOLDER, config.UPDATE_FILE_NAME));
                Uri urlDownloadExe = urlServerUpdate;

                // Makes sure the update folder exists before it is emptied and written to.
                if(fiUpdateToUncompress != null && !fiUpdateToUncompress.Directory.Exists)
                    fiUpdateToUncompress.Directory.Create();

                FileInfo fiSetupToUncompress = new FileInfo(Path.Combine(executableFolderPath, config.UPDATE_FOLDER, config.SETUP_FILE_NAME));
                FileInfo fiSoftwareUpdateToUncompress = new FileInfo(Path.Combine(executableFolderPath, config.UPDATE_FOLDER, config.SOFTWARE_UPDATE_FILE_NAME));
                FileInfo fiVersionUpdate = new FileInfo(Path.Combine(fiUpdateToUncompress.Directory.FullName, config.VERSION_FILE_NAME));

                Log.WriteInformation("Faz download do pacote de atualização", MethodBase.GetCurrentMethod());

                // Deletes every file and, recursively, every subfolder of the update folder so
                // nothing from an earlier run remains; a locked file makes Delete throw and aborts
                // the whole download.
                fiUpdateToUncompress.Directory.GetFiles().ToList().ForEach(a => a.Delete());
                fiUpdateToUncompress.Directory.GetDirectories().ToList().ForEach(a => a.Delete(true));

                if(clientVersionIsLessThanServerVersion)
                {
                    using(WebClient client = new WebClient())
                        client.DownloadFile(urlDownloadExe, fiUpdateToUncompress.FullName);

                    // descompacta o pacote de atualização
                    DirectoryInfo diUnrarFolder = new DirectoryInfo(Path.Combine(executableFolderPath, config.UPDATE_FOLDER, config.UNRAR_FOLDER));
                    if(diUnrarFolder.Exists)
                        diUnrarFolder.Create();
                    RalsaZo.Utils.CompressionHelper.UnZipFile(fiUpdateToUncompress.FullName, diUnrarFolder.FullName);
                }

                // Faz download do setup
                using(WebClient client = new WebClient())
                    client.DownloadFile(urlServerSetupExe, fiSetupToUncompress.FullName);

                // Faz download do atualizador
                using(WebClient client = new WebClient())
                    client.DownloadFile(urlServerSoftwareUpdateExe, fiSoftwareUpdateToUncompress.FullName);

                // Faz download do arquivo de configuração do atualizador
                using(WebClient client = new WebClient())
                    client.DownloadFile(urlServerSoftwareConfigExe, string.Format("{0}{1}", fiSoftwareUpdateToUncompress.FullName, ".config"));

                // The version file is overwritten only after every download above has succeeded,
                // so a version file holding the new version means those files were fetched in this
                // run.
                using(StreamWriter w = new StreamWriter(fiVersionUpdate.FullName, false))
                {
                    w.Write(serverVersion);
                }
            }
            catch(Exception ex)
            {
                string message = string.Format("Erro ao baixar o pacote de atualização -- {0}", ex.Message);
                Log.WriteError(message, ex, MethodBase.GetCurrentMethod());
                throw new InvalidOperationException(message);
            }
        }
        /// <summary>
        /// Path of the .NET installer inside the update folder; the folder is created when missing,
        /// so callers can write the file directly.
        /// </summary>
        public static string GetUpdateDotNetPath()
        {
            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();

            Assembly assemblyService = Assembly.GetExecutingAssembly();
            string executableFolderPath = IO.GetExecutableFolderPath(assemblyService);

            string updateFolderPath = Path.Combine(executableFolderPath, config.UPDATE_FOLDER);
            if(!Directory.Exists(updateFolderPath))
                Directory.CreateDirectory(updateFolderPath);
            return Path.Combine(updateFolderPath, config.DOTNET_UPDATE_FILE_NAME);
        }
        /// <summary>
        /// Downloads the .NET installer into the update folder, or keeps the existing copy;
        /// failures are logged and rethrown as InvalidOperationException with the message only.
        /// </summary>
        public static void DownloadUpdateDotNet()
        {
            try
            {
                AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();
                string filepath = UtilsDesktop.GetUpdateDotNetPath();

                FileInfo fi = new FileInfo(filepath);
                // The file is fetched again only when it is missing or its length differs from the
                // configured byte count; a file of the right size is reused without any other
                // check.
                if(!fi.Exists || fi.Length != config.DOTNET_UPDATE_SIZE_BYTES)
                {
                    Log.WriteInformation(string.Format("Faz download do .NET Framework -- Url: {0} -- Path: {1}", config.DOTNET_UPDATE_URL, filepath), MethodBase.GetCurrentMethod());

                    using(WebClient client = new WebClient())
                        client.DownloadFile(config.DOTNET_UPDATE_URL, filepath);
                }
            }
            catch(Exception ex)
            {
                string message = string.Format("Erro ao baixar a atualização do Microsoft .NET -- {0}", ex.Message);
                Log.WriteError(message, ex, MethodBase.GetCurrentMethod());
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Launches the updater from the update folder with the /updated argument and returns at
        /// once without waiting; DownloadUpdate must have placed the updater there first.
        /// </summary>
        public static void StartUpdate()
        {
            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();

            Assembly assemblyService = Assembly.GetExecutingAssembly();
            string executableFolderPath = IO.GetExecutableFolderPath(assemblyService);

            Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo();
            proc.StartInfo.FileName = Path.Combine(executableFolderPath, config.UPDATE_FOLDER, config.SOFTWARE_UPDATE_FILE_NAME);
            proc.StartInfo.Arguments = string.Format("/updated");
            proc.Start();
        }
        /// <summary>
        /// Runs the installer path from GetUpdateDotNetPath without waiting for it;
        /// DownloadUpdateDotNet should have fetched the file first.
        /// </summary>
        public static void StartDotNetUpdate()
        {
            string dotNetFilepath = UtilsDesktop.GetUpdateDotNetPath();

            Log.WriteInformation(string.Format("Iniciando instalação do .NET Framework -- {0}", dotNetFilepath));

            Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo();
            proc.StartInfo.FileName = dotNetFilepath;
            proc.Start();
        }
        public static bool StartWindowsUpdate()
        {
            int major = Environment.OSVersion.Version.Major;
            int minor = Environment.OSVersion.Version.Minor;
            string windowsUpdateFilepath;
            
            // Below major version 10 the classic wuapp.exe from the system directory is used, and
            // the method returns false when it is absent. From 10 on, the settings page URI is
            // opened through the shell.
            if (major < 10)
            {
                windowsUpdateFilepath = Path.Combine(Environment.SystemDirectory, "wuapp.exe");
                if(!File.Exists(windowsUpdateFilepath))
                    return false;
            }
            else
            {
                windowsUpdateFilepath = "ms-settings:windowsupdate";
            }

            Log.WriteInformation(string.Format("Iniciando Windows Update -- {0}", windowsUpdateFilepath));
            Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo();
            proc.StartInfo.FileName = windowsUpdateFilepath;
            proc.Start();

            // True means only that the start was requested; the Windows Update window is not
            // awaited.
            return true;
        }
        /// <summary>
        /// Registry value names of the saved certificates.
        /// </summary>
        public enum SavedCertificatesEnum
        {
            MUPCertificateCollection
        }

        /// <summary>
        /// For A3, SelectCertificateForm is shown: OK takes the certificate chosen there, Retry
        /// falls back to the Windows picker over the current user's personal store, and any other
        /// result returns null. For A1, the user picks a .pfx file and is asked for its password
        /// until it loads or they cancel. Every cancel, empty list or error returns null, and a
        /// chosen certificate is logged with its details before it is returned.
        /// </summary>
        public static ICertificate SelectCertificate(IWin32Window owner, CertificateTypeEnum type, bool flagExportable = false)
        {
            ICertificate certSignature = null;

            if(type == CertificateTypeEnum.A3)
            {
                DialogResult dialogResult = SelectCertificateForm.ShowDialog(owner, out ICertificate selectedCert);
                if(dialogResult == DialogResult.OK)
                {
                    certSignature = selectedCert;
                }
                else if(dialogResult == DialogResult.Retry)
                {
                    X509CertificateCollection selectedCertCollection = null;

                    try
                    {
                        // The StoreLocation-only constructor opens the personal (My) store of the
                        // current user, read-only.
                        X509Store store = new X509Store(StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadOnly);

                        X509Certificate2Collection storeCollection = new X509Certificate2Collection();
                        StringBuilder certificateList = new StringBuilder();
                        certificateList.Append("Lista de certificados:\r\n");

                        // Every certificate is logged, but only some are offered. A certificate is
                        // kept when its subject contains A3 (case-insensitive), or when it has a
                        // private key and its subject does not contain A1. For example, a keyless
                        // subject containing A3 is kept, while a subject containing A1 with a key
                        // is dropped.
                        foreach(X509Certificate2 certificate in store.Certificates)
                        {
                            certificateList.AppendFormat("SubjectName: {0} -- IssuerName: {1} -- ExpirationDate: {2} -- HasPrivateKey: {3}\r\n",
                                                     certificate.SubjectName.Name,
                                                     certificate.IssuerName.Name,
                                                     certificate.GetExpirationDateString(),
                                                     certificate.HasPrivateKey);

                            if(certificate.SubjectName.Name.IndexOf("A3", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                                (certificate.HasPrivateKey && certificate.SubjectName.Name.IndexOf("A1", StringComparison.CurrentCultureIgnoreCase) == -1) )
                            {
                                storeCollection.Add(certificate);
                            }
                        }

                        Log.WriteInformation(string.Format("Lista de certificados instalados"), MethodBase.GetCurrentMethod(), certificateList.ToString());

                        // With nothing to offer, the user gets installation guidance and the
                        // Windows picker is never shown.
                        if(storeCollection.Count == 0)
                        {
                            Log.WriteInformation("Nenhum certificado encontrado");
                            ShowMessageBoxInformation(owner, "Nenhum certificado do tipo A3 encontrado no seu computador\r\n\r\n"
                                + "1- Verifique se o dispositivo do certificado está corretamente conectado no seu computador\r\n\r\n"
                                + "2- Verifique se o certificado foi instalado corretamente. Cada certificado possui um processo de instalação"
                                + " que precisa ser executado, solicite ao fornecedor do seu certificado o manual de instalação do certificado"
                                + " e execute a instalação no seu computador");
                            return null;
                        }

                        // SingleSelection returns at most one certificate; a cancelled picker
                        // returns an empty collection, which is handled after the catch.
                        selectedCertCollection = X509Certificate2UI.SelectFromCollection(storeCollection, "Certificados", "Por favor selecione um certificado", X509SelectionFlag.SingleSelection);
                    }
                    catch(Exception ex)
                    {
                        // Any failure while opening the store or listing certificates is shown as
                        // a critical error, and no certificate is returned.
                        UtilsDesktop.ShowCriticalError(owner, string.Format("Erro ao listar os certificados do seu computador. Certifique-se que o Token do certificado está conectado e que o processo de instalação desse certificado foi executado corretamente.\r\nErro: {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
                        return null;
                    }
                    if(selectedCertCollection == null || selectedCertCollection.Count == 0)
                        return null;

                    certSignature = new WindowsCertificate((X509Certificate2)selectedCertCollection[0]);
                }
            }
            else if(type == CertificateTypeEnum.A1)
            {
                // CheckFileExists only blocks missing names inside the dialog; the check below
                // covers a file that disappears between the dialog and the read.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.CheckFileExists = true;
                dialog.Filter = "Personal Information Exchange (*.pfx)|*.pfx";
                if(dialog.ShowDialog() == DialogResult.OK)
                {
                    if(!File.Exists(dialog.FileName))
                    {
                        UtilsDesktop.ShowMessageBoxError(owner, string.Format("Arquivo não encontrado: {0}", dialog.FileName), null, MethodBase.GetCurrentMethod());
                        return null;
                    }

                    string certPassword;

                    Log.WriteInformation(string.Format("Usuário escolheu tipo de Certificado A1 (Arquivo): {0}", dialog.FileName), MethodBase.GetCurrentMethod());

                    FileInfo fiCertPath = new FileInfo(dialog.FileName);

                    // Each pass asks for the password, and cancelling returns null. A
                    // CryptographicException, or a message mentioning the password, counts as a
                    // wrong password: it is reported and the loop asks again. Any other error is
                    // shown as critical and ends the loop with certSignature still null.
                    for(; ; )
                    {
                        if(NFeCertificatePasswordForm.ShowDialog(owner, fiCertPath.Name, out certPassword) != DialogResult.OK)
                            return null;

                        try
                        {
                            // MachineKeySet keeps the imported private key in the machine key
                            // store instead of the user profile; Exportable is added only on
                            // request so the key can later be exported.
                            if (flagExportable)
                                certSignature = new PKCS12Certificate(new X509Certificate2(dialog.FileName, certPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable), certPassword, dialog.FileName);
                            else
                                certSignature = new PKCS12Certificate(new X509Certificate2(dialog.FileName, certPassword, X509KeyStorageFlags.MachineKeySet), certPassword, dialog.FileName);
                        }
                        catch(Exception ex)
                        {
                            // A wrong password is a CryptographicException; only some platforms say
                            // "password" in its text.
                            if(ex is System.Security.Cryptography.CryptographicException || ex.Message.Contains("password") || ex.Message.Contains("senha"))
                            {
                                UtilsDesktop.ShowMessageBoxError(owner, "Senha do certificado inválida", ex, MethodBase.GetCurrentMethod());
                                continue;
                            }

                            string message = string.Format("Erro na leitura do certificado: {0}", ex.Message);
                            UtilsDesktop.ShowCustomErrorOrCriticalError(owner, message, ex, MethodBase.GetCurrentMethod());
                        }
                        break;
                    }
                }
                
            }

            if(certSignature == null)
                return null;

            // Logs the full details of the certificate that was chosen before it is returned.
            CertificateInfo certInfo = new CertificateInfo(certSignature.X509Certificate);
            Log.WriteInformation("Certificado Selecionado", MethodBase.GetCurrentMethod(), certInfo.FullInfo);

            string certificateCAPath = IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);

            return certSignature;
        }
        /// <summary>
        /// Walks HKLM\SOFTWARE\Microsoft\Updates in the 32-bit registry view, three levels deep, as
        /// an indented text list. Each row is the key name, two spaces and its PackageName, and
        /// each level below the top is indented by two more spaces. At the third level an empty
        /// PackageName falls back to Description.
        /// </summary>
        public static List<string> ListInstalledDotNetFrameworkUpdates()
        {
            List<string> v4_updates = new List<string>();
            using(RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                     OpenSubKey(@"SOFTWARE\Microsoft\Updates"))
            {
                foreach(string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // Only top-level keys that mention .NET Framework or .NETFramework, or whose
                    // names start with KB, are listed along with their subkeys.
                    if(!versionKeyName.Contains(".NET Framework") && !versionKeyName.StartsWith("KB") && !versionKeyName.Contains(".NETFramework")) { continue; }
                    using(RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                    {
                        // The default "" makes a missing PackageName value produce a row with an
                        // empty package name instead of skipping the key.
                        var PackageName = (string)versionKey.GetValue("PackageName", "");
                        v4_updates.Add(versionKeyName + "  " + PackageName);
                        foreach(string subKeyName in versionKey.GetSubKeyNames())
                        {
                            using(RegistryKey subKey = versionKey.OpenSubKey(subKeyName))
                            {
                                PackageName = (string)subKey.GetValue("PackageName", "");
                                v4_updates.Add("  " + subKeyName + "  " + PackageName);
                                if(subKey.SubKeyCount > 0)
                                {
                                    foreach(string subSubKeyName in subKey.GetSubKeyNames())
                                    {
                                        using(RegistryKey subSubKey = subKey.OpenSubKey(subSubKeyName))
                                        {
                                            PackageName = (string)subSubKey.GetValue("PackageName", "");
                                            if(PackageName == "") PackageName = (string)subSubKey.GetValue("Description", "");
                                            v4_updates.Add("    " + subSubKeyName + "  " + PackageName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return v4_updates;
        }
        /// <summary>
        /// Builds the list in two passes. The first adds every NDP subkey whose name starts with
        /// "v", using OpenRemoteBaseKey with an empty machine name, which opens the local machine.
        /// The second reads the v4 Full Release value from the 32-bit view and appends a single
        /// version label.
        /// </summary>
        public static List<string> ListInstalledDotNetFrameworks()
        {
            List<string> frameworkVersions = new List<string>();
            using(RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {

                foreach(string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if(!versionKeyName.StartsWith("v"))
                    {
                        continue;
                    }
                    frameworkVersions.Add(versionKeyName);
                }
            }

            using(RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                     OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // A missing v4 Full key or Release value adds no label, leaving only the names
                // from the first pass.
                if(ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    int releaseKey = (int)ndpKey.GetValue("Release");
                    // Thresholds are tested from highest to lowest, so only the newest matching
                    // label is added; for example, a Release of 461000 is below 461308 but at
                    // least 460798 and adds v4.7, while a value below 378389 adds nothing.
                    if(releaseKey >= 461308)
                        frameworkVersions.Add("v4.7.1"); //.NET Framework 4.7.1 installed
                    else if(releaseKey >= 460798)
                        frameworkVersions.Add("v4.7"); //.NET Framework 4.7 installed
                    else if(releaseKey >= 394802)
                        frameworkVersions.Add("v4.6.2"); //.NET Framework 4.6.2 installed
                    else if(releaseKey >= 394254)
                        frameworkVersions.Add("v4.6.1"); //.NET Framework 4.6.1 installed
                    else if(releaseKey >= 393295)
                        frameworkVersions.Add("v4.6"); //.NET Framework 4.6 installed
                    else if(releaseKey >= 379893)
                        frameworkVersions.Add("v4.5.2"); //.NET Framework 4.5.2 installed
                    else if(releaseKey >= 378675)
                        frameworkVersions.Add("v4.5.1"); //.NET Framework 4.5.1 installed
                    else if(releaseKey >= 378389)
                        frameworkVersions.Add("v4.5"); //.NET Framework 4.5 installed
                }
            }
            return frameworkVersions;
        }
        /// <summary>
        /// Uses the same 460798 threshold as the v4.7 label in ListInstalledDotNetFrameworks; a
        /// missing key or Release value returns false instead of throwing.
        /// </summary>
        public static bool CheckDotNet47Installed()
        {
            using(RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                     OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if(ndpKey == null || ndpKey.GetValue("Release") == null)
                    return false;

                int releaseKey = (int)ndpKey.GetValue("Release");
                bool isInstalled = false;
                if(releaseKey >= 460798)
                    isInstalled = true;

                return isInstalled;
            }
        }
        /// <summary>
        /// Sorts the running Windows version into three groups. Major 5 or lower, or 6.0, is
        /// incompatible. Version 6.1 whose VersionString lacks "Service Pack" needs a service pack.
        /// Everything else, including 6.1 with a service pack and all 6.2 and later versions, is
        /// compatible.
        /// </summary>
        public static WindowsCompatibilityInfo CheckWindowsCompatibilityInfo()
        {
            int major = Environment.OSVersion.Version.Major;
            int minor = Environment.OSVersion.Version.Minor;

            if(major <= 5 || (major == 6 && minor == 0))
            {
                return WindowsCompatibilityInfo.CreateIncompatible();
            }
            else if(major == 6 && minor == 1 && Environment.OSVersion.VersionString.IndexOf("Service Pack", StringComparison.CurrentCultureIgnoreCase) == -1)
            {
                return WindowsCompatibilityInfo.CreateNeedServicePack();
            }

            return WindowsCompatibilityInfo.CreateCompatible();
        }

        /// <summary>
        /// All flags start false and stay false when the runtimes key is missing or has no subkeys.
        /// Otherwise Installed is set, and each subkey name sets a bitness flag by substring: a
        /// name with 64 sets the 64-bit flag, and one with 86 or 32 sets the 32-bit flag. For
        /// example, x64 and x86 set one each, and a name could set both or neither.
        /// </summary>
        public static VCRuntimeInfo GetVCRuntimeInfo()
        {
            VCRuntimeInfo runtimeInfo = new VCRuntimeInfo
            {
                Installed = false,
                Has32BitInstalled = false,
                Has64BitInstalled = false
            };

            using(RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                     OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\"))
            {
                if(ndpKey == null || ndpKey.SubKeyCount == 0)
                    return runtimeInfo;

                runtimeInfo.Installed = true;
                foreach(string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if(versionKeyName.Contains("64"))
                        runtimeInfo.Has64BitInstalled = true;
                    if(versionKeyName.Contains("86") || versionKeyName.Contains("32"))
                        runtimeInfo.Has32BitInstalled = true;
                }
            }

            return runtimeInfo;
        }

        /// <summary>
        /// Collects IPv4 unicast addresses from Ethernet and Wi-Fi interfaces that have a real
        /// gateway. Every interface's accept or reject reason goes into one log entry. On an
        /// exception the error is logged and the addresses gathered so far are returned, so the
        /// result can be partial or an empty array, never null.
        /// </summary>
        public static string[] GetIPAddressListUsingNetworkInterfaces()
        {
            StringBuilder stringBuilderLog = new StringBuilder();
            stringBuilderLog.AppendFormat("Network Interfaces:\r\n");

            List<String> ipAddrList = new List<String>();
            try
            {
                foreach(NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only the first gateway of each interface is looked at; an interface with no
                    // gateway gets null and is skipped.
                    GatewayIPAddressInformation address = netInterface.GetIPProperties().GatewayAddresses.FirstOrDefault();
                    if(address == null || address.Address.ToString().Equals("0.0.0.0")) // check if not Network Address Translations (NAT) server
                    {
                        stringBuilderLog.AppendFormat("\tName: {0}, Gateway: {1}, InterfaceType: {2} -- IGNORED! No Gateway\r\n", netInterface.Name, address != null ? address.Address.ToString() : "null", netInterface.NetworkInterfaceType);
                        continue;
                    }
                    if(netInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && netInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    {
                        stringBuilderLog.AppendFormat("\tName: {0}, Gateway: {1}, InterfaceType: {2} -- IGNORED! NetworkInterfaceType NOT IN (Wireless80211, Ethernet) \r\n", netInterface.Name, address != null ? address.Address.ToString() : "null", netInterface.NetworkInterfaceType);
                        continue;
                    }

                    foreach(UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        // Addresses are filtered one by one, so an interface with both IPv6 and
                        // IPv4 addresses contributes only its IPv4 ones.
                        if(addrInfo.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            stringBuilderLog.AppendFormat("\tName: {0}, Gateway: {1}, InterfaceType: {2} -- IGNORED! AddressFamily != InterNetwork\r\n", netInterface.Name, address != null ? address.Address.ToString() : "null", netInterface.NetworkInterfaceType);
                            continue;
                        }

                        stringBuilderLog.AppendFormat("\tName: {0}, Gateway: {1}, InterfaceType: {2} -- VALID!\r\n", netInterface.Name, address != null ? address.Address.ToString() : "null", netInterface.NetworkInterfaceType);

                        ipAddrList.Add(addrInfo.Address.ToString());
                    }
                }

                // The interface log is written only after the whole scan; an exception part way
                // through logs the error instead of this list.
                Log.WriteInformation(stringBuilderLog.ToString());
            }
            catch(Exception ex)
            {
                Log.WriteError(string.Format("Erro ao obter a lista de Ips -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
            }

            return ipAddrList.ToArray();
        }

        /// <summary>
        /// Returns the first open form of this type, or null when none is open; forms that were
        /// closed or not yet shown are not found.
        /// </summary>
        public static MainForm GetMainFormInstance()
        {
            foreach(Form f in Application.OpenForms)
            {
                if(f is MainForm)
                    return (MainForm)f;
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetMainFormInstance, for the configuration form.
        /// </summary>
        public static ConfigForm GetConfigFormInstance()
        {
            foreach(Form f in Application.OpenForms)
            {
                if(f is ConfigForm)
                    return (ConfigForm)f;
            }

            return null;
        }
        public static void SaveEventApplicationStartedThreadMethod()
        {
            // Suited to use as a thread entry point: every exception from sending the started
            // event is logged here so none escapes the thread.
            try { SaveEventWebApi(RalsaZo.Models.CyraRel.DesktopLogTypes.ApplicationStarted); }
            catch (Exception ex) { Log.WriteError(string.Format("Erro ao gravar o log de aplicativo iniciado no ERP -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod()); }
        }
        /// <summary>
        /// The default URL joins the ERP API host name to the main API domain and ends in /v1. A
        /// debugger always redirects to the dev host. Otherwise the lowercased domain is checked
        /// for the dev, homolog and test suffixes in that order, and the first match wins.
        /// </summary>
        public static string GetWebApiUrl()
        {
            string domain = UtilsConfiguration.FullInstallationDomain;
            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();

            string urlWebApi = "https://" + config.URL_API_ERP + config.URL_MAIN_API_DOMAIN + "/v1";
            if(Debugger.IsAttached)
            {
                urlWebApi = "https://" + config.URL_API_ERP + ".dev.erp.example/v1";
            }
            else if(!string.IsNullOrEmpty(domain))
            {
                domain = domain.ToLower();
                if(domain.IndexOf(".dev.erp.example", System.StringComparison.CurrentCultureIgnoreCase) != -1)
                    urlWebApi = "https://" + config.URL_API_ERP + ".dev.erp.example/v1";
                else if(domain.IndexOf(".homolog.erp.example", System.StringComparison.CurrentCultureIgnoreCase) != -1)
                    urlWebApi = "https://" + config.URL_API_ERP + ".homolog.erp.example/v1";
                else if(domain.IndexOf(".test.erp.example", System.StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // For test domains, the client part is the text after the first "--" with the
                    // test suffix removed; for example, x--abc followed by the test suffix gives
                    // abc, which is joined to the API host name with "--".
                    string client = domain.Substring(domain.IndexOf("--") + 2).Replace(".test.erp.example", "");
                    urlWebApi = "https://" + config.URL_API_ERP + "--" + client + ".test.erp.example/v1";
                }
            }

            return urlWebApi;
        }
        /// <summary>
        /// Same selection order as GetWebApiUrl, but with the invoice issuer host and the
        /// /v1/InvoiceIssuer path. A debugger or a dev domain points to a local plain-HTTP endpoint
        /// instead of a dev host.
        /// </summary>
        public static string GetInvoiceIssuerApiUrl()
        {
            string domain = UtilsConfiguration.FullInstallationDomain;
            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();
            
            string urlWebApi = "https://" + config.URL_API_INVOICE_ISSUER + config.URL_MAIN_API_DOMAIN + "/v1/InvoiceIssuer";
            if(Debugger.IsAttached)
            {
                urlWebApi = "http://localhost:62554/v1/InvoiceIssuer";
            }
            else if(!string.IsNullOrEmpty(domain))
            {
                domain = domain.ToLower();
                if (domain.IndexOf(".dev.erp.example", System.StringComparison.CurrentCultureIgnoreCase) != -1)
                    urlWebApi = "http://localhost:62554/v1/InvoiceIssuer";
                else if(domain.IndexOf(".homolog.erp.example", System.StringComparison.CurrentCultureIgnoreCase) != -1)
                    urlWebApi = "https://" + config.URL_API_INVOICE_ISSUER + ".homolog.erp.example/v1/InvoiceIssuer";
                else if (domain.IndexOf(".test.erp.example", System.StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    string client = domain.Substring(domain.IndexOf("--") + 2).Replace(".test.erp.example", "");
                    urlWebApi = "https://" + config.URL_API_INVOICE_ISSUER + "--" + client + ".test.erp.example/v1/InvoiceIssuer";
                }
            }

            return urlWebApi;
        }

        /// <summary>
        /// Does nothing when no authorization is stored. Otherwise it sends one event built from
        /// the saved install id, authorization, client id and last execution data, the four-part
        /// version, the machine name, the OS string with its bitness, the event type as an int and
        /// the .NET 4.7 flag. Failures are logged and never rethrown.
        /// </summary>
        static void SaveEventWebApi(RalsaZo.Models.CyraRel.DesktopLogTypes type)
        {
            Uri uriWebService = null;

            AppGlobalConfiguration config = UtilsDesktop.GetAppGlobalConfiguration();

            try
            {
                if(!IsAuthorizationAvailable())
                    return;

                // Built only so a failure can be logged with the endpoint; the request itself goes
                // through UtilsApiErp.
                uriWebService = new Uri(string.Format("{0}/CyraRel/SaveDesktopLog", GetWebApiUrl()));

                bool framework47Installed = CheckDotNet47Installed();
                var data = new RalsaZo.Models.CyraRel.SaveDesktopLogParameter(
                    UtilsConfiguration.InstallID,
                    UtilsConfiguration.Authorization,
                    GetAppVersion(true),
                    UtilsConfiguration.DesktopClientID,
                    UtilsConfiguration.LastExecutionDate,
                    UtilsConfiguration.LastExecutionVersion,
                    Environment.MachineName,
                    string.Format("{0} {1}", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? "64bits" : "32bits"),
                    (int)type,
                    framework47Installed);


                UtilsApiErp.SaveDesktopLog(data);
            }
            catch(Exception ex)
            {
                // The inner Format inserts the application title and leaves {0} and {1} for the
                // outer Format to fill with the exception message and the URI, which is empty when
                // the failure came before the URI was built.
                Log.WriteError(string.Format(string.Format("Erro ao enviar notificação de evento do {0} para o ERP -- {1} -- url: {2}", config.APPLICATION_TITLE, "{0}", "{1}"), ex.Message, uriWebService), ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// True whenever the stored authorization is non-empty; the value itself is not checked
        /// here.
        /// </summary>
        public static bool IsAuthorizationAvailable()
        {
            return !string.IsNullOrEmpty(UtilsConfiguration.Authorization);
        }

        /// <summary>
        /// Suited to use as a thread entry point: it fetches the status and, only when the main
        /// form is open, passes it on with false as the second argument. Every failure, including a
        /// missing authorization, is logged and swallowed.
        /// </summary>
        public static void UpdateLocalServerErpStatusThreadMethod()
        {
            try
            {
                LocalServerErpStatus localServerErpStatus = GetLocalServerErpStatus();
                MainForm form = GetMainFormInstance();
                if(form != null)
                    form.ChangeLocalServerErpStatus(localServerErpStatus, false);
            }
            catch(Exception ex)
            {
                Log.WriteError(string.Format("Erro ao obter o status do Servidor Local no ERP -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Throws InvalidOperationException with the configured message when no authorization is
        /// stored. Otherwise it asks the ERP for the server configuration of this install id. The
        /// result is Correct only when the returned IP matches the local one (ignoring case) and
        /// the ports are equal; a null configuration or any mismatch gives Invalid.
        /// </summary>
        public static LocalServerErpStatus GetLocalServerErpStatus()
        {
            AppGlobalConfiguration config = GetAppGlobalConfiguration();

            if(!IsAuthorizationAvailable())
                throw new InvalidOperationException(config.ERROR_AUTHORIZATION_EMPTY);

            RalsaZo.Models.CyraRel.ServerConfigParameter parameters = new RalsaZo.Models.CyraRel.ServerConfigParameter(UtilsConfiguration.InstallID);
            RalsaZo.Models.CyraRel.ServerConfig erpServerConfig = UtilsApiErp.GetServerConfig(parameters);
            
            LocalServerErpStatus localServerErpStatus = LocalServerErpStatus.Invalid;
            if(erpServerConfig != null && 
                string.Equals(erpServerConfig.LocalServerIp, UtilsConfiguration.LocalServerIp, StringComparison.CurrentCultureIgnoreCase) &&
                erpServerConfig.LocalServerPort == UtilsConfiguration.LocalServerPort)
            {
                localServerErpStatus = LocalServerErpStatus.Correct;
            }
            return localServerErpStatus;
        }

        public static bool CheckInstallDomainIsValid(string domain, out string errorMessage)
        {
            errorMessage = null;
            AppGlobalConfiguration config = GetAppGlobalConfiguration();

            if (string.IsNullOrEmpty(domain))
            {
                errorMessage = "Nome da instalação não informado";
                return false;
            }
            else if (domain.IndexOf(" ") != -1 || domain.IndexOf(".") != -1 ||
                domain.IndexOf("http://") != -1 || domain.IndexOf("https://") != -1)
            {
                errorMessage = "\"" + domain + "\" não é um nome de instalação válido.\r\n" +
                    "Informe somente o nome, sem \"https://\" e sem \"." + config.ERP_DOMAIN + "\"";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null stays null, and text shorter than maxLength comes back unchanged; otherwise the
        /// first maxLength characters are kept, so "abcdef" with 4 gives "abcd". A negative
        /// maxLength makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string TruncateText(this string text, int maxLength)
        {
            if(text == null)
                return null;

            if(text.Length < maxLength)
                return text;

            return text.Substring(0, maxLength);
        }

        public static TableStructure GetTableStructure(TablesEnum table)
        {
            // The enum member's name is used as the table name.
            return CyraRel.UtilsDesktop.GetTableStructure(table.ToString());
        }
        public static TableStructure GetTableStructure(string tableName)
        {
            // Blocks the calling thread until the whole table list arrives, and fetches it again
            // on every call; callers looking up several tables can fetch the list once and use the
            // list overload.
            var data = CyraRel.Service.ErpFactory.CreatePdvTableStructureBusiness().ListTableStructureAsync(CyraRel.Service.ErpFactory.CreateRequestInfo(0)).GetAwaiter().GetResult();
            return CyraRel.UtilsDesktop.GetTableStructure(tableName, data);
        }
        public static TableStructure GetTableStructure(string tableName, List<TableStructure> listTableStructure)
        {
            // Matches names ignoring case under the current culture and returns the first match,
            // or null when none matches.
            return listTableStructure.FirstOrDefault(a => a.Name.Equals(tableName, StringComparison.CurrentCultureIgnoreCase));
        }

        public static void WriteDatabaseSnapshotOnDebug(DatabaseConfig databaseConfig, DatabaseTransaction transaction)
        {
            // Does nothing unless logging is enabled and the database file's folder exists;
            // otherwise the snapshot text overwrites a fixed text file in that folder.
            if(!Log.IsLogEnabled())
                return;

            FileInfo fiDatabase = new FileInfo(databaseConfig.FilePath);
            if(!Directory.Exists(fiDatabase.Directory.FullName))
                return;

            string snapshotPath = Path.Combine(fiDatabase.Directory.FullName, "CyraRel.txt");
            File.WriteAllText(snapshotPath, new DataAccess.Database(transaction).GenerateDatabaseSnapShot());
        }
        /// <summary>
        /// Looks up the enum field named by the value's ToString. A combined flags value or an
        /// undefined number has no such field and gives an empty string. A field without a
        /// Description attribute gives its own name.
        /// </summary>
        public static string GetEnumDescription<T>(this T source)
        {
            FieldInfo fi = source.GetType().GetField(source.ToString());
            if(fi == null)
                return string.Empty;

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if(attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }
        public static IEnumerable<T> GetEnumValues<T>()
        {
            // Enum.GetValues throws ArgumentException when T is not an enum type.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
        /// <summary>
        /// Throws InvalidOperationException when T is not an enum. A field with a Description
        /// attribute matches only on that exact, case-sensitive text, and a field without one
        /// matches on its name. With no match it returns default(T), the zero value, which need not
        /// be a defined member.
        /// </summary>
        public static T GetValueFromDescription<T>(this string description)
        {
            var type = typeof(T);
            if(!type.IsEnum) throw new InvalidOperationException();
            foreach(var field in type.GetFields())
            {
                if(Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if(attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if(field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            return default(T);
        }
    }
}
