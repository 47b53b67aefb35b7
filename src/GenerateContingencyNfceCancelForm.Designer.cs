using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyraRel.Utils;
using Newtonsoft.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;
using CyraRel.Models;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using CyraRel.Models.Security.Certificates;
using CyraRel.Service;

namespace CyraRel
{
    public class GenerateContingencyNfceCancelForm : Form
    {
        private System.Windows.Forms.Label label2;
        private Label lblNfeType;
        private Label label1;
        private Label lblName;
        private PictureBox pictureBox2;
        private GroupBox pnlSelectedCertificate;
        private RequestInvoice requestInvoice { get; set; }
        private ResponseInvoice responseInvoice { get; set; }
        private Panel panel1;
        private GroupBox pnlCertificate;
        private RadioButton radTypeA3;
        private Button btnSelectCertificate;
        private RadioButton radTypeA1;
        private ProgressBar pBarStatus;
        private Label lblStatus;
        private Button btnAction;
        private Button btnCancel;
        private GroupBox pnlButtons;
        private CyraRel.Models.AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        private PictureBox pictureAppLogo;

        private RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public GenerateContingencyNfceCancelForm()
        {
            InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = this.appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = this.appGlobalConfiguration.APP_LOGO_BIG;

            this.StartPosition = FormStartPosition.CenterScreen;

            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;
            this.pBarStatus.Minimum = 0;
            this.pBarStatus.Maximum = 100;
        }

        public static DialogResult ShowDialog(IWin32Window owner, RequestInvoice requestInvoice, out ResponseInvoice responseInvoice)
        {
            var frm = new GenerateContingencyNfceCancelForm();
            frm.requestInvoice = requestInvoice;

            frm.responseInvoice = new ResponseInvoice(System.Net.HttpStatusCode.BadRequest, "Processo cancelado.");

            //Colocando foco na tela
            frm.Focus();

            //Mostrando tela
            var dr = frm.ShowDialog(owner);

            responseInvoice = frm.responseInvoice;
            frm.Dispose();

            return dr;
        }

        private void GenerateContingencyNfceCancelForm_Load(object sender, EventArgs e)
        {
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            #region Validações

            if (requestInvoice == null)
            {
                responseInvoice = new ResponseInvoice(System.Net.HttpStatusCode.BadRequest, "Requisição não informada!");

                UtilsDesktop.ShowCriticalError(this, "Requisição não informada!", null, System.Reflection.MethodBase.GetCurrentMethod(), null);

                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();

                return;
            }

            this.lblNfeType.Text = "NFC-e (Nota Fiscal Consumidor)";

            // Configurando habilitação no programa caso não esteja
            if (!UtilsConfiguration.NFceOfflineEnabled)
            {
                if (UtilsDesktop.ShowQuestionOKCancel(this, "A emissão de NFC-e no modo offline não está habilitada, deseja configura-la?"))
                    CyraRel.ConfigForm.ShowDialog(this, CyraRel.ConfigForm.Modes.Normal);
            }

            if (!UtilsConfiguration.NFceOfflineEnabled ||
                (UtilsConfiguration.NfceOfflineNumber == 0 || UtilsConfiguration.NfceOfflineSerie == 0))
            {
                responseInvoice = new ResponseInvoice(System.Net.HttpStatusCode.BadRequest, "A emissão de NFC-e não está configurada no " + this.appGlobalConfiguration.APPLICATION_TITLE + ", o processo foi cancelado");

                UtilsDesktop.ShowMessageBoxError(this, "A emissão de NFC-e não está configurada corretamente, o processo será cancelado", null, System.Reflection.MethodBase.GetCurrentMethod(), null);

                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();

                return;
            }

            var nfceOfflineCertificatePath = UtilsConfiguration.NfceOfflineCertificatePath;
            var nfceOfflineCertificatePassword = UtilsConfiguration.NfceOfflineCertificatePassword;

            if (nfceOfflineCertificatePath != null)
            {
                if (!File.Exists(nfceOfflineCertificatePath))
                    return;

                this.selectedCertificate = new CyraRel.Models.Security.Certificates.PKCS12Certificate(new X509Certificate2(nfceOfflineCertificatePath, nfceOfflineCertificatePassword), nfceOfflineCertificatePassword, nfceOfflineCertificatePath);
                radTypeA1.Checked = true;
                this.btnCancel.Visible = true;
                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;
                var cInfo = new CyraRel.Models.CertificateInfo(this.selectedCertificate.X509Certificate);
                lblName.Text = cInfo.ShortName;

                DoAction();
            }

            #endregion
        }

