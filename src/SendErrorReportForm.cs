/*
 * Shows a Windows Forms dialog that collects an installation domain, a contact e-mail and a
 * problem description, then sends them as an error report on a BackgroundWorker. The static
 * ShowDialog sets ErrorMode, UserMessage and SystemMessage before the form is shown, and Load
 * fills the fields from saved configuration and picks the focused box. The send button runs
 * SendError, which validates the input, disables the controls and starts the worker. DoWork
 * reports status through a single SendErrorReportParam that ProgressChanged writes to lblStatus.
 * RunWorkerCompleted either shows the error and re-enables the controls, or calls Log.Clear and
 * closes the form.
 */
using CyraRel.Models;
using CyraRel.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CyraRel
{
    public class SendErrorReportForm : Form
    {
        private GroupBox pnlButtons;
        private Button btnSendReport;
        private Button btnClose;
        private TextBox txtMessage;
        private Label label1;
        private Label lblStatus;
        private Label label3;
        private TextBox txtDomain;
        private Label label4;
        private Label label2;
        private TextBox txtContactEmail;
        private Label label5;

        public string UserMessage { get; set; }
        public string SystemMessage { get; set; }
        /// <summary>
        /// When true, SendError accepts an empty problem description.
        /// </summary>
        public bool ErrorMode { get; set; }

        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        private IContainer components = null;

        /// <summary>
        /// The properties are set before ShowDialog because Load runs only when the form is shown,
        /// and it copies UserMessage into txtMessage then.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, bool errorMode, string userMessage, string systemMessage)
        {
            SendErrorReportForm f = new SendErrorReportForm();
            f.ErrorMode = errorMode;
            f.UserMessage = userMessage;
            f.SystemMessage = systemMessage;

            return f.ShowDialog(owner);
        }

        public SendErrorReportForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;

            // label2 sits before txtDomain and label4 after it, so the typed domain reads as the
            // middle part of an https address.
            label4.Text = "." + appGlobalConfiguration.ERP_DOMAIN;
        }

        private void SendErrorReportForm_Load(object sender, EventArgs e)
        {
            txtDomain.Text = UtilsConfiguration.InstallationDomain;
            // A domain already saved in configuration is locked. The box stays editable only when
            // none is saved.
            if (!string.IsNullOrEmpty(UtilsConfiguration.InstallationDomain)) txtDomain.ReadOnly = true;
            txtContactEmail.Text = UtilsConfiguration.ContactEmail;            
            lblStatus.Text = string.Empty;
            txtMessage.Text = UserMessage;
            // With a debugger attached, the user message is replaced by a fixed text.
            if (System.Diagnostics.Debugger.IsAttached) txtMessage.Text = "Teste RalsaZo";
            try
            {
                // Focus goes to the first empty box in order: domain, then e-mail, otherwise the
                // message. Any failure while setting ActiveControl is swallowed.
                if (string.IsNullOrEmpty(txtDomain.Text)) this.ActiveControl = txtDomain;
                else if (string.IsNullOrEmpty(txtContactEmail.Text)) this.ActiveControl = txtContactEmail;
                else this.ActiveControl = txtMessage;
            }
            catch (Exception) { }
        }

        private void SendError()
        {
            try
            {                
                //DOMAIN                
                string msg;
                // The domain is trimmed and lower-cased before validation. For example, " MyCo "
                // becomes "myco", and this normalized value is what goes into ContactDomain.
                string domain = txtDomain.Text.Trim().ToLower();
                if (string.IsNullOrEmpty(domain))
                {
                    UtilsDesktop.ShowMessageBoxAlert(this, "Por favor, informe o nome da sua instalação");
                    txtDomain.Focus();
                    return;
                }
                else if(!UtilsDesktop.CheckInstallDomainIsValid(domain, out msg))
                {
                    // msg is filled by CheckInstallDomainIsValid with the reason for rejection,
                    // and that reason is shown as is.
                    UtilsDesktop.ShowMessageBoxAlert(this, msg);
                    txtDomain.Focus();
                    return;
                }
                //contactEmail
                string contactEmail = txtContactEmail.Text.Trim().ToLower();
                if (string.IsNullOrEmpty(contactEmail))
                {
                    UtilsDesktop.ShowMessageBoxAlert(this, "Por favor, informe um e-mail para contato");
                    txtContactEmail.Focus();
                    return;
                }
                if (!ErrorMode)
                {
                    // The description is required only outside ErrorMode. In ErrorMode the report
                    // can rely on SystemMessage.
                    if (string.IsNullOrEmpty(txtMessage.Text))
                    {
                        UtilsDesktop.ShowMessageBoxAlert(this, "Por favor, descreva o problema");
                        txtMessage.Focus();
                        return;
                    }
                }
                UtilsConfiguration.ContactEmail = txtContactEmail.Text;
                lblStatus.Text = "Iniciando...";
                // The buttons and the message box are disabled so a second send or a close can't
                // start while the worker runs. Refresh paints the status before the worker starts.
                btnSendReport.Enabled = false;
                txtMessage.Enabled = false;
                btnClose.Enabled = false;
                this.Refresh();
                //
                // executa tarefa em background
                //
                ErrorReportInfo ri = new ErrorReportInfo()
                {
                    SystemMessage = SystemMessage,
                    UserMessage = txtMessage.Text,
                    ContactEmail = contactEmail,
                    ContactDomain = domain,
                    Log = null
                };

                // This single object is passed to DoWork and handed back as UserState in each
                // progress report and as the result, so the worker thread and the UI handlers all
                // work on the same instance.
                SendErrorReportParam p = new SendErrorReportParam()
                {
                    ErrorReportInfo = ri,
                    StatusMessage = "Iniciando..."
                };

                // A new worker is created for each send, and its handlers run on the form because
                // it is started from the UI thread.
                BackgroundWorker sendErrorReportWorker = new BackgroundWorker();

                sendErrorReportWorker.DoWork += new DoWorkEventHandler(sendErrorReportWorker_DoWork);
                sendErrorReportWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(sendErrorReportWorker_RunWorkerCompleted);
                sendErrorReportWorker.ProgressChanged += new ProgressChangedEventHandler(sendErrorReportWorker_ProgressChanged);

                sendErrorReportWorker.WorkerReportsProgress = true;
                sendErrorReportWorker.WorkerSupportsCancellation = true;

                sendErrorReportWorker.RunWorkerAsync(p);
            }
            catch (Exception ex)
            {
                // If starting the send fails, the status is cleared and the controls are
                // re-enabled so the user can try again.
                UtilsDesktop.ShowMessageBoxError(this, "Erro ao iniciar o processo de envio de relatório de erro. Por favor envie o problema por e-mail para: " + appGlobalConfiguration.SUPPORT_EMAIL, ex, System.Reflection.MethodBase.GetCurrentMethod(), null);
                lblStatus.Text = string.Empty;
                txtMessage.Enabled = true;
                btnSendReport.Enabled = true;
                btnClose.Enabled = true;
            }
        }

        /// <summary>
        /// Success stays null until DoWork sets it. RunWorkerCompleted treats only false as a
        /// failure.
        /// </summary>
        class SendErrorReportParam
        {
            public string StatusMessage { get; set; }
            public bool? Success { get; set; }
            public string ErrorMessage { get; set; }
            public ErrorReportInfo ErrorReportInfo { get; set; }
        }

        private void sendErrorReportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            SendErrorReportParam param = e.Argument as SendErrorReportParam;
            // stepAtual counts reported steps against a total of 3. The retry path adds one extra
            // step, so after a successful retry the final report passes 4 and 3 to
            // CalculateProgress.
            int stepAtual = 0;
            int totalSteps = 3;
            try
            {
                stepAtual++;
                param.StatusMessage = $"Coletando o log de erros...";
                worker.ReportProgress(UtilsDesktop.CalculateProgress(stepAtual, totalSteps), param);
                // This step only reports status and waits 500 ms. Log is null in the report info
                // built by SendError.
                System.Threading.Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                param.StatusMessage = $"Erro ao coletar o log";
                param.ErrorMessage = $"Erro ao coletar o log de erros: {ex.Message}";
                param.Success = false;
                worker.ReportProgress(UtilsDesktop.CalculateProgress(stepAtual, totalSteps), param);
                e.Result = param;
                return;
            }
            try
            {
                stepAtual++;
                param.StatusMessage = $"Enviando o log de erros...";
                worker.ReportProgress(UtilsDesktop.CalculateProgress(stepAtual, totalSteps), param);
                // A failure here is logged, and the send is tried once more inside the catch.
                Utils.Log.SendErrorReportWebApi(param.ErrorReportInfo);
            }
            catch (Exception ex)
            {
                Utils.Log.WriteError($"Erro no envio do relatório de erro -- tentativa 1/2 -- {ex.Message}", ex, System.Reflection.MethodBase.GetCurrentMethod(), null);
                try
                {
                    // With a debugger attached, the first exception is rethrown straight into the
                    // retry's catch. The second attempt is skipped and the failure is reported
                    // with the first error's message.
                    if (System.Diagnostics.Debugger.IsAttached) throw ex;
                    stepAtual++;
                    param.StatusMessage = $"Enviando o log de erros, tentativa 2/2...";
                    worker.ReportProgress(UtilsDesktop.CalculateProgress(stepAtual, totalSteps), param);
                    Utils.Log.SendErrorReportWebApi(param.ErrorReportInfo);
                }
                catch (Exception retryEx)
                {
                    Utils.Log.WriteError($"Erro no envio do relatório de erro -- tentativa 2/2 -- {retryEx.Message}", retryEx, System.Reflection.MethodBase.GetCurrentMethod(), null);
                    param.StatusMessage = $"Erro no envio do log";
                    param.ErrorMessage = $"Erro ao enviar o log de erros: {retryEx.Message}";
                    param.Success = false;
                    worker.ReportProgress(UtilsDesktop.CalculateProgress(stepAtual, totalSteps), param);
                    e.Result = param;
                    return;
                }
            }
            // This point is reached only when the first or the second send returned without
            // throwing.
            stepAtual++;
            param.StatusMessage = "Finalizado";
            param.Success = true;
            worker.ReportProgress(UtilsDesktop.CalculateProgress(stepAtual, totalSteps), param);
            e.Result = param;
        }

        void sendErrorReportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. Because the worker keeps changing the same param, the label
            // shows whatever StatusMessage holds when this handler runs.
            SendErrorReportParam param = e.UserState as SendErrorReportParam;
            lblStatus.Text = param.StatusMessage;
            this.Refresh();
        }

        private void sendErrorReportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is read only when Error is null, because reading Result after DoWork threw
            // raises an exception.
            SendErrorReportParam param = e.Error == null ? e.Result as SendErrorReportParam : null;
            // This branch fails when an exception escaped DoWork, the result is missing, or
            // Success is false. A null Success falls through to the success branch.
            if (e.Error != null || param == null || param.Success == false)
            {
                string errorMsg = "Erro inesperado.";
                // The message shown prefers the escaped exception's message, then
                // param.ErrorMessage, and otherwise the generic text.
                if (e.Error != null) errorMsg = e.Error.Message;
                else if (!string.IsNullOrEmpty(param.ErrorMessage)) errorMsg = param.ErrorMessage;
                UtilsDesktop.ShowMessageBoxError(this, "Erro no envio do Relatório de Erros. Por favor envie o problema por e-mail para: " + appGlobalConfiguration.SUPPORT_EMAIL + Environment.NewLine + errorMsg, e.Error, System.Reflection.MethodBase.GetCurrentMethod(), null);
                lblStatus.Text = string.Empty;
                txtMessage.Enabled = true;
                btnSendReport.Enabled = true;
                btnClose.Enabled = true;
            }
            else
            {
                //Limpa o log para que sejam enviados apenas os logs dos erros seguintes
                Utils.Log.Clear(false);
                lblStatus.Text = string.Empty;
                UtilsDesktop.ShowMessageBoxInformation(this, "Relatório de erros enviado com sucesso.");
                // Close is reached only after a successful send. Every failure path keeps the form
                // open with its controls re-enabled.
                this.Close();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Cancel is set explicitly so the static ShowDialog returns it to the caller.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnSendReport_Click(object sender, EventArgs e)
        {
            SendError();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Tab order runs through the domain box (2), the e-mail box (5) and the
        /// message box (7), then into pnlButtons (8), where send comes before close. pnlButtons is
        /// docked to the bottom and the message box is anchored on all sides, so only the message
        /// box grows when the form is resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtons = new GroupBox();
            this.lblStatus = new Label();
            this.btnSendReport = new Button();
            this.btnClose = new Button();
            this.txtMessage = new TextBox();
            this.label1 = new Label();
            this.label3 = new Label();
            this.txtDomain = new TextBox();
            this.label4 = new Label();
            this.label2 = new Label();
            this.txtContactEmail = new TextBox();
            this.label5 = new Label();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.lblStatus);
            this.pnlButtons.Controls.Add(this.btnSendReport);
            this.pnlButtons.Controls.Add(this.btnClose);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new Point(0, 258);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(546, 53);
            this.pnlButtons.TabIndex = 8;
            this.pnlButtons.TabStop = false;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new Point(12, 24);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(41, 13);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "[status]";
            // 
            // btnSendReport
            // 
            this.btnSendReport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSendReport.Image = Resources.report_error_16x16;
            this.btnSendReport.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnSendReport.Location = new Point(345, 15);
            this.btnSendReport.Name = "btnSendReport";
            this.btnSendReport.Size = new Size(83, 28);
            this.btnSendReport.TabIndex = 1;
            this.btnSendReport.Text = "Enviar";
            this.btnSendReport.UseVisualStyleBackColor = true;
            this.btnSendReport.Click += new EventHandler(this.btnSendReport_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Image = Resources.close_16x16;
            this.btnClose.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnClose.Location = new Point(434, 15);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(99, 28);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Fechar";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtMessage.Location = new Point(12, 105);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ScrollBars = ScrollBars.Vertical;
            this.txtMessage.Size = new Size(521, 146);
            this.txtMessage.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 89);
            this.label1.Name = "label1";
            this.label1.Size = new Size(206, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Descreva o problema que está ocorrendo:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(9, 20);
            this.label3.Name = "label3";
            this.label3.Size = new Size(124, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Nome da sua instalação:";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new Point(209, 17);
            this.txtDomain.MaxLength = 100;
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new Size(200, 20);
            this.txtDomain.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Arial", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(412, 19);
            this.label4.Name = "label4";
            this.label4.Size = new Size(75, 16);
            this.label4.TabIndex = 3;
            this.label4.Text = "{DOMAIN}";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Arial", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(152, 20);
            this.label2.Name = "label2";
            this.label2.Size = new Size(56, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "https://";
            // 
            // txtContactEmail
            // 
            this.txtContactEmail.Location = new Point(155, 52);
            this.txtContactEmail.MaxLength = 100;
            this.txtContactEmail.Name = "txtContactEmail";
            this.txtContactEmail.Size = new Size(254, 20);
            this.txtContactEmail.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 55);
            this.label5.Name = "label5";
            this.label5.Size = new Size(101, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "E-mail para contato:";
            // 
            // SendErrorReportForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(546, 311);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtContactEmail);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.pnlButtons);
            this.Name = "SendErrorReportForm";
            this.Text = "Enviar relatório de Erros";
            this.Load += new EventHandler(this.SendErrorReportForm_Load);
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
