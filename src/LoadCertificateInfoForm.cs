/*
 * A modal dialog lets the user pick an A1 or A3 certificate, then reads a value the code calls
 * cnpj from it and returns that value in a LoadCertificateInfoResponse. The static ShowDialog
 * creates the form and presets a cancelled response. The select button stores the chosen
 * certificate and reveals the action button. The action button runs a BackgroundWorker whose
 * DoWork looks for the value first in the subject text, then in the subject alternative name,
 * checks it, and fills the shared ServiceResponse. RunWorkerCompleted then closes the dialog with
 * OK, or shows the error and re-enables the controls.
 */
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Library;
using RalsaZo.Models.Fiscal;
using CyraRel.Models;
using System;
using System.ComponentModel;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace CyraRel
{
    public class LoadCertificateInfoForm : Form
    {
        private GroupBox pnlButtons;
        private Button btnAction;
        private Button btnCancel;
        private Button btnSelectCertificate;
        private RadioButton radTypeA3;
        private RadioButton radTypeA1;
        private GroupBox pnlCertificate;
        private Panel panel1;
        private Label lblStatus;
        private Label label2;
        private ProgressBar pBarStatus;
        private GroupBox pnlSelectedCertificate;
        private Label lblName;
        private PictureBox pictureBox2;
        private PictureBox pictureAppLogo;

        private BaseRequest ServiceRequest { get; set; }
        /// <summary>
        /// Shared result object: set to a cancelled response by ShowDialog and Cancel, filled in by
        /// the worker, and read by ShowDialog once the dialog has closed.
        /// </summary>
        private LoadCertificateInfoResponse ServiceResponse { get; set; }
        private InvoiceBasicInfo invoiceBasicInfo { get; set; }
        private string invoiceData { get; set; }
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Set by SelectCertificate and read by workerSend_DoWork; it is null until a selection
        /// succeeds.
        /// </summary>
        private ICertificate selectedCertificate = null;

        private System.ComponentModel.IContainer components = null;

        public LoadCertificateInfoForm()
        {
            this.InitializeComponent();

            // These assignments must come after InitializeComponent, which otherwise would
            // overwrite them with the designer's title and placeholder logo.
            this.Text = this.appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = this.appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = this.appGlobalConfiguration.APP_LOGO_BIG;

            this.StartPosition = FormStartPosition.CenterScreen;
            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;
        }

        /// <summary>
        /// Any close other than a successful run leaves the preset response, which has success
        /// false and the message "Processo cancelado". The response is copied out before the form
        /// is disposed.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, BaseRequest serviceRequest, out LoadCertificateInfoResponse serviceResponse)
        {
            LoadCertificateInfoForm form = new LoadCertificateInfoForm();
            form.ServiceRequest = serviceRequest;
            form.ServiceResponse = new LoadCertificateInfoResponse(new BaseResponse(false, "Processo cancelado"));

            form.Focus();
            DialogResult dialogResult = form.ShowDialog(owner);

            serviceResponse = form.ServiceResponse;
            form.Dispose();
            return dialogResult;
        }

        #region Métodos de evento

        /// <summary>
        /// The action button and the certificate panel stay hidden until SelectCertificate has a
        /// certificate to show.
        /// </summary>
        private void SendForm_Load(object sender, EventArgs e)
        {
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            StringBuilder sbInvalidParameters = new StringBuilder();

            if (sbInvalidParameters.Length > 0)
            {
                sbInvalidParameters.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                this.ServiceResponse = new LoadCertificateInfoResponse(new BaseResponse(false, sbInvalidParameters.ToString()));
                UtilsDesktop.ShowCriticalError(this, sbInvalidParameters.ToString(), null, System.Reflection.MethodBase.GetCurrentMethod());
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        #region SelectCertificate

        /// <summary>
        /// Cancel is hidden while the picker is open, and each branch below shows it again. A
        /// failed or empty selection clears selectedCertificate, so the action button cannot act on
        /// an earlier choice.
        /// </summary>
        private void SelectCertificate()
        {
            this.btnCancel.Visible = false;
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;
            this.lblStatus.Text = string.Empty;
            this.selectedCertificate = null;

            try
            {
                // A3 is used while radTypeA3 is checked, which it is by default; any other state
                // means A1.
                CertificateTypeEnum certificateType = (this.radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1);
                this.selectedCertificate = UtilsDesktop.SelectCertificate(this, certificateType, false);

                if (this.selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;

                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, System.Reflection.MethodBase.GetCurrentMethod());
                }
                else
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = true;
                    this.pnlSelectedCertificate.Visible = true;
                    this.lblStatus.Text = string.Empty;

                    CertificateInfo certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                    this.lblName.Text = certificateInfo.ShortName;
                }
            }
            catch (Exception ex)
            {
                this.selectedCertificate = null;
                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        #endregion

        #region Ações

        #region DoAction

        /// <summary>
        /// RunWorkerAsync returns at once, so this catch only sees failures to start the worker.
        /// Exceptions thrown inside DoWork arrive later as e.Error in
        /// workerSend_RunWorkerCompleted.
        /// </summary>
        private void DoAction()
        {
            this.BeforeAction();

            try
            {
                using (BackgroundWorker workerSend = new BackgroundWorker())
                {
                    workerSend.WorkerReportsProgress = true;
                    workerSend.ProgressChanged += new ProgressChangedEventHandler(this.workerSend_ProgressChanged);
                    workerSend.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.workerSend_RunWorkerCompleted);
                    workerSend.DoWork += new DoWorkEventHandler(this.workerSend_DoWork);

                    workerSend.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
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

        /// <summary>
        /// Only a failure unlocks the controls. On success they stay disabled because the dialog is
        /// closing.
        /// </summary>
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

        #endregion

        #region worker ( BackgroundWorker )

        /// <summary>
        /// Any exception thrown here, including the validation one below, ends the work and is
        /// delivered to workerSend_RunWorkerCompleted instead of reaching the UI directly.
        /// </summary>
        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // The null check applies only while pnlCertificate is visible.
            if (this.pnlCertificate.Visible)
                if (this.selectedCertificate == null) throw new InvalidOperationException("Certificado não selecionado");

            worker.ReportProgress(10, "Iniciando processo de carregamento do certificado. NÃO FECHE ESTÁ JANELA.");

            X509Certificate2 x509Certificate = selectedCertificate.X509Certificate;

            // Takes the first comma-separated subject part that contains "OU", or a single space
            // when there is none, so the later Contains and the message always have a string.
            string ou = x509Certificate.Subject.Split(',').Where(x => x.Contains("OU")).FirstOrDefault() ?? " ";
            string subject = x509Certificate.Subject;

            string cnpj = string.Empty;
            // When the subject text holds this OID, the value follows it after one separator
            // character.
            string cnpjOID = "2.16.76.1.3.3";
            if (subject.Contains(cnpjOID))
            {
                // Worked example: for the text "2.16.76.1.3.3=123, CN=X", start skips the OID plus
                // the "=" and lands on "1", end is the next comma, and Substring yields "123".
                int startPosition = subject.IndexOf(cnpjOID) + cnpjOID.Length + 1;
                int endPosition = subject.IndexOf(",", startPosition);
                cnpj = subject.Substring(startPosition, endPosition - startPosition);
            }

            if (String.IsNullOrEmpty(cnpj))
            {
                foreach (var item in x509Certificate.Extensions)
                {

                    if (item.Oid.Value == "2.5.29.17")
                    {
                        // The other-name value is read from the extension's DER bytes, since
                        // the text of AsnEncodedData.Format differs between platforms. Only
                        // printable ASCII (32 to 126) is kept.
                        byte[] value = GetOtherNameValue(item.RawData, cnpjOID);
                        if (value != null)
                        {
                            var c = value.Where(x => x >= 32 && x <= 126).ToArray();
                            cnpj = Encoding.ASCII.GetString(c);
                        }
                    }
                }
            }

            // The value is accepted only if its digits alone pass Validation.IsCnpj and the OU
            // part does not contain "PF". Otherwise the thrown message names the OU.
            if (!Validation.IsCnpj(RalsaZo.Library.Text.GetNumericCharacters(cnpj)) || ou.Contains("PF"))
            {
                throw new Exception($"{ou} Não é valido para abertura de conta");
            }

            // This changes the same response object that ShowDialog created. It is also passed as
            // e.Result, which the completion handler casts back.
            ServiceResponse.certificateCnpj = cnpj;
            this.ServiceResponse.success = true;
            this.ServiceResponse.message = "Processo finalizado.";

            worker.ReportProgress(100, "Finalizado");
            e.Result = this.ServiceResponse;
        }

        /// <summary>
        /// Value of the otherName with the given OID in a subject alternative name (GeneralNames:
        /// SEQUENCE of [0] { OID, [0] { string } }), or null when there is none.
        /// </summary>
        private static byte[] GetOtherNameValue(byte[] subjectAlternativeName, string oid)
        {
            // otherName is the constructed [0] choice of GeneralName, and its value is wrapped in
            // an explicit constructed [0] as well, so the same tag serves both reads.
            var otherNameTag = new Asn1Tag(TagClass.ContextSpecific, 0, true);
            // BER rules also accept DER input. The outer SEQUENCE holds one GeneralName per
            // element, and malformed bytes throw, which the worker's error path reports.
            AsnReader names = new AsnReader(subjectAlternativeName, AsnEncodingRules.BER).ReadSequence();

            while (names.HasData)
            {
                // Other GeneralName choices are skipped whole so the reader stays aligned on the
                // next element.
                if (!names.PeekTag().HasSameClassAndValue(otherNameTag))
                {
                    names.ReadEncodedValue();
                    continue;
                }

                AsnReader otherName = names.ReadSequence(otherNameTag);
                // If the OID does not match, the rest of that otherName is dropped and the loop
                // moves on. On a match, the content bytes of the first value inside the [0]
                // wrapper are returned, without its tag and length.
                if (otherName.ReadObjectIdentifier() == oid)
                    return otherName.ReadSequence(otherNameTag).PeekContentBytes().ToArray();
            }

            return null;
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread, so the controls can be set directly. The
        /// percentage is 10 or 100 as reported by DoWork.
        /// </summary>
        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = (e.UserState == null ? null : e.UserState.ToString());
        }

        /// <summary>
        /// On error the dialog stays open with its controls re-enabled so the user can retry.
        /// Otherwise the worker's response replaces ServiceResponse and the dialog closes with OK.
        /// </summary>
        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, $"Erro no processo de envio: {e.Error.Message}", e.Error, System.Reflection.MethodBase.GetCurrentMethod());
                this.AfterAction(false);
            }
            else
            {
                LoadCertificateInfoResponse serviceResponse = (LoadCertificateInfoResponse)e.Result;
                this.AfterAction(serviceResponse.success);
                this.ServiceResponse = serviceResponse;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        #endregion

        #endregion

        #region Cancel

        /// <summary>
        /// Resets the response so that any partial result is not returned with the Cancel result.
        /// </summary>
        private void Cancel()
        {
            this.ServiceResponse = new LoadCertificateInfoResponse(new BaseResponse(false, "Processo cancelado"));
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion

        #region Buttons

        private void btnAction_Click(object sender, EventArgs e)
        {
            this.DoAction();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Cancel();
        }

        private void btnSelectCertificate_Click(object sender, EventArgs e)
        {
            this.SelectCertificate();
        }


        #endregion
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: radTypeA3 starts checked, Load is wired to SendForm_Load, and
        /// ControlBox is false. With no title-bar close button, the dialog ends through Cancel or a
        /// successful run.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtons = new System.Windows.Forms.GroupBox();
            this.pBarStatus = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnAction = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSelectCertificate = new System.Windows.Forms.Button();
            this.radTypeA3 = new System.Windows.Forms.RadioButton();
            this.radTypeA1 = new System.Windows.Forms.RadioButton();
            this.pnlCertificate = new System.Windows.Forms.GroupBox();
            this.pnlSelectedCertificate = new System.Windows.Forms.GroupBox();
            this.lblName = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureAppLogo = new System.Windows.Forms.PictureBox();
            this.pnlButtons.SuspendLayout();
            this.pnlCertificate.SuspendLayout();
            this.pnlSelectedCertificate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAppLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.pBarStatus);
            this.pnlButtons.Controls.Add(this.lblStatus);
            this.pnlButtons.Controls.Add(this.btnAction);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 318);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(500, 65);
            this.pnlButtons.TabIndex = 5;
            this.pnlButtons.TabStop = false;
            // 
            // pBarStatus
            // 
            this.pBarStatus.Location = new System.Drawing.Point(15, 14);
            this.pBarStatus.Name = "pBarStatus";
            this.pBarStatus.Size = new System.Drawing.Size(211, 11);
            this.pBarStatus.TabIndex = 3;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.Location = new System.Drawing.Point(13, 29);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(213, 28);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "[status]";
            // 
            // btnAction
            // 
            this.btnAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAction.Image = global::CyraRel.Properties.Resources.confirm_16x16;
            this.btnAction.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAction.Location = new System.Drawing.Point(232, 27);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(150, 28);
            this.btnAction.TabIndex = 1;
            this.btnAction.Text = "Carregar Certificado";
            this.btnAction.UseVisualStyleBackColor = true;
            this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Image = global::CyraRel.Properties.Resources.cancel_16x16;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(388, 27);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(99, 28);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSelectCertificate
            // 
            this.btnSelectCertificate.Location = new System.Drawing.Point(156, 73);
            this.btnSelectCertificate.Name = "btnSelectCertificate";
            this.btnSelectCertificate.Size = new System.Drawing.Size(142, 34);
            this.btnSelectCertificate.TabIndex = 6;
            this.btnSelectCertificate.Text = "Selecionar certificado...";
            this.btnSelectCertificate.UseVisualStyleBackColor = true;
            this.btnSelectCertificate.Click += new System.EventHandler(this.btnSelectCertificate_Click);
            // 
            // radTypeA3
            // 
            this.radTypeA3.AutoSize = true;
            this.radTypeA3.Checked = true;
            this.radTypeA3.Location = new System.Drawing.Point(24, 48);
            this.radTypeA3.Name = "radTypeA3";
            this.radTypeA3.Size = new System.Drawing.Size(78, 17);
            this.radTypeA3.TabIndex = 7;
            this.radTypeA3.TabStop = true;
            this.radTypeA3.Text = "A3 (Token)";
            this.radTypeA3.UseVisualStyleBackColor = true;
            // 
            // radTypeA1
            // 
            this.radTypeA1.AutoSize = true;
            this.radTypeA1.Location = new System.Drawing.Point(24, 82);
            this.radTypeA1.Name = "radTypeA1";
            this.radTypeA1.Size = new System.Drawing.Size(83, 17);
            this.radTypeA1.TabIndex = 7;
            this.radTypeA1.Text = "A1 (Arquivo)";
            this.radTypeA1.UseVisualStyleBackColor = true;
            // 
            // pnlCertificate
            // 
            this.pnlCertificate.Controls.Add(this.pnlSelectedCertificate);
            this.pnlCertificate.Controls.Add(this.radTypeA3);
            this.pnlCertificate.Controls.Add(this.btnSelectCertificate);
            this.pnlCertificate.Controls.Add(this.radTypeA1);
            this.pnlCertificate.Location = new System.Drawing.Point(15, 75);
            this.pnlCertificate.Name = "pnlCertificate";
            this.pnlCertificate.Size = new System.Drawing.Size(472, 242);
            this.pnlCertificate.TabIndex = 8;
            this.pnlCertificate.TabStop = false;
            this.pnlCertificate.Text = "Tipo de certificado";
            // 
            // pnlSelectedCertificate
            // 
            this.pnlSelectedCertificate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSelectedCertificate.Controls.Add(this.lblName);
            this.pnlSelectedCertificate.Controls.Add(this.pictureBox2);
            this.pnlSelectedCertificate.Location = new System.Drawing.Point(24, 138);
            this.pnlSelectedCertificate.Name = "pnlSelectedCertificate";
            this.pnlSelectedCertificate.Size = new System.Drawing.Size(428, 79);
            this.pnlSelectedCertificate.TabIndex = 9;
            this.pnlSelectedCertificate.TabStop = false;
            this.pnlSelectedCertificate.Text = "Certificado";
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
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.DarkGray;
            this.panel1.Location = new System.Drawing.Point(0, 67);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(500, 2);
            this.panel1.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(226, 14);
            this.label2.TabIndex = 13;
            this.label2.Text = "Emissor de Nota Fiscal Eletrônica";
            // 
            // pictureAppLogo
            // 
            this.pictureAppLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
            this.pictureAppLogo.Image = global::CyraRel.Properties.Resources.placeholder_130x60;
            this.pictureAppLogo.Location = new System.Drawing.Point(364, 3);
            this.pictureAppLogo.Name = "pictureAppLogo";
            this.pictureAppLogo.Size = new System.Drawing.Size(130, 60);
            this.pictureAppLogo.TabIndex = 14;
            this.pictureAppLogo.TabStop = false;
            // 
            // LoadCertificateInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(500, 383);
            this.ControlBox = false;
            this.Controls.Add(this.pictureAppLogo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlCertificate);
            this.Controls.Add(this.pnlButtons);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadCertificateInfoForm";
            this.Text = "Emissor de Nota Fiscal Eletrônica";
            this.Load += new System.EventHandler(this.SendForm_Load);
            this.pnlButtons.ResumeLayout(false);
            this.pnlCertificate.ResumeLayout(false);
            this.pnlCertificate.PerformLayout();
            this.pnlSelectedCertificate.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAppLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