        private void SelectCertificate()
        {
            this.btnCancel.Visible = false;
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;
            this.lblStatus.Text = string.Empty;
            this.selectedCertificate = null;

            try
            {
                this.selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CyraRel.Models.CertificateTypeEnum.A3 : CyraRel.Models.CertificateTypeEnum.A1, false);

                if (this.selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;

                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, System.Reflection.MethodBase.GetCurrentMethod(), null);
                    return;
                }

                this.btnCancel.Visible = true;
                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;
                var cInfo = new CyraRel.Models.CertificateInfo(this.selectedCertificate.X509Certificate);
                lblName.Text = cInfo.ShortName;
            }
            catch (Exception ex)
            {
                this.selectedCertificate = null;

                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, System.Reflection.MethodBase.GetCurrentMethod(), null);
                return;
            }
        }

        private void DoAction()
        {
            // antes da ação
            this.BeforeAction();

            try
            {
                using (BackgroundWorker workerGenerateContingencyNfceCancel = new BackgroundWorker())
                {
                    workerGenerateContingencyNfceCancel.WorkerReportsProgress = true;
                    workerGenerateContingencyNfceCancel.ProgressChanged += new ProgressChangedEventHandler(this.workerGenerateContingencyNfceCancel_ProgressChanged);
                    workerGenerateContingencyNfceCancel.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.workerGenerateContingencyNfceCancel_RunWorkerCompleted);
                    workerGenerateContingencyNfceCancel.DoWork += new DoWorkEventHandler(this.workerGenerateContingencyNfceCancel_DoWork);

                    //Inicia a thread
                    workerGenerateContingencyNfceCancel.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod(), null);

                // após a ação
                this.AfterAction(false);
            }
        }

        private void BeforeAction()
        {
            this.lblStatus.Text = "Inicializando...";
            this.pnlCertificate.Enabled = false;
            this.btnAction.Enabled = false;
            this.btnCancel.Enabled = false;
            this.pBarStatus.Value = 0;
            this.pBarStatus.Visible = true;
        }

        private void AfterAction(bool success)
        {
            if (!success)
            {
                this.lblStatus.Text = string.Empty;
                this.pnlCertificate.Enabled = true;
                this.btnAction.Enabled = true;
                this.btnCancel.Enabled = true;
                this.pBarStatus.Visible = false;
            }
        }

        private void workerGenerateContingencyNfceCancel_DoWork(object sender, DoWorkEventArgs e)
        {
            var backgroundWorker = (BackgroundWorker)sender;

            if (selectedCertificate == null)
                throw new InvalidOperationException("Certificado não selecionado");

            // O evento de cancelamento é assinado com o certificado selecionado, sem envio à SEFAZ
            requestInvoice.certificate = selectedCertificate;

            var soapClient = ErpFactory.CreateSoapClient();
            var providerService = ErpFactory.CreateProviderService(soapClient);
            var invoiceIssuerClient = ErpFactory.CreateInvoiceIssuer(providerService);

            var response = invoiceIssuerClient.GenerateContingencyCancel(requestInvoice).GetAwaiter().GetResult();
            backgroundWorker.ReportProgress(100, "Finalizado");
            e.Result = response;
        }

        private void workerGenerateContingencyNfceCancel_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = e.UserState?.ToString(); // mensagem
        }

        private void workerGenerateContingencyNfceCancel_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro de geração da nota em modo offline: {0}", e.Error.Message), e.Error, System.Reflection.MethodBase.GetCurrentMethod(), null);
                this.AfterAction(false);
                return;
            }

            var ret = (ResponseInvoice)e.Result;

            this.AfterAction(ret.success);

            this.responseInvoice = ret; //Atribuindo resposta

            this.DialogResult = DialogResult.OK;

            this.Close();
        }

        private void OnLog(System.Reflection.MethodBase method, string message, string details)
        {
            Utils.Log.WriteInformation(message, method, details);
        }

        private void Cancel()
        {
            responseInvoice = new ResponseInvoice(System.Net.HttpStatusCode.BadRequest, "Processo cancelado.");
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #region Components

        private void btnAction_Click(object sender, EventArgs e)
        {
            DoAction();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void btnSelectCertificate_Click(object sender, EventArgs e)
        {
            SelectCertificate();
        }
        #endregion

        #region Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.lblNfeType = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pnlSelectedCertificate = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlCertificate = new System.Windows.Forms.GroupBox();
            this.radTypeA3 = new System.Windows.Forms.RadioButton();
            this.btnSelectCertificate = new System.Windows.Forms.Button();
            this.radTypeA1 = new System.Windows.Forms.RadioButton();
            this.pBarStatus = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnAction = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlButtons = new System.Windows.Forms.GroupBox();
            this.pictureAppLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.pnlSelectedCertificate.SuspendLayout();
            this.pnlCertificate.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAppLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(226, 14);
            this.label2.TabIndex = 20;
            this.label2.Text = "Emissor de Nota Fiscal Eletrônica";
            // 
            // lblNfeType
            // 
            this.lblNfeType.AutoSize = true;
            this.lblNfeType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNfeType.Location = new System.Drawing.Point(90, 91);
            this.lblNfeType.Name = "lblNfeType";
            this.lblNfeType.Size = new System.Drawing.Size(41, 13);
            this.lblNfeType.TabIndex = 17;
            this.lblNfeType.Text = "label2";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Tipo de Nota:";
            // 
            // lblName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblName.Location = new System.Drawing.Point(53, 18);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(369, 44);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "[name]";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::CyraRel.Properties.Resources.certificate_32x32;
            this.pictureBox2.Location = new System.Drawing.Point(6, 19);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(39, 32);
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // pnlSelectedCertificate
            // 
            this.pnlSelectedCertificate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSelectedCertificate.Controls.Add(this.lblName);
            this.pnlSelectedCertificate.Controls.Add(this.pictureBox2);
            this.pnlSelectedCertificate.Location = new System.Drawing.Point(24, 107);
            this.pnlSelectedCertificate.Name = "pnlSelectedCertificate";
            this.pnlSelectedCertificate.Size = new System.Drawing.Size(428, 66);
            this.pnlSelectedCertificate.TabIndex = 8;
            this.pnlSelectedCertificate.TabStop = false;
            this.pnlSelectedCertificate.Text = "Certificado";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.DarkGray;
            this.panel1.Location = new System.Drawing.Point(0, 66);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(500, 2);
            this.panel1.TabIndex = 19;
            // 
            // pnlCertificate
            // 
            this.pnlCertificate.Controls.Add(this.pnlSelectedCertificate);
            this.pnlCertificate.Controls.Add(this.radTypeA3);
            this.pnlCertificate.Controls.Add(this.btnSelectCertificate);
            this.pnlCertificate.Controls.Add(this.radTypeA1);
            this.pnlCertificate.Location = new System.Drawing.Point(15, 125);
            this.pnlCertificate.Name = "pnlCertificate";
            this.pnlCertificate.Size = new System.Drawing.Size(472, 192);
            this.pnlCertificate.TabIndex = 15;
            this.pnlCertificate.TabStop = false;
            this.pnlCertificate.Text = "Tipo de certificado";
            // 
            // radTypeA3
            // 
            this.radTypeA3.AutoSize = true;
            this.radTypeA3.Checked = true;
            this.radTypeA3.Location = new System.Drawing.Point(24, 31);
            this.radTypeA3.Name = "radTypeA3";
            this.radTypeA3.Size = new System.Drawing.Size(78, 17);
            this.radTypeA3.TabIndex = 7;
            this.radTypeA3.TabStop = true;
            this.radTypeA3.Text = "A3 (Token)";
            this.radTypeA3.UseVisualStyleBackColor = true;
            // 
            // btnSelectCertificate
            // 
            this.btnSelectCertificate.Location = new System.Drawing.Point(156, 56);
            this.btnSelectCertificate.Name = "btnSelectCertificate";
            this.btnSelectCertificate.Size = new System.Drawing.Size(142, 34);
            this.btnSelectCertificate.TabIndex = 6;
            this.btnSelectCertificate.Text = "Selecionar certificado...";
            this.btnSelectCertificate.UseVisualStyleBackColor = true;
            this.btnSelectCertificate.Click += new System.EventHandler(this.btnSelectCertificate_Click);
            // 
            // radTypeA1
            // 
            this.radTypeA1.AutoSize = true;
            this.radTypeA1.Location = new System.Drawing.Point(24, 65);
            this.radTypeA1.Name = "radTypeA1";
            this.radTypeA1.Size = new System.Drawing.Size(83, 17);
            this.radTypeA1.TabIndex = 7;
            this.radTypeA1.Text = "A1 (Arquivo)";
            this.radTypeA1.UseVisualStyleBackColor = true;
            // 
            // pBarStatus
            // 
            this.pBarStatus.Location = new System.Drawing.Point(15, 33);
            this.pBarStatus.Name = "pBarStatus";
            this.pBarStatus.Size = new System.Drawing.Size(211, 11);
            this.pBarStatus.TabIndex = 3;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.Location = new System.Drawing.Point(12, 14);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(255, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "[status]";
            // 
            // btnAction
            // 
            this.btnAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAction.Image = global::CyraRel.Properties.Resources.confirm_16x16;
            this.btnAction.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAction.Location = new System.Drawing.Point(273, 15);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(109, 28);
            this.btnAction.TabIndex = 1;
            this.btnAction.Text = "Cancelar nota";
            this.btnAction.UseVisualStyleBackColor = true;
            this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Image = global::CyraRel.Properties.Resources.cancel_16x16;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(388, 15);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(99, 28);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.pBarStatus);
            this.pnlButtons.Controls.Add(this.lblStatus);
            this.pnlButtons.Controls.Add(this.btnAction);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 330);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(500, 53);
            this.pnlButtons.TabIndex = 14;
            this.pnlButtons.TabStop = false;
            // 
            // pictureAppLogo
            // 
            this.pictureAppLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
            this.pictureAppLogo.Image = global::CyraRel.Properties.Resources.placeholder_130x60;
            this.pictureAppLogo.Location = new System.Drawing.Point(365, 3);
            this.pictureAppLogo.Name = "pictureAppLogo";
            this.pictureAppLogo.Size = new System.Drawing.Size(130, 60);
            this.pictureAppLogo.TabIndex = 22;
            this.pictureAppLogo.TabStop = false;
            // 
            // GenerateContingencyNfceCancelForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(500, 383);
            this.ControlBox = false;
            this.Controls.Add(this.pictureAppLogo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblNfeType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlCertificate);
            this.Controls.Add(this.pnlButtons);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GenerateContingencyNfceCancelForm";
            this.Text = "Cancelamento de NFCe em contingência";
            this.Load += new System.EventHandler(this.GenerateContingencyNfceCancelForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.pnlSelectedCertificate.ResumeLayout(false);
            this.pnlCertificate.ResumeLayout(false);
            this.pnlCertificate.PerformLayout();
            this.pnlButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureAppLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
