/*
 * Modal dialog that lets the user pick an A3 or A1 certificate and returns its description as a
 * Base64-encoded JSON message in a BaseResponse. The static ShowDialog builds the form, presets a
 * cancel response and hands back whichever response the form holds when it closes. Picking a
 * certificate stores it in selectedCertificate and shows its short name. The action button then
 * runs a BackgroundWorker that serializes a CertificateInfo of that certificate and reports
 * progress to the bar and label. On completion the form either stores the response and closes with
 * OK, or shows the error and unlocks the controls.
 */
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Library;
using CyraRel.Models;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyraRel
{
    /// <summary>
    /// Form of the GetCertificateInfo operation: the user picks an A3 or A1 certificate and the
    /// answer carries its description (CertificateInfo) as Base64 JSON in the message, as the
    /// signing forms send it to the ERP.
    /// </summary>
    public partial class GetCertificateInfo : Form
    {
        private BaseRequest ServiceRequest { get; set; }
        /// <summary>
        /// Returned through ShowDialog's out parameter; replaced only by a successful worker run or
        /// by Cancel.
        /// </summary>
        private BaseResponse ServiceResponse { get; set; }
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Set by SelectCertificate and read by workerSend_DoWork; null means there is no usable
        /// selection.
        /// </summary>
        private ICertificate selectedCertificate = null;

        public GetCertificateInfo()
        {
            this.InitializeComponent();

            this.Text = this.appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = this.appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = this.appGlobalConfiguration.APP_LOGO_BIG;

            this.StartPosition = FormStartPosition.CenterScreen;
            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;
        }

        public static DialogResult ShowDialog(IWin32Window owner, BaseRequest serviceRequest, out BaseResponse serviceResponse)
        {
            GetCertificateInfo form = new GetCertificateInfo();
            form.ServiceRequest = serviceRequest;
            // Preset so that closing the window without a successful run gives the caller success
            // false with "Processo cancelado".
            form.ServiceResponse = new BaseResponse(false, "Processo cancelado");

            form.Focus();
            DialogResult dialogResult = form.ShowDialog(owner);

            serviceResponse = form.ServiceResponse;
            return dialogResult;
        }

        #region Métodos de evento

        private void GetCertificateInfo_Load(object sender, EventArgs e)
        {
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;
        }

        private void SelectCertificate()
        {
            // Everything is hidden and the previous choice cleared first, so a failed or abandoned
            // pick never leaves an old certificate behind the action button.
            this.btnCancel.Visible = false;
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;
            this.lblStatus.Text = string.Empty;
            this.selectedCertificate = null;

            try
            {
                // A checked A3 radio button selects A3; any other state falls back to A1.
                CertificateTypeEnum certificateType = (this.radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1);
                this.selectedCertificate = UtilsDesktop.SelectCertificate(this, certificateType, false);

                this.btnCancel.Visible = true;

                if (this.selectedCertificate == null)
                {
                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, System.Reflection.MethodBase.GetCurrentMethod());
                }
                else
                {
                    this.btnAction.Visible = true;
                    this.pnlSelectedCertificate.Visible = true;

                    // If building CertificateInfo throws, the catch below hides the action again,
                    // so the action is only offered for a certificate whose info could be read.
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

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        #endregion

        #region Ações

        private void DoAction()
        {
            // Controls are locked before the worker starts so the certificate cannot be changed
            // during the run.
            this.BeforeAction();

            try
            {
                using (BackgroundWorker workerSend = new BackgroundWorker())
                {
                    workerSend.WorkerReportsProgress = true;
                    workerSend.ProgressChanged += new ProgressChangedEventHandler(this.workerSend_ProgressChanged);
                    workerSend.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.workerSend_RunWorkerCompleted);
                    workerSend.DoWork += new DoWorkEventHandler(this.workerSend_DoWork);

                    // RunWorkerAsync returns at once; the outcome arrives later in
                    // workerSend_RunWorkerCompleted.
                    workerSend.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo -- {0}", ex.Message), ex, System.Reflection.MethodBase.GetCurrentMethod());
                // Reached only if the worker could not be started; the controls are unlocked
                // again.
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
            // On success nothing is restored because the form closes right after.
            if (!success)
            {
                this.lblStatus.Text = string.Empty;
                this.pnlCertificate.Enabled = true;
                this.btnAction.Enabled = true;
                this.btnCancel.Enabled = true;
                this.pBarStatus.Visible = false;
            }
        }

        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // An exception thrown in DoWork reaches workerSend_RunWorkerCompleted as e.Error,
            // which shows it and unlocks the form.
            if (this.selectedCertificate == null) throw new InvalidOperationException("Certificado não selecionado");

            worker.ReportProgress(10, "Lendo as informações do certificado. NÃO FECHE ESTÁ JANELA.");

            CertificateInfo certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);

            // The message is the JSON of CertificateInfo encoded as Base64, not the JSON text
            // itself.
            BaseResponse response = new BaseResponse(true, Parser.ToBase64(JsonConvert.SerializeObject(certificateInfo)));

            worker.ReportProgress(100, "Finalizado");
            // Read back in workerSend_RunWorkerCompleted as e.Result when no error occurred.
            e.Result = response;
        }

        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            // A null state blanks the label.
            this.lblStatus.Text = (e.UserState == null ? null : e.UserState.ToString());
        }

        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error the dialog stays open with its controls unlocked, so the user can retry or
            // cancel.
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, $"Erro ao ler o certificado: {e.Error.Message}", e.Error, System.Reflection.MethodBase.GetCurrentMethod());
                this.AfterAction(false);
            }
            else
            {
                this.ServiceResponse = (BaseResponse)e.Result;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void Cancel()
        {
            // Overwrites any earlier response so the caller sees a failure.
            this.ServiceResponse = new BaseResponse(false, "Processo cancelado");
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
    }
}
