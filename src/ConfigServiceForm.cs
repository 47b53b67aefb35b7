/*
 * Runs a configuration wizard dialog that removes a port reservation and configures the Windows
 * firewall on a BackgroundWorker, appending progress messages to a read-only log box. The static
 * ShowDialog creates the form and sets its mode. Load then wires the worker events, fills the port
 * list and sets the texts for that mode. The start button checks the chosen port and stores it in
 * UtilsConfiguration.ServicePort, disables the buttons and launches the worker. DoWork advances
 * the shared step counter and reports progress, and RunWorkerCompleted restores the buttons and
 * sets Success, which ShowDialog turns into OK or Cancel.
 */
using CyraRel.BusinessDesktop;
using CyraRel.Models;
using CyraRel.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class ConfigServiceForm : Form
    {
        /// <summary>
        /// Any value other than Welcome or ServiceError gets the ConfigAgain texts through the
        /// default branch in Load.
        /// </summary>
        public enum ModeEnum
        {
            Welcome = 1
            , ServiceError = 2
            , ConfigAgain = 3
        }

        /// <summary>
        /// Written into the log after a step completes, to visually separate the steps.
        /// </summary>
        private const string STEP_SEPARATOR = "- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - ";
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        private BackgroundWorker worker = new BackgroundWorker();
        public ModeEnum Mode { get; set; }
        /// <summary>
        /// Set only in RunWorkerCompleted, and read by the static ShowDialog after the dialog
        /// closes.
        /// </summary>
        public bool Success = false;
        /// <summary>
        /// Incremented on the worker thread and also read by CertificateManager_LogEvent; DoWork
        /// increments it three times (reservation, firewall, finish), so it reaches totalSteps at
        /// the end.
        /// </summary>
        private int step = 0;
        private int totalSteps = 3;

        public ConfigServiceForm()
        {
            InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            this.StartPosition = FormStartPosition.CenterScreen;
            // The bar stays hidden until StartConfiguration begins a run.
            this.pBarMain.Visible = false;
            this.pBarMain.Minimum = 0;
            this.pBarMain.Maximum = 100;
            this.pBarMain.Value = 0;
            this.lblStatus.Text = string.Empty;
            this.lblLastStatus.Text = string.Empty;
            this.pctLastStatus.Image = null;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            CyraRel.Utils.Log.WriteInformation("Tela de configuração do serviço iniciada", MethodBase.GetCurrentMethod(), string.Format("mode={0}", this.Mode.ToString()));

            // The handlers are attached here, before the start button can call RunWorkerAsync.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);

            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;

            // Startup registration happens only in Welcome mode and never under a debugger; a
            // failure shows an error but the form keeps working.
            if(this.Mode == ModeEnum.Welcome && !Debugger.IsAttached)
            {
                try
                {
                    UtilsConfiguration.SetStartWindows(true);
                }
                catch (Exception ex)
                {
                    UtilsDesktop.ShowMessageBoxError(owner:this,message:"Erro ao marcar esse programa para iniciar junto com o Windows", exception: ex, method: MethodBase.GetCurrentMethod());
                }
            }


            // The default port is always the first entry, labelled as the default, so
            // SelectedIndex 0 below selects it; alternative ports follow in configuration order.
            var portsList = new System.Collections.Generic.List<ListItem<int>>();
            portsList.Add(new ListItem<int>(string.Format("{0} (padrão)", this.appGlobalConfiguration.SERVICE_DEFAULT_PORT), this.appGlobalConfiguration.SERVICE_DEFAULT_PORT));
            foreach (var port in this.appGlobalConfiguration.SERVICE_DEFAULT_ALTERNATIVE_PORTS)
                portsList.Add(new ListItem<int>(port.ToString(), port));

            // ValueMember and DisplayMember are set before DataSource, so the bound items show
            // their Text and carry their Value.
            this.cboPort.ValueMember = "Value";
            this.cboPort.DisplayMember = "Text";
            this.cboPort.DataSource = portsList;
            this.cboPort.SelectedIndex = 0;


            switch (this.Mode)
            {
                case ModeEnum.Welcome:
                    this.Text = "Bem-vindo ao " + this.appGlobalConfiguration.APPLICATION_TITLE;
                    this.lblTitle.Text = "Bem-vindo ao " + this.appGlobalConfiguration.APPLICATION_TITLE;
                    this.lblMessage.Text = "Para que o " + this.appGlobalConfiguration.APPLICATION_TITLE + " funcione corretamente, é necessário realizar algumas configurações. Por favor, clique no botão abaixo para iniciar o processo de configuração";
                    // In Welcome mode the user cannot pick a port, so the default port is used; a
                    // failed run later re-enables the combo.
                    this.cboPort.Enabled = false;
                    break;
                case ModeEnum.ServiceError:
                    this.Text = "Assistente de configuração do " + this.appGlobalConfiguration.APPLICATION_TITLE;
                    this.lblTitle.Text = "Assistente de configuração";
                    this.lblMessage.Text = "O botão abaixo irá realizar novamente o processo de configuração do " + this.appGlobalConfiguration.APPLICATION_TITLE + " no seu computador";
                    this.cboPort.Enabled = true;
                    break;
                case ModeEnum.ConfigAgain:
                default:
                    this.Text = "Assistente de configuração do " + this.appGlobalConfiguration.APPLICATION_TITLE;
                    this.lblTitle.Text = "Assistente de configuração";
                    this.lblMessage.Text = "O botão abaixo irá realizar as configurações necessárias para que o " + this.appGlobalConfiguration.APPLICATION_TITLE + " funcione corretamente no seu computador";
                    this.cboPort.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Mode is assigned before ShowDialog, so Load sees it; Success is a plain field and can
        /// still be read after Dispose.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, ModeEnum mode)
        {
            ConfigServiceForm form = new ConfigServiceForm();
            form.Mode = mode;
            form.ShowDialog(owner);
            form.Dispose();

            if (form.Success)
                return DialogResult.OK;
            else
                return DialogResult.Cancel;
        }

        private void StartConfiguration()
        {
            // Port stays 0 if nothing is selected or the cast fails, and the zero check below then
            // stops the run.
            int port = 0;
            try
            {
                //parse porta
                if (this.cboPort.SelectedIndex != -1)
                    port = ((ListItem<int>)this.cboPort.SelectedItem).Value;
            }
            catch (Exception)
            {
            }

            if (port == 0)
            {
                UtilsDesktop.ShowMessageBoxInformation(owner: this, message: "Porta não selecionada");
                return;
            }

            // A busy port does not block the run: the user may continue, while Cancel re-enables
            // the combo and focuses it so another port can be chosen.
            if (!UtilsDesktop.CheckPortIsAvailable(port))
            {
                if (!UtilsDesktop.ShowQuestionOKCancel(owner: this, message: string.Format("A porta {0} já está sendo utilizada por outro serviço nesse computador, deseja tentar a configuração mesmo assim?\r\n\r\nO recomendado é Cancelar esse processo e escolher outro número de porta.", port)))
                {
                    this.cboPort.Enabled = true;
                    this.cboPort.Focus();
                    return;
                }
            }
            // Stored before the worker starts; RunWorkerCompleted compares it with the default
            // port to decide whether to warn.
            UtilsConfiguration.ServicePort = port;

            txtMessage.Text = string.Empty;
            lblStatus.Text = "Aguarde, executando a configuração...";
            // Both buttons stay disabled during a run so the form cannot be closed or restarted
            // mid-run; RunWorkerCompleted enables them again.
            btnCancel.Enabled = false;
            btnStart.Enabled = false;
            pBarMain.Value = 0;
            pBarMain.Visible = true;

            lblLastStatus.Text = string.Empty;
            pctLastStatus.Image = null;
            var parameter = new ConfigServiceParameter(port);
            this.worker.RunWorkerAsync(parameter);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // An exception thrown here reaches RunWorkerCompleted as e.Error rather than as a
            // result.
            if (e.Argument == null)
                throw new ArgumentNullException();
            var parameters = (ConfigServiceParameter)e.Argument;
            // Resetting the counter lets a second run start again from the first step.
            this.step = 0;

            var certificateManager = new CertificateManager();
            // Messages raised by the certificate manager go to the log box with the current step's
            // progress.
            certificateManager.LogEvent += CertificateManager_LogEvent;


            //------------------------------------------------
            //Remover reserva de porta
            //------------------------------------------------
            try
            {
                // A failure here aborts the whole run: progress is reported at the full step count
                // and a failed result is returned without touching the firewall.
                this.step++;
                certificateManager.RemoveReservation(parameters.Port);
                worker.ReportProgress(UtilsDesktop.CalculateProgress(this.step, this.totalSteps), STEP_SEPARATOR);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                worker.ReportProgress(UtilsDesktop.CalculateProgress(this.totalSteps, this.totalSteps), string.Format("(!) ERRO: {0}", ex.Message));
                e.Result = new ConfigServiceResult(false, string.Format("Erro: {0}", ex.Message));
                return;
            }


            //-----------------------------------------------
            //Firewall
            //-----------------------------------------------
            try
            {
                this.step++;
                worker.ReportProgress(UtilsDesktop.CalculateProgress(this.step, this.totalSteps), "Liberar Firewall");
                UtilsFirewall.ConfigureCyraRel(true);
                Thread.Sleep(100);
                worker.ReportProgress(UtilsDesktop.CalculateProgress(this.step, this.totalSteps), STEP_SEPARATOR);
            }
            catch (Exception ex)
            {
                // A firewall failure is only logged, and the run continues to the final step.
                CertificateManager_LogEvent(message: string.Format("Erro na configuração do firewall do Windows -- {0} -- Esse erro será IGNORADO porque o firewall pode estar desativado", ex.Message));
                worker.ReportProgress(UtilsDesktop.CalculateProgress(this.step, this.totalSteps), STEP_SEPARATOR);
            }


            //---------------------------
            this.step++;
            // The third increment makes step equal totalSteps, e.g. CalculateProgress(3, 3).
            worker.ReportProgress(UtilsDesktop.CalculateProgress(this.step, this.totalSteps), "Processo finalizado");
            Thread.Sleep(500);


            e.Result = new ConfigServiceResult(success: true, message: "Processo finalizado", ip: parameters.Ip, port: parameters.Port);
        }

        private void CertificateManager_LogEvent(string message)
        {
            // Runs on the worker thread, both from LogEvent and from the firewall catch block;
            // ReportProgress raises ProgressChanged on the UI thread that started the worker.
            this.worker.ReportProgress(UtilsDesktop.CalculateProgress(this.step, this.totalSteps), message);
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarMain.Value = e.ProgressPercentage;
            // Each message rebuilds the whole text with the new line appended after a CRLF;
            // Select(0, 0) then puts the caret at the start of the box.
            this.txtMessage.Text = string.Format("{0}{1}\r\n", this.txtMessage.Text, e.UserState.ToString());
            txtMessage.Select(0, 0);
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.lblStatus.Text = string.Empty;
            btnCancel.Enabled = true;
            btnStart.Enabled = true;
            this.pBarMain.Visible = false;

            // Reading e.Result when e.Error is set throws, so the result is taken only when there
            // was no error.
            var result = e.Error == null ? (ConfigServiceResult)e.Result : null;

            if (e.Error != null)
                result = new ConfigServiceResult(success: false, message: e.Error.Message);


            // The failure path re-enables Start and the port combo so the user can retry with
            // another port.
            if (!result.Success)
            {
                btnStart.Enabled = true;
                lblLastStatus.Text = "Erro no processo de configuração";
                pctLastStatus.Image = global::CyraRel.Properties.Resources.cancel_16x16;

                UtilsDesktop.ShowMessageBoxError(owner: this, message: result.Message, exception: null, method: null);

                this.Success = false;
                this.cboPort.Enabled = true;
            }
            else
            {
                // After a success Start stays disabled, so the configuration runs at most once
                // successfully per dialog; only Close remains.
                btnStart.Enabled = false;
                lblLastStatus.Text = "Processo de configuração finalizado";
                pctLastStatus.Image = global::CyraRel.Properties.Resources.confirm_16x16;


                // A non-default port gets an extra notice naming the port actually used.
                if(UtilsConfiguration.ServicePort != this.appGlobalConfiguration.SERVICE_DEFAULT_PORT)
                    UtilsDesktop.ShowMessageBoxInformation(this, string.Format("Processo de configuração finalizado com sucesso, porém foi utilizada uma porta TCP alternativa ({0}) ao invés da padrão.\r\n\r\nPara finalizar o processo, depois de reiniciar o aplicativo, acesse o ERP com o seu usuário, na área de Configurações, submenu Fiscal e veja se o site está conseguindo comunicar com o aplicativo.", UtilsConfiguration.ServicePort));
                    
                this.Success = true;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing leaves Success as the last run set it, false if no run succeeded.
            this.Close();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            StartConfiguration();
        }
    }
}
