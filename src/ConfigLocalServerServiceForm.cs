/*
 * Runs the local server setup as a modal dialog. The user picks one of the listed ports and one of
 * this machine's IP addresses, and a BackgroundWorker then stops the running local server, removes
 * earlier certificate bindings and the namespace reservation, installs the certificates into the
 * LocalMachine stores, binds the server certificate to the port, opens the firewall and exports a
 * copy of the certificate. Each stage sends a percentage and a text line through the worker, and
 * the UI thread appends that line to the message box. worker_RunWorkerCompleted restarts the local
 * server through MainForm and stores the outcome in ServiceResponse, which the static ShowDialog
 * returns to the caller as OK or Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyraRel.Models;
using CyraRel.Properties;
using CyraRel.Utils;
using CyraRel.BusinessDesktop;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Reflection;

namespace CyraRel
{
    public partial class ConfigLocalServerServiceForm : Form
    {
        #region Constructor
        /// <summary>
        /// worker_RunWorkerCompleted compares this limit with configurationAttempt, which
        /// StartConfiguration sets to 1. With a limit of 1, 1 &lt; 1 is false, so a failed run is
        /// never started again. With a limit of 3, a failure would rerun LastConfigWorkerParam up
        /// to two more times.
        /// </summary>
        private const int CONFIGURATION_MAX_ATTEMPTS = 1;
        /// <summary>
        /// Written as a progress line after each completed stage, so that each stage's log lines
        /// stand apart in txtMessage.
        /// </summary>
        private const string STEP_SEPARATOR = "- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - ";

        // Variáveis globais e auxiliares
        ConfigureLocalServerRequest ServiceRequest { get; set; }
        /// <summary>
        /// Starts out as a "cancelled" failure, set in ShowDialog. Only worker_RunWorkerCompleted
        /// replaces it, so closing the form without a run reports Cancel.
        /// </summary>
        ConfigureLocalServerResponse ServiceResponse { get; set; }
        /// <summary>
        /// Field initializers run before the constructor body, so the constructor can already read
        /// the title, icon and logo from this object.
        /// </summary>
        AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Counts the runs of the current configuration. StartConfiguration resets it to 1, and the
        /// completion handler increments it before a rerun.
        /// </summary>
        private int configurationAttempt = 0;
        /// <summary>
        /// Keeps the IP and port of the last start so that a rerun from the completion handler uses
        /// the same values without reading the combo boxes again.
        /// </summary>
        private ConfigServiceParameter LastConfigWorkerParam = null;

        /// <summary>
        /// This counter is shared by the worker thread and CertificateManager_LogEvent, so log
        /// lines from the certificate manager are reported at the percentage of the stage in
        /// progress.
        /// </summary>
        private int step = 0;
        /// <summary>
        /// Must equal the number of step++ increments in worker_DoWork, which is 8 (seven stages
        /// plus the final report), so that the last report reaches totalSteps/totalSteps.
        /// </summary>
        private int totalSteps = 8;

        public ConfigLocalServerServiceForm()
        {
            InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            Icon = appGlobalConfiguration.APP_ICO;
            pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            StartPosition = FormStartPosition.CenterScreen;

            // The bar stays hidden until a run starts. Its range of 0 to 100 is what
            // worker_ProgressChanged assigns ProgressPercentage into, and a value outside that
            // range makes the ProgressBar throw.
            pBarMain.Visible = false;
            pBarMain.Minimum = 0;
            pBarMain.Maximum = 100;
            pBarMain.Value = 0;
            lblStatus.Text = string.Empty;

            lblLastStatus.Text = string.Empty;
            pctLastStatus.Image = null;
        }
        #endregion

        #region MainForm_Load
        /// <summary>
        /// Wires the worker and fills both combo boxes. This has to happen before btnStart can be
        /// used, because StartConfiguration reads the selected items and starts the worker.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The message is Portuguese for "Local Server configuration screen started".
            Log.WriteInformation("Tela de configuração do Servidor Local iniciada", MethodBase.GetCurrentMethod());

            // Evento do botão Iniciar no contexto da thread background worker
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);

            // Evento de quando do background worker terminar
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Evento de evolução do background worker
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);

            //Indica que o nosso componete permite que a evolução da Thread seja exibida
            worker.WorkerReportsProgress = true;

            //Indica que o nosso componete permite que a Thread seja abortada
            worker.WorkerSupportsCancellation = true;

            //PORT
            List<ListItem<int>> PortList = new List<ListItem<int>>();
            // The default port always comes first, with "(padrão)" added to its text, so index 0
            // below is always valid. For example, a default of 5000 and alternatives [5001] give
            // the items "5000 (padrão)"→5000 and "5001"→5001.
            PortList.Add(new ListItem<int>($"{appGlobalConfiguration.LOCAL_SERVER_DEFAULT_PORT} (padrão)", appGlobalConfiguration.LOCAL_SERVER_DEFAULT_PORT));
            foreach (int port in appGlobalConfiguration.LOCAL_SERVER_ALTERNATIVE_PORTS)
                PortList.Add(new ListItem<int>(port.ToString(), port));

            // The member names must match the ListItem properties. StartConfiguration casts
            // SelectedItem back to ListItem<int> to read Value.
            cboPort.ValueMember = "Value";
            cboPort.DisplayMember = "Text";
            cboPort.DataSource = PortList;
            cboPort.SelectedIndex = 0;

            //IP DEVICES
            List<string> ipList = UtilsDesktop.GetIPAddressListUsingNetworkInterfaces().ToList();
            // Each address is used as both the display text and the value.
            List<ListItem<string>> IPList = ipList.Select(a => new ListItem<string>(a, a)).ToList();

            cboIp.ValueMember = "Value";
            cboIp.DisplayMember = "Text";
            cboIp.DataSource = IPList;
            cboIp.SelectedIndex = 0;
        }
        #endregion

        #region ShowDialog
        ///<sumary>
        //ShowDialog -- O parametro serviceRequest não é utilizado nesse caso, para ser mantido a compatibilidade com a chamada pelo idMotorCore
        ///<sumary>
        public static DialogResult ShowDialog(IWin32Window owner, ConfigureLocalServerRequest serviceRequest, out ConfigureLocalServerResponse serviceResponse)
        {
            // The request is only stored on the form. The response starts as a cancellation, so if
            // the dialog is closed without a successful run, the caller gets Cancel.
            ConfigLocalServerServiceForm form = new ConfigLocalServerServiceForm();
            form.ServiceRequest = serviceRequest;

            form.ServiceResponse = new ConfigureLocalServerResponse(new BaseResponse(false, "Processo cancelado"));
            form.Focus();
            // The DialogResult from the form is not used. The return value depends only on
            // ServiceResponse.success, which the worker's completion handler sets.
            DialogResult result = form.ShowDialog(owner);
            serviceResponse = form.ServiceResponse;

            if (serviceResponse.success)
                return DialogResult.OK;
            else
                return DialogResult.Cancel;
        }
        #endregion

        #region StartConfiguration
        /// <summary>
        /// Checks the user's choices in order: port, port availability, then IP. It returns early
        /// at the first problem, so the worker starts only with a nonzero port and a non-empty IP.
        /// </summary>
        private void StartConfiguration()
        {

            //Busca a porta selecionada
            int Port = 0;
            // A failed cast leaves Port at 0, and the check below treats that the same as no
            // selection.
            try
            {
                if (cboPort.SelectedIndex != -1)
                    Port = ((ListItem<int>)cboPort.SelectedItem).Value;
            }
            catch (Exception)
            {
            }

            if (Port == 0)
            {
                UtilsDesktop.ShowMessageBoxInformation(this, "Porta não selecionada");
                return;
            }

            //Testa para ver se a porta está disponível
            if (!UtilsDesktop.CheckPortIsAvailable(Port))
            {
                // The user may go ahead with a port that is already in use. Cancelling re-enables
                // and focuses the port list so another port can be picked.
                if (!UtilsDesktop.ShowQuestionOKCancel(this, $"A porta {Port} já está sendo utilizada por outro serviço nesse computador, deseja tentar a configuração mesmo assim?{Environment.NewLine}{Environment.NewLine}O recomendado é cancelar esse processo e escolher outro número de porta."))
                {
                    cboPort.Enabled = true;
                    cboPort.Focus();
                    return;
                }
            }


            //Busca o IP selecionado
            string IP = string.Empty;
            try
            {
                if (cboIp.SelectedIndex != -1)
                    IP = ((ListItem<string>)cboIp.SelectedItem).Value;
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(IP))
            {
                UtilsDesktop.ShowMessageBoxInformation(this, "IP não selecionado");
                cboIp.Focus();
                return;
            }


            //Parametros do THREAD
            txtMessage.Text = string.Empty;
            lblStatus.Text = "Aguarde, executando a configuração...";
            // Both buttons are disabled for the whole run. Calling RunWorkerAsync while the worker
            // is busy would throw, and closing the form mid-run is blocked here.
            // worker_RunWorkerCompleted enables them again.
            btnCancel.Enabled = false;
            btnStart.Enabled = false;
            pBarMain.Value = 0;
            pBarMain.Visible = true;
            lblLastStatus.Text = string.Empty;
            pctLastStatus.Image = null;

            //Inicia a Thread
            configurationAttempt = 1;
            // The IP and port travel to the worker as its argument, so worker_DoWork never touches
            // the combo boxes from the background thread.
            ConfigServiceParameter tempParam = new ConfigServiceParameter(IP, Port);
            LastConfigWorkerParam = tempParam;
            worker.RunWorkerAsync(tempParam);
        }
        #endregion

        #region Worker
        /// <summary>
        /// Runs on the worker thread. Each stage increments step, reports progress and pauses 100
        /// ms. Apart from the firewall stage, a failing stage reports at totalSteps with an "(!)
        /// ERRO" line, sets a failed ConfigServiceResult and returns, so later stages are skipped.
        /// The first stage ignores its own errors.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bw = sender as BackgroundWorker;
            // An exception thrown here reaches worker_RunWorkerCompleted as e.Error instead of
            // e.Result.
            if (e.Argument == null) throw new ArgumentNullException();

            ConfigServiceParameter workerParam = (ConfigServiceParameter)e.Argument;
            // The counter is reset because the same field is reused by every run, including
            // reruns.
            step = 0;

            //Certificado
            CertificateManager manager = new CertificateManager();
            // Log messages from the certificate manager are sent to the UI through the worker, in
            // the same way as stage messages.
            manager.LogEvent += CertificateManager_LogEvent;
            X509Certificate2 certificate1, certificate2;

            //Para o servidor local se estiver iniciado
            try
            {
                step++;
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), $"Para serviço");
                MainForm mainForm = UtilsDesktop.GetMainFormInstance();
                // Any exception here is swallowed, including the case where no main form instance
                // is found, so the run always goes on to the detach stage.
                mainForm.StopLocalServerService(updateConfigWindow: false);
            }
            catch (Exception ex)
            {
                //Ignore
            }


            //Remove todas as configurações com todas as portas possíves abaixo
            try
            {
                step++;

                //Portas possíveis
                List<int> portsPossible = new List<int>();
                portsPossible.Add(appGlobalConfiguration.LOCAL_SERVER_DEFAULT_PORT);
                portsPossible.AddRange(appGlobalConfiguration.LOCAL_SERVER_ALTERNATIVE_PORTS);

                // Receives every port the form can offer, not only the chosen one, so bindings
                // left by an earlier choice of port are removed as well. The list must match the
                // one built in MainForm_Load.
                manager.DetachCertificate(workerParam.Port, portsPossible, workerParam.Ip);
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);

                //Aguarda 100 milisegundos para liberar o processo
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                // A failure moves the bar to totalSteps at once, because the stages after this one
                // are not run.
                bw.ReportProgress(UtilsDesktop.CalculateProgress(totalSteps, totalSteps), $"(!) ERRO: {ex.Message}");
                e.Result = new ConfigServiceResult(false, $"Erro: {ex.Message}");
                return;
            }

            //Remove a reserva de porta e IP certificação
            try
            {
                step++;
                // Called with the chosen port only, after the bindings are removed.
                manager.ExecuteNamespaceReservation(workerParam.Port);
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);

                //Aguarda 100 milisegundos para liberar o processo
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {

                bw.ReportProgress(UtilsDesktop.CalculateProgress(totalSteps, totalSteps), $"(!) ERRO: {ex.Message}");
                e.Result = new ConfigServiceResult(false, $"Erro: {ex.Message}");
                return;
            }

            //Instala o certificado SSL e inclui no Certificate Store do Windows 
            try
            {
                step++;

                //Instala os certificados Root e Intermediate
                certificate1 = manager.GetCertificateFromFile(appGlobalConfiguration.CERTIFICATE_LOCALSERVER_CER1);
                // The three certificates from CER1 to CER3 go into the LocalMachine
                // CertificateAuthority store before the server certificate is installed.
                // certificate1 is reused as a temporary for each of them.
                manager.InstallCertificateInCertificateStore(certificate1,
                                                              System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority,
                                                              System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);

                certificate1 = manager.GetCertificateFromFile(appGlobalConfiguration.CERTIFICATE_LOCALSERVER_CER2);
                manager.InstallCertificateInCertificateStore(certificate1,
                                                              System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority,
                                                              System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);

                certificate1 = manager.GetCertificateFromFile(appGlobalConfiguration.CERTIFICATE_LOCALSERVER_CER3);
                manager.InstallCertificateInCertificateStore(certificate1,
                                                              System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority,
                                                              System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);


                //Intala o certificado pfx principal no Repositorio de Certificados do Windows, com flag "Exportable"
                certificate1 = manager.GetCertificateFromFile(appGlobalConfiguration.CERTIFICATE_LOCALSERVER_FILENAME,
                                                              appGlobalConfiguration.CERTIFICATE_LOCALSERVER_PASSWORD,
                                                              true);

                // The pfx is loaded with its password and the third argument true (the
                // "Exportable" flag) before it goes into the LocalMachine My store. That flag
                // matters for the export stage, which exports this certificate by serial number.
                manager.InstallCertificateInCertificateStore(certificate1,
                                                              System.Security.Cryptography.X509Certificates.StoreName.My,
                                                              System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine
                                                              );

                // certificate2 is the copy looked up in the store by subject. It, not the
                // certificate loaded from file, is bound to the port and exported later.
                certificate2 = manager.GetCertificateStored(certificate1.Subject,
                                                              System.Security.Cryptography.X509Certificates.StoreName.My,
                                                              System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine
                                                              );

                Thread.Sleep(100);

                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);
            }
            catch (Exception ex)
            {

                bw.ReportProgress(UtilsDesktop.CalculateProgress(totalSteps, totalSteps), $"(!) ERRO: {ex.Message}");
                e.Result = new ConfigServiceResult(false, $"Erro: {ex.Message}");
                return;
            }

            //Atribui o certificado SSL na porta cadastrada para o Namespace
            try
            {
                step++;
                manager.AttachCertificate("0.0.0.0", workerParam.Port, certificate2);
                Thread.Sleep(100);

                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);
            }
            catch (Exception ex)
            {
                bw.ReportProgress(UtilsDesktop.CalculateProgress(totalSteps, totalSteps), $"(!) ERRO: {ex.Message}");
                e.Result = new ConfigServiceResult(false, $"Erro: {ex.Message}");
                return;
            }

            //Configura FIREWALL
            try
            {
                // This is the only stage whose failure does not end the run. The catch logs the
                // error through CertificateManager_LogEvent and still reports the separator at the
                // same step.
                step++;
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), "Liberar Firewall");
                UtilsFirewall.ConfigureCyraRel();
                Thread.Sleep(100);
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);
            }
            catch (Exception ex)
            {
                //Esse processo quando for ignorado não deve ser tratado como erro, igonoremos
                CertificateManager_LogEvent($"Erro na configuração do firewall do Windows -- {ex.Message} -- Esse erro será IGNORADO porque o firewall pode estar desativado");
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);
            }

            //Importa e exporta o certificado requisitado
            try
            {
                step++;
                // Imports the main pfx into the "My" store and then exports the stored certificate
                // by its serial number to a new file, with the "NoChain" option.
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), $"Importar e Exportar Certificado");

                //Importa o certificado para o storename informado
                manager.ImportCertificateFromPfxFile(appGlobalConfiguration.CERTIFICATE_LOCALSERVER_FILENAME, "My", appGlobalConfiguration.CERTIFICATE_LOCALSERVER_PASSWORD);

                //Exportação para conferencia
                string fileNameExport = $"localSever_{DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss")}.pfx";
                // The file name is relative and includes a timestamp in which hh is a 12-hour
                // clock, so 14:05:09 becomes 02-05-09 in the name.
                manager.ExportCertificateToPfxFile(certificate2.SerialNumber, appGlobalConfiguration.CERTIFICATE_LOCALSERVER_PASSWORD, "My", "NoChain", fileNameExport);

                Thread.Sleep(100);
                bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), STEP_SEPARATOR);
            }
            catch (Exception ex)
            {

                bw.ReportProgress(UtilsDesktop.CalculateProgress(totalSteps, totalSteps), $"(!) ERRO: {ex.Message}");
                e.Result = new ConfigServiceResult(false, $"Erro: {ex.Message}");
                return;
            }

            //Envia evento com resultados
            step++;
            // After the seventh stage, this increment brings step to 8, which equals totalSteps,
            // so the final report is the full percentage. The result carries the IP and port that
            // the completion handler uses to restart the server.
            bw.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), "Processo finalizado");
            Thread.Sleep(500);
            e.Result = new ConfigServiceResult(true, "Processo finalizado", workerParam.Ip, workerParam.Port);
        }

        /// <summary>
        /// Can be called on the worker thread, either as the manager's event or directly from the
        /// firewall catch. ReportProgress delivers the message to worker_ProgressChanged on the UI
        /// thread.
        /// </summary>
        private void CertificateManager_LogEvent(string message)
        {
            worker.ReportProgress(UtilsDesktop.CalculateProgress(step, totalSteps), message);
        }

        /// <summary>
        /// Runs on the UI thread for every report. It sets the bar to the reported percentage and
        /// adds the message as a new line at the end of txtMessage.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pBarMain.Value = e.ProgressPercentage;

            //Troca uma linha abaixo do texto
            txtMessage.Text = $"{txtMessage.Text}{e.UserState.ToString()}{Environment.NewLine}";
            //Vai até o começo do texto
            txtMessage.Select(0, 0);
        }

        /// <summary>
        /// Runs on the UI thread once the worker has finished. It restores the buttons and bar,
        /// then either starts a rerun, reports failure, or restarts the local server and records
        /// success.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblStatus.Text = string.Empty;
            btnCancel.Enabled = true;
            btnStart.Enabled = true;
            pBarMain.Visible = false;

            // Every path in worker_DoWork either sets e.Result or throws. A thrown exception is
            // turned into a failed result that carries its message.
            ConfigServiceResult result = e.Error == null ? (ConfigServiceResult)e.Result : null;
            if (e.Error != null) result = new ConfigServiceResult(false, e.Error.Message);


            //Tenta novamente
            if (!result.Success && configurationAttempt < CONFIGURATION_MAX_ATTEMPTS)
            {
                configurationAttempt++;
                worker.RunWorkerAsync(LastConfigWorkerParam);
            }
            else if (!result.Success)
            {
                // e.Error is passed as-is. It is null when the failure came from a stage's own
                // catch rather than from an exception that left worker_DoWork.
                btnStart.Enabled = true;

                lblLastStatus.Text = "Erro no processo de configuração";
                pctLastStatus.Image = global::CyraRel.Properties.Resources.cancel_16x16;

                ServiceResponse = new ConfigureLocalServerResponse()
                {
                    success = false,
                    message = result.Message
                };

                UtilsDesktop.ShowCriticalError(this, result.Message, e.Error, MethodBase.GetCurrentMethod());

            }
            else
            {
                //Ressuscita o serviço localmente
                try
                {
                    MainForm mainForm = UtilsDesktop.GetMainFormInstance();
                    if (mainForm != null)
                    {
                        // Restarts the server with the IP and port the worker used, not with the
                        // current combo box values.
                        mainForm.EnableLocalServer(ip: result.Ip, port: result.Port, updateConfigWindow: true, checkService: true);
                        // EnableLocalServer has already shown a failed start; its status is then not Running.
                        var situation = mainForm.GetLocalServerSituation();
                        if (situation.Status != LocalServerStatus.Running)
                            result = new ConfigServiceResult(false, situation.Message);
                    }
                }
                catch (Exception ex)
                {
                    // result is replaced so the error dialog shows the restart failure, and the
                    // failure is answered below.
                    result = new ConfigServiceResult(false, "Erro ao iniciar o serviço do Servidor Local");
                    UtilsDesktop.ShowCriticalError(this, result.Message, ex, MethodBase.GetCurrentMethod());
                }

                // A failed restart leaves btnStart enabled, since the top of this method already
                // enabled it, so the user can run the configuration again.
                if (!result.Success)
                {
                    lblLastStatus.Text = "Erro no processo de configuração";
                    pctLastStatus.Image = global::CyraRel.Properties.Resources.cancel_16x16;
                    ServiceResponse = new ConfigureLocalServerResponse() { success = false, message = result.Message };
                    return;
                }

                // After a successful run the start button stays disabled, so the configuration
                // cannot be run twice in one dialog.
                btnStart.Enabled = false;

                lblLastStatus.Text = "Processo de configuração finalizado";
                pctLastStatus.Image = global::CyraRel.Properties.Resources.confirm_16x16;

                // The IP and port returned to the caller come from UtilsConfiguration after the
                // restart, not from the worker's result.
                ServiceResponse = new ConfigureLocalServerResponse()
                {
                    success = true,
                    message = "Processo de configuração finalizado",
                    LocalServerIp = UtilsConfiguration.LocalServerIp,
                    LocalServerPort = UtilsConfiguration.LocalServerPort
                };
            }

        }
        #endregion

        #region Control Events
        /// <summary>
        /// The button is disabled while the worker runs, so this close can only happen between
        /// runs.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            StartConfiguration();
        }

        private void ConfigLocalServerServiceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        #endregion

    }
}
