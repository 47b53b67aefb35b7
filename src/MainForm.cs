/*
 * Runs the app as a tray-only form that hosts two JSON services and reports their state to the
 * configuration window. At load it either opens the first-run configuration dialog, which always
 * ends by exiting, or starts the main service on the configured port. The main service's health
 * check completes through an event; only success continues into AfterCheckService, which may open
 * the login site, arms the update timer and starts or stops the optional local-network server.
 * Each service's state lives in a situation object that is replaced wholesale on every status
 * change. The update timer hands work to a BackgroundWorker and re-arms itself once the result has
 * been handled.
 */
using RalsaZo.Library.WCF;
using CyraRel.BusinessDesktop;
using CyraRel.Models;
using CyraRel.Properties;
using CyraRel.Service;
using CyraRel.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RalsaZo.Library.Extensions;

namespace CyraRel
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created again on every timer tick; the previous instance is simply replaced, so only the
        /// latest check's handlers matter.
        /// </summary>
        private BackgroundWorker workerUpdate;
        private string[] parameters;

        /// <summary>
        /// Assigned before Start is called, so it can be non-null even when startup failed;
        /// StopMainService relies only on it being non-null.
        /// </summary>
        private JSONServiceHost mainServiceHost;
        /// <summary>
        /// Null means no local server is running. StartLocalServerService replaces it and
        /// StopLocalServerService always resets it to null, even when Stop throws.
        /// </summary>
        private JSONServiceHost localServerServiceHost;

        /// <summary>
        /// Both the timer arming in AfterCheckService and the re-arm after a manual check go
        /// through this, so running under a debugger turns off the periodic check.
        /// </summary>
        private bool IsAutoUpdateEnabled()
        {
            return !Debugger.IsAttached;
        }

        /// <summary>
        /// Read through the Get…Situation methods and rebound into the config window; never mutated
        /// in place, always swapped for a new instance by the Change…Status methods.
        /// </summary>
        private MainServiceSituation mainServiceSituation;
        private LocalServerServiceSituation localServerServiceSituation;

        /// <summary>
        /// Set only after a successful local-server check and cleared by StopLocalServerService,
        /// which aborts it before stopping the host.
        /// </summary>
        private Thread threadLocalServerKeepAlive;

        /// <summary>
        /// A field initializer runs before the constructor body, so the title, icon and messages
        /// are already available when the constructor applies them.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// The minimized window state, no taskbar button and the Visible=false set in Form1_Load
        /// together leave the tray icon as the only visible surface. The parameters array is kept
        /// for AfterCheckService, which reads it only after the main service check succeeds.
        /// </summary>
        public MainForm(string[] parameters)
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.WindowState = FormWindowState.Minimized;

            notifyIconMain.Icon = appGlobalConfiguration.APP_ICO;
            notifyIconMain.Text = appGlobalConfiguration.APPLICATION_TITLE;

            ctxMenuMain_OpenSite.Text = appGlobalConfiguration.MESSAGE_OPEN_MY_ERP;
            ctxMenuMain_OpenSite.Image = appGlobalConfiguration.APP_LOGO_SMALL;

            this.ShowInTaskbar = false;

            // Cria a situação inicial e atualiza na tela
            ChangeMainServiceStatus(MainServiceStatus.NotInitialized, "Iniciando...", true);
            // Both situations must exist before anything calls GetMainServiceSituation or
            // GetLocalServerSituation; ChangeLocalServerErpStatus, for instance, reads the current
            // situation without a null check.
            ChangeLocalServerStatus(LocalServerStatus.NotInitialized, LocalServerErpStatus.NotChecked, "Iniciando...", true);

            // Verifica a compatibilidade do Windows (controla qual versão vai ser utilizada)
            UtilsDesktop.CheckWindowsCompatibilityInfo();

            this.parameters = parameters;
        }

        /// <summary>
        /// Startup order matters: the client ID and the start event are handled before any service
        /// work. A missing service port sends the user to the welcome configuration, which ends in
        /// Application.Exit whether it is accepted or cancelled. Otherwise the main service starts,
        /// and its asynchronous check continues the flow. The runtime and CURL diagnostics run
        /// after either branch.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Visible = false;

            var desktopClientID = UtilsConfiguration.DesktopClientID;
            // Generated once and persisted; later runs reuse the stored value. It is the uppercase
            // 36-character form of a new GUID.
            if (string.IsNullOrEmpty(desktopClientID))
                desktopClientID = UtilsConfiguration.DesktopClientID = Guid.NewGuid().ToString().ToUpper();

            var lastExecutionVersion = UtilsConfiguration.LastExecutionVersion;
            var currentAppVersion = UtilsDesktop.GetAppVersion(true);

            Log.WriteInformation(
                $"Aplicativo incializando",
                MethodBase.GetCurrentMethod(),
                $"{appGlobalConfiguration.APPLICATION_TITLE} v{currentAppVersion} / OperationSystem: {Environment.OSVersion.VersionString} / 64Bit: {Environment.Is64BitOperatingSystem} / Drivers: {string.Join(",", Environment.GetLogicalDrives())} / MachineName: {Environment.MachineName}"
            );

            // Returns at once without registering anything if authorization is not yet available;
            // a later call can still register the event because the flag is set only on the first
            // registration.
            SaveEventApplicationStarted();
            
            // Both values are written on every launch, after the start log entry has been
            // recorded.
            UtilsConfiguration.LastExecutionDate = DateTime.Now;
            UtilsConfiguration.LastExecutionVersion = UtilsDesktop.GetAppVersion(true);
            
            try
            {
                // Diagnostics only; any failure while listing frameworks is swallowed so it cannot
                // stop startup.
                var dotnetFrameworkVersions = UtilsDesktop.ListInstalledDotNetFrameworkUpdates();
                Log.WriteInformation($"Installed .NET Frameworks:\r\n{string.Join("\r\n", dotnetFrameworkVersions)}");
            } catch { }

            // Verificar se a configuração foi informada
            if (!UtilsConfiguration.HasServicePort())
            {
                // Abrir a configuração
                OpenServiceConfig(ConfigServiceForm.ModeEnum.Welcome);
            }
            else
            {
                // Iniciar o serviço
                StartMainService();
            }

            // If reading the runtime information throws, the user is asked about installing the
            // missing dependency and the app exits; a successful read is only logged, whatever it
            // reports.
            try
            {
                var vcRuntimeInfo = UtilsDesktop.GetVCRuntimeInfo();
                StringBuilder sb = new StringBuilder();
                sb.Append("VC Runtime information: " + Environment.NewLine);
                sb.Append($"Installed: {vcRuntimeInfo.Installed}{Environment.NewLine}");
                sb.Append($"x86: {vcRuntimeInfo.Has32BitInstalled}{Environment.NewLine}");
                sb.Append($"x64: {vcRuntimeInfo.Has64BitInstalled}{Environment.NewLine}");
                Log.WriteInformation(sb.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteError("Error validating VC runtime installation: " + ex.Message, ex, MethodBase.GetCurrentMethod());
                WarnUserOfVCRuntimeAndExit();
            }

            try
            {
                // Logged for diagnostics only; a failure to load the native client is logged and
                // startup continues.
                Log.WriteInformation($"Versão CURL: {RalsaZo.Interoperability.Net.CURLClient.GetVersion()}", MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                Log.WriteError($"Erro ao carregar versão do CURL: {ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// A Yes answer opens a download page through the shell; the app exits whether the answer
        /// is Yes or No.
        /// </summary>
        private void WarnUserOfVCRuntimeAndExit()
        {
            DialogResult dr = MessageBox.Show($"Existem dependências de sistema que não estão instaladas neste computador. Elas precisarão " +
                $"ser instaladas para que o {appGlobalConfiguration.APPLICATION_TITLE} funcione corretamente. Deseja ser redirecionado para a página " +
                $"de download deste recurso?", appGlobalConfiguration.APPLICATION_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            
            if(dr == DialogResult.Yes)
            {
                ProcessStartInfo psi = new ProcessStartInfo("https://www.microsoft.com/pt-br/download/confirmation.aspx?id=48145");
                Process.Start(psi);
            }
            Application.Exit();
        }

        /// <summary>
        /// Makes SaveEventApplicationStarted register the start event at most once per process.
        /// </summary>
        private Boolean eventApplicationStartedLogged = false;

        public void SaveEventApplicationStarted()
        {
            // Calls made while authorization is unavailable return without setting the flag, so
            // they leave the one registration for a later call.
            if (!UtilsDesktop.IsAuthorizationAvailable() || eventApplicationStartedLogged)
            {                
                return;
            }

            eventApplicationStartedLogged = true;

            // Thread para não sobrecarregar o programa enquanto o evento é registrado
            ThreadStart threadAppStarted = new ThreadStart(UtilsDesktop.SaveEventApplicationStartedThreadMethod);
            var thread = new Thread(threadAppStarted);
            thread.Start();
        }

        #region MAIN SERVICE

        /// <summary>
        /// Returns the current snapshot; ChangeMainServiceStatus replaces it rather than editing
        /// it.
        /// </summary>
        public MainServiceSituation GetMainServiceSituation()
        {
            return mainServiceSituation;
        }

        /// <summary>
        /// Every status change creates a new situation. The config window is rebound only when
        /// asked to, and only if an instance of it exists at that moment.
        /// </summary>
        public void ChangeMainServiceStatus(MainServiceStatus serviceStatus, string message, Boolean updateConfigWindow)
        {
            mainServiceSituation = new MainServiceSituation()
            {
                Status = serviceStatus,
                Message = message
            };

            if (updateConfigWindow)
                BindMainServiceStatusConfigForm();
        }

        /// <summary>
        /// Does nothing when no config window instance is open, so status changes made before the
        /// window exists are just picked up later from GetMainServiceSituation.
        /// </summary>
        public void BindMainServiceStatusConfigForm()
        {
            ConfigForm configForm = UtilsDesktop.GetConfigFormInstance();
            if (configForm != null)
                configForm.BindMainServiceSituation();
        }

        /// <summary>
        /// Set on the first AddressAlreadyInUseException and never reset, so the
        /// reservation-removal retry happens at most once per process.
        /// </summary>
        private Boolean secondStartAttempt = false;

        /// <summary>
        /// Creates and starts the host, then starts an asynchronous self-test against its /Test
        /// URL. A successful start only means the host opened; the Running status is set later by
        /// mainServiceHostHttps_CheckServiceCompleted. Start errors and errors raised while
        /// launching the check both end in ShowMainServiceError, which either exits through the
        /// config dialog or shows a critical error.
        /// </summary>
        public void StartMainService()
        {
            try
            {
                ChangeMainServiceStatus(MainServiceStatus.Starting, "Iniciando...", true);
                // The port comes from the saved configuration that Form1_Load required before
                // calling here.
                mainServiceHost = new JSONServiceHost(appGlobalConfiguration.CERTIFICATE_MAIN_HOST, UtilsConfiguration.ServicePort, false, "Message");
                // The handler must be attached before CheckServiceAsync is called below, or the
                // completion would go unobserved and the status would stay Starting.
                mainServiceHost.CheckServiceCompleted += mainServiceHostHttps_CheckServiceCompleted;
                mainServiceHost.Start(typeof(CyraRel.Service.Message), typeof(CyraRel.Service.IMessage), false);
                Log.WriteInformation(string.Format("Serviço principal iniciado na url: {0}", mainServiceHost.Url));
            }
            catch (Exception ex)
            {  //  STARTING MAIN SERVICE
                var message = "Ocorreu um erro ao tentar reiniciar o " + appGlobalConfiguration.APPLICATION_TITLE + ". Encerre a aplicação e tente iniciar novamente. " + "Caso o erro persista, entre em contato com o suporte através do e-mail " + appGlobalConfiguration.SUPPORT_EMAIL;
                Log.WriteError(message, ex, System.Reflection.MethodBase.GetCurrentMethod());

                // A port already in use gets one retry: the reservation on that port is removed
                // and the method calls itself. A second failure of any kind goes to the error
                // path.
                if (ex is AddressAlreadyInUseException && !secondStartAttempt)
                {
                    CertificateManager certManager = new CertificateManager();
                    certManager.RemoveReservation(UtilsConfiguration.ServicePort);
                    secondStartAttempt = true;
                    // The recursive call runs its own check and status updates; the return below
                    // stops this outer call from continuing with the failed host.
                    StartMainService();
                }
                else
                {
                    ChangeMainServiceStatus(MainServiceStatus.ErrorStartService, "Erro ao iniciar", true);
                    ShowMainServiceError(message, ex);
                }

                return;
            }
            // Verificar se o serviço está funcionando corretamente
            try
            {
                // Launches the check and returns; its result arrives through the
                // CheckServiceCompleted handler attached above.
                mainServiceHost.CheckServiceAsync($"{mainServiceHost.Url}/Test");
            }
            catch (Exception ex)
            {  //  ERROR CHECKING MAIN SERVICE
                ChangeMainServiceStatus(MainServiceStatus.ErrorCheckService, "Erro ao verificar funcionamento", true);
                var message = $"Erro ao verificar o funcionamento do serviço principal -- {ex.Message}";
                Log.WriteError(message, ex, System.Reflection.MethodBase.GetCurrentMethod());
                ShowMainServiceError(message, ex);
                return;
            }
        }

        /// <summary>
        /// Completion of the self-test. Failure records ErrorCheckService with the exception text
        /// when there is one and shows the configuration prompt. Success records Running with an
        /// empty message and continues into AfterCheckService, the only path that reaches it.
        /// </summary>
        private void mainServiceHostHttps_CheckServiceCompleted(bool success, byte[] result, Exception exception)
        {
            if (exception != null)
                Log.WriteInformation(string.Format("Retorno da checagem do serviço principal -- success={0} -- exception: {1}", success, exception.GetFullExceptionMessage()));
            else
                Log.WriteInformation(string.Format("Retorno da checagem do serviço principal -- success={0}", success));

            // The decision uses the success flag; the exception, when present, only enriches the
            // message.
            if (!success)
            {   //  SERVICE ERROR MESSAGE
                var message = $"Erro na verificação do serviço principal";
                if (exception != null)
                    message = $"Erro na verificação do serviço principal -- {exception.Message}";
                
                ChangeMainServiceStatus(MainServiceStatus.ErrorCheckService, message, true);

                ShowMainServiceError(message, exception);
                return;
            }

            // Must come before AfterCheckService so that anything opened from there sees the
            // Running status.
            ChangeMainServiceStatus(MainServiceStatus.Running, "", true);

            AfterCheckService();
        }

        /// <summary>
        /// Logs first, then asks whether to run the configuration assistant. Cancel shows a
        /// critical error; OK opens the service configuration, which always exits the app.
        /// </summary>
        private void ShowMainServiceError(string message, Exception exception)
        {
            Log.WriteInformation(string.Format("Detectado que o serviço não está funcionando -- message: {0} -- exception: {1}", 
                message, (exception != null ? exception.GetFullExceptionMessage() : "null")));

            // A null owner is passed here, so the question is not tied to this hidden form.
            if (!UtilsDesktop.ShowQuestionOKCancel(null,
                    $"O {appGlobalConfiguration.APPLICATION_TITLE} não está configurado corretamente, deseja executar o assistente de configuração ?" + "\r\n\r\n" + message))
            {
                UtilsDesktop.ShowCriticalError(this, message, exception, System.Reflection.MethodBase.GetCurrentMethod());
            }
            else
                OpenServiceConfig(ConfigServiceForm.ModeEnum.ServiceError);
        }

        /// <summary>
        /// Safe to call when startup never got far enough to create a host. Stop errors are logged
        /// and ignored so the closing sequence continues.
        /// </summary>
        public void StopMainService()
        {
            if (mainServiceHost == null)
                return;

            try
            {
                mainServiceHost.Stop();
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Erro ao parar serviço principal, problema ignorado -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Runs only after a successful main-service check. It shows or opens something for the
        /// user, arms the update timer and then brings the local server in line with the
        /// LocalServerEnabled setting.
        /// </summary>
        private void AfterCheckService()
        {
            Log.WriteInformation("Chegou no método AfterCheckService() -- Serviço principal está rodando corretamente", System.Reflection.MethodBase.GetCurrentMethod());

            // Abrir a página de login
            try
            {
                // With no parameters array nothing is opened or shown.
                if (parameters != null)
                {
                    // A launch marked with the system-start parameter stays silent. Otherwise a
                    // debugger session gets a balloon tip instead of the browser opening the login
                    // site.
                    if (parameters.Contains(appGlobalConfiguration.PARAM_SYSTEM_START))
                    {
                        /* Não exibir nenhuma mensagem quando o aplicativo for iniciado automaticamente na inicialização do windows*/
                    }
                    else
                    {
                        if (!Debugger.IsAttached)
                            UtilsDesktop.OpenLoginWebsite();
                        else
                            notifyIconMain.ShowBalloonTip(1, appGlobalConfiguration.APPLICATION_TITLE, $"{appGlobalConfiguration.APPLICATION_TITLE} está em execução", ToolTipIcon.Info);
                    }                    

                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Erro ao abrir o site da instalação, ou mostrar o Pop-up dizendo que está rodando", ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            // The first tick therefore comes about one second after the service check;
            // timerCheckUpdate_Tick then raises the interval to 15 minutes for later ticks.
            timerCheckUpdate.Interval = 1000;
            timerCheckUpdate.Enabled = IsAutoUpdateEnabled();

            //Iniciar o segundo serviço localhost
            if (UtilsDesktop.LocalServerEnabled)
                StartLocalServerService(true, true, true);
            else
                StopLocalServerService(true);
        }

        #endregion MAIN SERVICE

        #region LOCAL SERVER

        /// <summary>
        /// Returns the current snapshot; ChangeLocalServerStatus replaces it rather than editing
        /// it.
        /// </summary>
        public LocalServerServiceSituation GetLocalServerSituation()
        {
            return localServerServiceSituation;
        }

        /// <summary>
        /// Validates the configured IP, stops any existing host, creates and starts a new one and
        /// optionally launches its self-test. Each failure writes an error situation first and then
        /// calls ShowLocalServerServiceError, which reads that message. If checkService is false no
        /// completion handler fires, so the status stays Starting and no keep-alive thread is
        /// started.
        /// </summary>
        public void StartLocalServerService(Boolean redirectToConfigurationWhenError, Boolean updateConfigWindow, Boolean checkService)
        {
            try
            {
                ChangeLocalServerStatus(LocalServerStatus.Starting, LocalServerErpStatus.NotChecked, "Iniciando o servidor local", updateConfigWindow);

                // Verificar se o Endereço de IP informado é válido
                string[] ipAddressList = UtilsDesktop.GetIPAddressListUsingNetworkInterfaces();
                if (!ipAddressList.Contains(UtilsConfiguration.LocalServerIp))
                {
                    ChangeLocalServerStatus(LocalServerStatus.ErrorIP, LocalServerErpStatus.NotChecked, string.Format("O endereço de IP {0} não está mais diponível nesse computador.", UtilsConfiguration.LocalServerIp), updateConfigWindow);
                    ShowLocalServerServiceError(redirectToConfigurationWhenError);
                    return;
                }

                // Para o serviço caso esteja rodando
                StopLocalServerService(false);

                // Iniciar o networkHost
                try
                {
                    // The previous host was stopped just before this and its situation set to
                    // NotConfigured without rebinding the window. The completion handler is picked
                    // once here, so the updateConfigWindow choice is fixed for this host's check.
                    localServerServiceHost = new JSONServiceHost(UtilsDesktop.LocalServerHost, UtilsConfiguration.LocalServerPort, true, "Message");
                    if (updateConfigWindow)
                        localServerServiceHost.CheckServiceCompleted += localServerServiceHostHttps_CheckServiceCompleted_UpdateConfigWindow;
                    else
                        localServerServiceHost.CheckServiceCompleted += localServerServiceHostHttps_CheckServiceCompleted_NotUpdateConfigWindow;

                    localServerServiceHost.ServiceOpening += (sender, e) => { Log.WriteInformation("localServerServiceHost -- Event: ServiceOpening"); };
                    localServerServiceHost.ServiceOpened += (sender, e) => { Log.WriteInformation("localServerServiceHost -- Event: ServiceOpened"); };
                    localServerServiceHost.ServiceFaulted += (sender, e) => { Log.WriteInformation("localServerServiceHost -- Event: ServiceFaulted"); };
                    localServerServiceHost.ServiceUnknownMessageReceived += (sender, e) => { Log.WriteInformation(string.Format("localServerServiceHost -- Event: ServiceUnknownMessageReceived -- {0}", e.Message)); };
                    localServerServiceHost.ServiceClosing += (sender, e) => { Log.WriteInformation("localServerServiceHost -- Event: ServiceClosing"); };
                    localServerServiceHost.ServiceClosed += (sender, e) => { Log.WriteInformation("localServerServiceHost -- Event: ServiceClosed"); };

                    // The lifecycle handlers above are attached before Start so that the opening
                    // events are logged too.
                    localServerServiceHost.Start(typeof(CyraRel.Service.Message), typeof(CyraRel.Service.IMessage), false);
                    Log.WriteInformation(string.Format("Serviço do Servidor Local iniciado na url: {0}", localServerServiceHost.Url));
                }
                catch (Exception ex)
                {
                    ChangeLocalServerStatus(LocalServerStatus.ErrorStartService, LocalServerErpStatus.NotChecked, string.Format("Erro ao iniciar o serviço do Servidor Local -- url: {0} -- {1}", localServerServiceHost?.Url, ex.Message), updateConfigWindow);
                    ShowLocalServerServiceError(redirectToConfigurationWhenError);
                    return;
                }

                // Verificar se o serviço está funcionando corretamente
                if (checkService)
                {   //  LOCAL SERVER CHECKING SERVICE
                    // Only launches the check; the outcome is handled in
                    // LocalServerServiceCheckServiceCompleted through the handler chosen at
                    // creation.
                    try
                    {
                        localServerServiceHost.CheckServiceAsync($"{localServerServiceHost.Url}/Test");
                    }
                    catch (Exception ex)
                    {
                        ChangeLocalServerStatus(LocalServerStatus.ErrorCheckService, LocalServerErpStatus.NotChecked, string.Format("Erro ao iniciar a checagem do serviço do Servidor Local -- url: {0} -- {1}", localServerServiceHost.Url, ex.Message), updateConfigWindow);
                        ShowLocalServerServiceError(redirectToConfigurationWhenError);
                        return;
                    }
                }

                Log.WriteInformation(string.Format("Serviço do Servidor Local rodando na url: {0}", localServerServiceHost.Url));
            }
            catch (Exception ex)
            {
                // Catches anything outside the inner handlers, such as a failure while listing
                // network interfaces, and reports it as a start error.
                ChangeLocalServerStatus(LocalServerStatus.ErrorStartService, LocalServerErpStatus.NotChecked, string.Format("Erro ao iniciar o serviço do Servidor Local -- url: {0} -- {1}", localServerServiceHost?.Url, ex.Message), updateConfigWindow);
                ShowLocalServerServiceError(redirectToConfigurationWhenError);
            }
        }

        /// <summary>
        /// Runs on its own thread and requests the local /Message/Test URL every five minutes (5 ×
        /// 60 × 1000 = 300000 ms). A non-OK status is logged and exceptions are logged without
        /// ending the loop. The loop ends only when LocalServerEnabled is found false, which is
        /// checked once per cycle, or when StopLocalServerService aborts the thread.
        /// </summary>
        private static void LocalServerKeepAliveThread()
        {
            while (true)
            {
                // Verirficar se o serviço deixou de rodar
                if (!UtilsDesktop.LocalServerEnabled)
                    return;

                // Built from the current configuration on each cycle, so a changed host or port is
                // used on the next request.
                var url = string.Format("https://{0}:{1}/Message/Test", UtilsDesktop.LocalServerHost, UtilsConfiguration.LocalServerPort);
                var html = "";
                try
                {   // Chamar a url para manter o serviço de pé
                    var httpStatusCode = new HtmlWebClient().Get(url, out html);
                    if (httpStatusCode != HttpStatusCode.OK)
                        Log.WriteInformation(string.Format("KeepAlive do Serviço LocalServer -- {0}", httpStatusCode), System.Reflection.MethodBase.GetCurrentMethod(), url);
                }
                catch (Exception ex)
                {
                    Log.WriteError(string.Format("Erro no KeepAlive do Serviço LocalServer -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod(), url);
                }

                // Aguardar 5 minutos
                Thread.Sleep(5 * 60 * 1000);
            }
        }

        /// <summary>
        /// Saves the IP and port first because StartLocalServerService reads them from
        /// configuration. Any status other than the three error values, including Starting while an
        /// asynchronous check is still pending, is then overwritten with Running and ErpStatus
        /// Correct.
        /// </summary>
        public void EnableLocalServer(string ip, int port, Boolean updateConfigWindow, Boolean checkService)
        {
            ChangeLocalServerStatus(LocalServerStatus.Starting, LocalServerErpStatus.NotChecked, "Iniciando o Servidor Local e verificando se está rodando corretamente...", updateConfigWindow);
            UtilsConfiguration.LocalServerIp = ip;
            UtilsConfiguration.LocalServerPort = port;
            // Passing false means errors are shown but the user is not sent to the local-server
            // configuration dialog.
            StartLocalServerService(false, updateConfigWindow, checkService);
            LocalServerStatus status = localServerServiceSituation.Status;
            if (status != LocalServerStatus.ErrorIP && status != LocalServerStatus.ErrorStartService && status != LocalServerStatus.ErrorCheckService)
                ChangeLocalServerStatus(LocalServerStatus.Running, LocalServerErpStatus.Correct, "OK", updateConfigWindow);
        }

        /// <summary>
        /// Clears the saved address to null and the port to 0 before stopping, then lets
        /// StopLocalServerService set the NotConfigured situation.
        /// </summary>
        public void DisableLocalServer(Boolean updateConfigWindow)
        {
            UtilsConfiguration.LocalServerIp = null;
            UtilsConfiguration.LocalServerPort = 0;
            StopLocalServerService(updateConfigWindow);
        }

        /// <summary>
        /// With no host this only sets the NotConfigured situation. Otherwise it logs the WCF
        /// state, aborts the keep-alive thread, stops the host, logging any error, and clears the
        /// field. It ends with NotConfigured in either case.
        /// </summary>
        public void StopLocalServerService(Boolean updateConfigWindow)
        {
            if (localServerServiceHost == null)
            {
                ChangeLocalServerStatus(LocalServerStatus.NotConfigured, LocalServerErpStatus.NotChecked, "Serviço não configurado", updateConfigWindow);
                return;
            }

            var status = GetLocalServerWcfServiceState();

            Log.WriteInformation($"Parando serviço LocalServerService... state: {status}");

            try
            {
                // The thread is aborted before the host stops, so its pings do not keep running
                // against a closed endpoint. Any exception from the abort is swallowed.
                if (threadLocalServerKeepAlive != null)
                {
                    threadLocalServerKeepAlive.Abort();
                    threadLocalServerKeepAlive = null;
                }
            }
            catch (Exception) { }

            try
            {
                localServerServiceHost.Stop();
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Erro ao parar serviço localServer, problema ignorado -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            // Cleared even when Stop failed, so the next start always builds a fresh host.
            localServerServiceHost = null;

            ChangeLocalServerStatus(LocalServerStatus.NotConfigured, LocalServerErpStatus.NotChecked, "Serviço não configurado", updateConfigWindow);
        }

        /// <summary>
        /// Two fixed handlers exist because the event signature has no slot for the
        /// updateConfigWindow flag; each forwards a constant value.
        /// </summary>
        private void localServerServiceHostHttps_CheckServiceCompleted_UpdateConfigWindow(bool success, byte[] result, Exception exception)
        {
            LocalServerServiceCheckServiceCompleted(success, result, exception, true);
        }

        private void localServerServiceHostHttps_CheckServiceCompleted_NotUpdateConfigWindow(bool success, byte[] result, Exception exception)
        {
            LocalServerServiceCheckServiceCompleted(success, result, exception, false);
        }

        /// <summary>
        /// Branches on whether the check produced an exception. On error it records
        /// ErrorCheckService and, only when the window is being updated, shows the error and
        /// redirects to configuration. Otherwise it records Running with a null message, starts a
        /// new keep-alive thread and, in the window-updating case, starts the ERP reachability
        /// check.
        /// </summary>
        private void LocalServerServiceCheckServiceCompleted(bool success, byte[] result, Exception exception, bool updateConfigWindow)
        {
            if (exception != null)
                Log.WriteInformation(string.Format("Retorno da checagem do serviço Local Server -- success={0} -- exception: {1}", success, exception.GetFullExceptionMessage()));
            else
                Log.WriteInformation(string.Format("Retorno da checagem do serviço Local Server -- success={0}", success));

            if (exception != null)
            {   //  CHECK LOCAL SERVICE ERROR
                ChangeLocalServerStatus(LocalServerStatus.ErrorCheckService, LocalServerErpStatus.NotChecked,
                    string.Format("Teste do Serviço do Servidor Local identificou que ele não está funcionando corretamente -- {0}", exception.Message), updateConfigWindow);
                if (updateConfigWindow)
                    ShowLocalServerServiceError(true);
            }
            else
            {   //  CHECK LOCAL SERVICE OK
                // ErpStatus stays NotChecked here; the ERP check started below is what reports on
                // reachability.
                ChangeLocalServerStatus(LocalServerStatus.Running, LocalServerErpStatus.NotChecked, null, updateConfigWindow);

                // Iniciar o serviço que fica fazendo ping na url do serviço para forçar o IIS só desligar depois de um tempo sem uso
                threadLocalServerKeepAlive = new Thread(LocalServerKeepAliveThread);
                // A new thread is started on each successful check and stored in the single field.
                threadLocalServerKeepAlive.Start();

                // Verificar se o ERP consegue acessar esse serviço
                if (updateConfigWindow)
                    CheckLocalServerErpStatus();
            }
        }

        /// <summary>
        /// Runs on a separate thread so the UI is not blocked while the reachability check runs.
        /// </summary>
        public void CheckLocalServerErpStatus()
        {
            ThreadStart threadStart = new ThreadStart(UtilsDesktop.UpdateLocalServerErpStatusThreadMethod);
            var thread = new Thread(threadStart);
            thread.Start();
        }

        /// <summary>
        /// Replaces the whole situation, so a caller that wants to keep the current status or
        /// message has to pass them back in, as ChangeLocalServerErpStatus does.
        /// </summary>
        public void ChangeLocalServerStatus(LocalServerStatus localServerStatus, LocalServerErpStatus erpStatus, string message, Boolean updateConfigWindow)
        {
            localServerServiceSituation = new LocalServerServiceSituation()
            {
                Status = localServerStatus,
                Message = message,
                ErpStatus = erpStatus
            };

            if (updateConfigWindow)
                BindLocalServerStatusConfigForm();
        }

        public void BindLocalServerStatusConfigForm()
        {
            ConfigForm configForm = UtilsDesktop.GetConfigFormInstance();
            if (configForm != null)
                configForm.BindLocalServerServiceSituation();
        }

        /// <summary>
        /// Keeps the current status and message and replaces only ErpStatus; it needs the situation
        /// that the constructor creates.
        /// </summary>
        public void ChangeLocalServerErpStatus(LocalServerErpStatus erpStatus, Boolean updateWindow)
        {
            var situation = GetLocalServerSituation();
            ChangeLocalServerStatus(situation.Status, erpStatus, situation.Message, updateWindow);
        }

        /// <summary>
        /// Builds the message from the current situation, so callers must record the error
        /// situation before calling. Redirection opens the local-server configuration modally after
        /// the message box is closed.
        /// </summary>
        private void ShowLocalServerServiceError(Boolean redirectToConfigurationWhenError)
        {
            string message = "ATENÇÃO: Esse computador esta configurado para operar como servidor da rede local, no entanto devido a um problema essa configuração não está funcionando corretamente.";
            // Appends the stored message; for a successful check that message is null and would be
            // formatted as empty text.
            message += string.Format("\r\n\r\n* Erro: {0}", localServerServiceSituation.Message);
            if (redirectToConfigurationWhenError)
                message += "\r\n\r\nVocê será direcionado para a tela de configuração desse serviço.";

            UtilsDesktop.ShowMessageBoxError(this, message);

            if (redirectToConfigurationWhenError)
                ConfigForm.ShowDialog(this, ConfigForm.Modes.LocalServer);
        }

        /// <summary>
        /// Returns null both when there is no host and when reading its state throws, after logging
        /// that error.
        /// </summary>
        public CommunicationState? GetLocalServerWcfServiceState()
        {
            try
            {
                return localServerServiceHost != null ? localServerServiceHost.GetState() : (CommunicationState?)null;
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Erro ao obter status do serviço WCF -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
                return null;
            }
        }

        #endregion LOCAL SERVER

        /// <summary>
        /// Both outcomes exit the application: OK tells the user to restart so the new settings
        /// apply, and any other result explains that the program cannot continue without
        /// configuration.
        /// </summary>
        private void OpenServiceConfig(ConfigServiceForm.ModeEnum mode)
        {
            if (ConfigServiceForm.ShowDialog(this, mode) == DialogResult.OK)
            {
                UtilsDesktop.ShowMessageBoxAlert(null, "A aplicação precisa ser reiniciada para que as alterações sejam aplicadas.\r\n\r\nO aplicativo será fechado." + "\r\n\r\nPor favor, abra-o novamente utilizando o atalho do "+ appGlobalConfiguration.APPLICATION_TITLE + " na sua área de trabalho.");
                Application.Exit();
            }
            else
            {
                UtilsDesktop.ShowMessageBoxAlert(null, "Sem a conclusão do processo de configuração não é possível continuar a execução do programa." + "\r\n\r\nO " + appGlobalConfiguration.APPLICATION_TITLE + " será fechado.");
                Application.Exit();
            }
        }

        /// <summary>
        /// Stops both services when the form closes, including closes started by Application.Exit.
        /// The local server rebinds the config window if one is open.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopMainService();
            StopLocalServerService(true);
        }

        /// <summary>
        /// Exit asks for confirmation first; the services themselves are stopped in
        /// Form1_FormClosing.
        /// </summary>
        private void ctxMenuMain_Exit_Click(object sender, EventArgs e)
        {
            if (UtilsDesktop.ShowQuestionOKCancel(this, string.Format("Encerrar o {0}?", appGlobalConfiguration.APPLICATION_TITLE)))
            {
                Log.WriteInformation("Usuário solicitou a finalização do aplicativo", System.Reflection.MethodBase.GetCurrentMethod());
                Application.Exit();
            }
        }

        private void ctxMenuMain_About_Click(object sender, EventArgs e)
        {
            AboutForm frmAbout = new AboutForm();
            frmAbout.ShowDialog(this);
        }

        /// <summary>
        /// Opens the report dialog with no exception attached and a fixed description saying the
        /// user asked for it.
        /// </summary>
        private void ctxMenuMain_SendErrorReport_Click(object sender, EventArgs e)
        {
            SendErrorReportForm.ShowDialog(this, false, null, "Relatório de erros enviado por iniciativa do usuário, nenhuma exception iniciou esse processo");
        }

        /// <summary>
        /// Passes no owner, unlike the local-server redirect in ShowLocalServerServiceError.
        /// </summary>
        private void ctxMenuMain_Config_Click(object sender, EventArgs e)
        {
            ConfigForm.ShowDialog(null, ConfigForm.Modes.Normal);
        }

        /// <summary>
        /// Double-clicking the tray icon does the same as the "open site" menu item; errors are
        /// shown, not thrown.
        /// </summary>
        private void notifyIconMain_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                UtilsDesktop.OpenLoginWebsite();
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao abrir o site da instalação -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        private void ctxMenuMain_OpenSite_Click(object sender, EventArgs e)
        {
            try
            {
                UtilsDesktop.OpenLoginWebsite();
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao abrir o site da instalação -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        #region WORKER UPDATE

        /// <summary>
        /// Runs a modal manual check. The timer is off for its duration so the background check
        /// cannot start at the same time. An Abort answer in the update dialog exits and returns
        /// early, skipping the restore steps at the end.
        /// </summary>
        private void ctxMenuMain_CheckUpdates_Click(object sender, EventArgs e)
        {
            timerCheckUpdate.Enabled = false;

            ctxMenuMain_CheckUpdates.Enabled = false;
            ctxMenuMain_CheckUpdates.Text = "Verificando atualizações...";
            try
            {
                bool needUpdate;
                string updateVersion;
                // Both results come back as out values from the modal dialog; only needUpdate
                // drives the flow here.
                CheckUpdateForm.ShowDialog(this, out needUpdate, out updateVersion);
                if (needUpdate)
                {
                    NeedUpdateForm needUpdateForm = new NeedUpdateForm();
                    DialogResult dr = needUpdateForm.ShowDialog();
                    if (dr == DialogResult.Abort)
                    {
                        Application.Exit();
                        return;
                    }

                    UtilsDesktop.StartUpdate();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao verificar atualizações -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            // Re-armed through IsAutoUpdateEnabled, so under a debugger the timer stays off after
            // a manual check.
            timerCheckUpdate.Enabled = IsAutoUpdateEnabled();

            ctxMenuMain_CheckUpdates.Enabled = true;
            ctxMenuMain_CheckUpdates.Text = "Verificar atualizações";
            ctxMenuMain.Refresh();
        }

        /// <summary>
        /// Turns the timer off while the background check runs; workerUpdate_RunWorkerCompleted
        /// turns it back on. Each tick builds and starts a new worker.
        /// </summary>
        private void timerCheckUpdate_Tick(object sender, EventArgs e)
        {
            timerCheckUpdate.Enabled = false;
            // 15 × 60 × 1000 = 900000 ms, so every tick after the first one-second tick comes 15
            // minutes later.
            timerCheckUpdate.Interval = 15 * 60 * 1000;

            ctxMenuMain_CheckUpdates.Enabled = false;
            ctxMenuMain_CheckUpdates.Text = "Verificando atualizações....";

            workerUpdate = new BackgroundWorker();
            workerUpdate.WorkerReportsProgress = true;
            workerUpdate.WorkerSupportsCancellation = true;
            workerUpdate.RunWorkerCompleted += workerUpdate_RunWorkerCompleted;
            workerUpdate.DoWork += workerUpdate_DoWork;
            workerUpdate.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread with no UI. The checks are ordered, so an available update wins
        /// over every compatibility problem: update (downloaded here), unsupported Windows, missing
        /// service pack, and missing .NET 4.7 (installer downloaded here). The resulting value goes
        /// to e.Result for the completion handler.
        /// </summary>
        private void workerUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            var compatibilityInfo = UtilsDesktop.CheckWindowsCompatibilityInfo();

            string versionToUpdate;
            // DownloadUpdate runs before the result is set, so by the time the completion handler
            // sees NeedUpdate the download has already been attempted.
            if (UtilsDesktop.CheckHasUpdate(out versionToUpdate))
            {
                Log.WriteInformation(string.Format("Tem atualização do {0} -- Windows v{1}.{2} -- {3}", appGlobalConfiguration.APPLICATION_TITLE, Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.VersionString));
                UtilsDesktop.DownloadUpdate(versionToUpdate);
                e.Result = CheckUpdateStatusEnum.NeedUpdate;
            }
            else if (!compatibilityInfo.WindowsSupported)
            {
                Log.WriteInformation(string.Format("Versão do Windows não suportada -- Windows v{0}.{1} -- {2}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.VersionString));
                e.Result = CheckUpdateStatusEnum.WindowsIncompatible;
            }
            else if (compatibilityInfo.NeedServicePack)
            {
                Log.WriteInformation(string.Format("Precisa instalar o SP1 do Windows 7 -- Windows v{0}.{1} -- {2}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.VersionString));
                e.Result = CheckUpdateStatusEnum.NeedWindowsServicePack;
            }
            else if (!UtilsDesktop.CheckDotNet47Installed())
            {
                Log.WriteInformation(string.Format(".NET Framework 4.7 não está instalado -- Windows v{0}.{1} -- {2}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.VersionString));
                UtilsDesktop.DownloadUpdateDotNet();
                e.Result = CheckUpdateStatusEnum.NeedUpdateDotNet;
            }
            else
            {
                e.Result = CheckUpdateStatusEnum.Updated;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork and decides which dialog to show. Branches that
        /// return early, such as NeedUpdate, WindowsIncompatible, or an OK answer for the service
        /// pack or .NET, skip the re-enable at the end, so the periodic check and the menu item
        /// stay off.
        /// </summary>
        private void workerUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Rethrowing a worker failure sends it to the shared catch below, which shows it
                // and then falls through to the re-enable steps.
                if (e.Error != null)
                    throw e.Error;

                var updateResult = (CheckUpdateStatusEnum)e.Result;
                if (updateResult == CheckUpdateStatusEnum.NeedUpdate)
                {
                    NeedUpdateForm needUpdateForm = new NeedUpdateForm();
                    DialogResult dr = needUpdateForm.ShowDialog();
                    if (dr == DialogResult.Abort)
                    {
                        Application.Exit();
                        return;
                    }

                    try
                    {
                        UtilsDesktop.StartUpdate();
                    }
                    catch (Exception ex)
                    {
                        UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar a atualização\r\n\r\nErro: {0}", ex.Message), ex);
                    }

                    // Reached whether StartUpdate succeeded or its error was shown, so the timer
                    // stays off in both cases.
                    return;
                }
                else if (updateResult == CheckUpdateStatusEnum.WindowsIncompatible)
                {
                    NeedUpdateWindowsIncompatibleForm needUpdateForm = new NeedUpdateWindowsIncompatibleForm();
                    needUpdateForm.ShowDialog();
                    return;
                }
                else if (updateResult == CheckUpdateStatusEnum.NeedWindowsServicePack)
                {
                    NeedUpdateWindowsServicePack needUpdateForm = new NeedUpdateWindowsServicePack();
                    DialogResult dr = needUpdateForm.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        try
                        {
                            if (UtilsDesktop.StartWindowsUpdate())
                                Application.Exit();
                            else
                                UtilsDesktop.ShowMessageBoxError(this, "Não foi possível iniciar o Windows Update, por favor faça a atualização do windows manualmente utilizando o Painel de Control do Windows");
                        }
                        catch (Exception ex)
                        {
                            UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o Windows Update, por favor faça a atualização do windows manualmente utilizando o Painel de Control do Windows\r\n\r\nErro: {0}", ex.Message), ex);
                        }

                        return;
                    }
                }
                else if (updateResult == CheckUpdateStatusEnum.NeedUpdateDotNet)
                {
                    NeedUpdateDotNetForm needUpdateForm = new NeedUpdateDotNetForm();
                    DialogResult dr = needUpdateForm.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        try
                        {
                            UtilsDesktop.StartDotNetUpdate();
                            Application.Exit();
                        }
                        catch (Exception ex)
                        {
                            UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar a instalação do Microsoft .NET Framework 4.7, por favor baixe essa atualização do windows e instale no seu computador\r\n\r\nErro: {0}", ex.Message), ex);
                        }

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro no processo de verificação de atualização -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            // Set to true directly here, not through IsAutoUpdateEnabled as after a manual check.
            timerCheckUpdate.Enabled = true;

            ctxMenuMain_CheckUpdates.Enabled = true;
            ctxMenuMain_CheckUpdates.Text = "Verificar atualizações";
            ctxMenuMain.Refresh();
        }

        #endregion WORKER UPDATE

        /// <summary>
        /// Both balloon handlers are wired up in the designer and have empty bodies.
        /// </summary>
        private void notifyIconMain_BalloonTipClicked(object sender, EventArgs e)
        {
        }

        private void notifyIconMain_BalloonTipClosed(object sender, EventArgs e)
        {
        }
    }
}
