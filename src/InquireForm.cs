/*
 * Runs a modal dialog that takes a JSON-encoded send request, lets the user pick an A1 or A3
 * certificate or reuses one saved for the installation, and then, on a BackgroundWorker, signs the
 * invoice XML, compresses it, builds a SOAP request and posts it. The static ShowDialog must be
 * used because it sets ServiceRequest before Load reads it, and it reads ServiceResponse back
 * after the form closes. ServiceResponse is the state shared by every path: it starts as a
 * cancelled failure and is replaced on invalid input, on cancel or when the worker completes.
 * Progress and completion come back to the form's controls through the worker's ProgressChanged
 * and RunWorkerCompleted handlers.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CyraRel.Models;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Xml;
using System.Drawing;

namespace CyraRel
{
    public partial class InquireForm : Form
    {
        /// <summary>
        /// Load dereferences this without a null check, so it has to be assigned before the form is
        /// shown.
        /// </summary>
        private Models.InquireRequest ServiceRequest { get; set; }
        /// <summary>
        /// ShowDialog hands this object back through its out parameter, so any close that does not
        /// replace it reports the preset "Processo cancelado" failure.
        /// </summary>
        private Models.InquireResponse ServiceResponse { get; set; }
        /// <summary>
        /// A field initializer runs before the constructor body, so the title, icon and logo read
        /// in the constructor are already available.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Load fills these from the deserialized request; xml keeps the unsigned text, and the
        /// signed text goes only into invoice.Xml.
        /// </summary>
        private RalsaZo.Models.Fiscal.Invoice invoice { get; set; }
        private RalsaZo.InvoiceIssuer.Models.Configuration.Provider provider { get; set; }
        private bool isSAT { get; set; }
        private int? invoiceId { get; set; }
        private string xml { get; set; }

        /// <summary>
        /// Load sets this from a saved certificate, or SelectCertificate sets it from the picker;
        /// the worker signs with it and btnAction_Click may save it.
        /// </summary>
        RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;

        public InquireForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;

            Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;

            StartPosition = FormStartPosition.CenterScreen;

            // This replaces the designer placeholder text, and the progress bar stays hidden until
            // BeforeAction shows it.
            lblStatus.Text = string.Empty;
            pBarStatus.Visible = false;
        }

        public static DialogResult ShowDialog(IWin32Window owner, Models.InquireRequest serviceRequest, out Models.InquireResponse serviceResponse)
        {
            InquireForm frm = new InquireForm();
            frm.ServiceRequest = serviceRequest;
            // This is preset as a failure, so closing without a result still gives the caller a
            // response object rather than null.
            frm.ServiceResponse = new Models.InquireResponse(new Models.BaseResponse(false, "Processo cancelado"));
            frm.Focus();
            var result = frm.ShowDialog(owner);
            // The response is copied out before Dispose, while the form instance still holds it.
            serviceResponse = frm.ServiceResponse;
            frm.Dispose();

            return result;
        }

        private void InquireForm_Load(object sender, EventArgs e)
        {

            InquireRequest serviceRequest = this.ServiceRequest;

            // The send button is made visible only on paths that have just set
            // selectedCertificate.
            btnAction.Visible = false;
            pnlSelectedCertificate.Visible = false;

            var errorMsg = new System.Text.StringBuilder();
            string nfeType = null;

            // A null or empty request closes the dialog at once with Cancel, and the response
            // explains why.
            if (string.IsNullOrEmpty(serviceRequest.OmegaNFSendRequest))
            {
                ServiceResponse = new InquireResponse(new BaseResponse(false, "InquireRequest não informado."));

                UtilsDesktop.ShowCriticalError(this, "InquireRequest não informado.", null, MethodBase.GetCurrentMethod(), null);

                DialogResult = DialogResult.Cancel;
                Close();
            }
            else
            {
                OmegaNFHelper.InquireSendRequest inquireSendRequest = JsonConvert.DeserializeObject<OmegaNFHelper.InquireSendRequest>(serviceRequest.OmegaNFSendRequest);

                invoice = inquireSendRequest.invoice;
                invoiceId = inquireSendRequest.InvoiceID;
                xml = inquireSendRequest.Xml;

                provider = inquireSendRequest.Provider;

                // NFe, NFC-e, NFS-e e CT-e
                switch (invoice.InvoiceModel)
                {
                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.NFe: nfeType = "NF-e (Nota Fiscal Eletrônica)"; break;
                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.NFCe: nfeType = "NFC-e (Nota Fiscal Consumidor)"; break;
                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.NFSe: nfeType = "NFS-e (Nota Fiscal de Serviços)"; break;
                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.CTe: nfeType = "CT-e (Conhecimento de Transporte)"; break;
                    default:
                        // An unknown model such as 99 adds "InvoiceModel 99 inválido" and leaves
                        // nfeType null, so the type label is blank.
                        errorMsg.AppendFormat("InvoiceModel {0} inválido\r\n", invoice.InvoiceModel);
                        break;
                }
                lblNfeType.Text = nfeType;

                // The lookup is keyed by invoice.InstallID, while btnAction_Click saves under
                // ServiceRequest.installId and installationDomain.
                RalsaZo.Interfaces.Security.Certificates.ICertificate savedCertificate = UtilsCertificate.GetSavedCertificate(invoice.InstallID);

                if (savedCertificate != null)
                {
                    this.selectedCertificate = savedCertificate;

                    // The box starts checked, so pressing send again saves the same certificate
                    // again.
                    checkBox1.Checked = true;

                    btnAction.Visible = true;
                    btnCancel.Visible = true;
                    pnlSelectedCertificate.Visible = true;
                    lblStatus.Text = string.Empty;

                    CyraRel.Models.CertificateInfo certInfo = new CyraRel.Models.CertificateInfo(this.selectedCertificate.X509Certificate);

                    lblName.Text = certInfo.ShortName;

                    // With a saved certificate the send starts straight from Load, without the
                    // user pressing the send button, unless the parameters were found invalid.
                    if (errorMsg.Length == 0)
                        this.DoAction();
                }
                
                // With model 99 the message becomes "Parâmetros inválidos
                // recebidos:\r\nInvoiceModel 99 inválido\r\n", and the dialog closes with Cancel.
                if(errorMsg.Length > 0)
                {
                    errorMsg.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                    ServiceResponse = new InquireResponse(new BaseResponse(false, errorMsg.ToString()));

                    UtilsDesktop.ShowCriticalError(this, errorMsg.ToString(), null, MethodBase.GetCurrentMethod(), null);

                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
        }

        private void SelectCertificate()
        {
            this.btnCancel.Visible = false;
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;
            this.lblStatus.Text = string.Empty;

            // This is cleared first, so a failed or abandoned pick leaves no earlier certificate
            // behind. Cancel remains the only visible button until a pick succeeds. The A3 option
            // is checked by default in the designer.
            selectedCertificate = null;
            try
            {
                // A1 ou A3?
                selectedCertificate = UtilsDesktop.SelectCertificate(this, (radTypeA3.Checked) ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);
                
                if (selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;

                    // Returning here leaves the user able to pick again or cancel.
                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod(), null);
                    return;
                }

                this.btnCancel.Visible = true;
                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;

                CyraRel.Models.CertificateInfo certInfo = new CyraRel.Models.CertificateInfo(this.selectedCertificate.X509Certificate);

                lblName.Text = certInfo.ShortName;
            }
            catch (Exception ex)
            {
                this.selectedCertificate = null;

                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod(), null);
            }
        }

        /// <summary>
        /// RunWorkerAsync returns straight away, and the result arrives later in
        /// workerSend_RunWorkerCompleted.
        /// </summary>
        private void DoAction()
        {
            this.BeforeAction();

            try
            {
                using (System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker())
                {
                    // ReportsProgress = true, indica que a task pode retornar o progresso e para isso, lógico, deverá ter um método para isso
                    worker.WorkerReportsProgress = true;
                    worker.ProgressChanged += new ProgressChangedEventHandler(workerSend_ProgressChanged);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerSend_RunWorkerCompleted);
                    worker.DoWork += new DoWorkEventHandler(workerSend_DoWork);

                    worker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                // Only failures while starting the worker land here; errors thrown inside DoWork
                // reach the completed handler as e.Error.
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", e.Message), e, MethodBase.GetCurrentMethod(), null);
                this.AfterAction(false);
            }
        }

        private void BeforeAction()
        {
            this.lblStatus.Text = "Inicializando...";
            // Disabling the certificate group and both buttons stops the type or certificate from
            // changing while a send runs.
            this.pnlCertificate.Enabled = false;
            this.btnAction.Enabled = false;
            this.btnCancel.Enabled = false;
            this.pBarStatus.Value = 0;
            this.pBarStatus.Visible = true;
        }

        private void AfterAction(bool success)
        {
            // On success the controls stay disabled because the completed handler closes the form
            // right after this.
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

            // An exception thrown here ends the run and reaches RunWorkerCompleted as e.Error.
            if (this.pnlCertificate.Visible)
                if (selectedCertificate == null)
                    throw new InvalidOperationException("Certificado não selecionado");
            
            // No state object is passed, so ProgressChanged sets the status label to null,
            // clearing "Inicializando...".
            worker.ReportProgress(50);

            // A new SOAP client and provider service are built for each run.
            RalsaZo.InvoiceIssuer.Business.SoapClient soap = Service.ErpFactory.CreateSoapClient();
            RalsaZo.InvoiceIssuer.Business.ProviderService providerService = Service.ErpFactory.CreateProviderService(soap);

            // The signed XML is kept apart from the field, so a retry signs the original text again;
            // the parse, the stored invoice XML, the compression and the request below all use the
            // signed text. Keep this step first.
            string signedXml = providerService.Sign(this.provider, this.xml, selectedCertificate);

            XmlDocument doc = new XmlDocument();
            // LoadXml throws if the signed text is not well-formed, which ends the run through
            // e.Error.
            doc.LoadXml(signedXml);

            this.invoice.Xml = signedXml;
            string compressString = providerService.CompressString(signedXml);

            RalsaZo.InvoiceIssuer.Models.ViewModel.Request request = soap.buildRequest(Service.ErpFactory.CreateIssuerRequestInfo(), provider, signedXml, compressString, selectedCertificate, doc, null);
            string response = request.post(Service.ErpFactory.CreateIssuerRequestInfo());

            // This changes the same object that is returned as e.Result, so the completed handler
            // reads success as true.
            this.ServiceResponse.success = true;
            this.ServiceResponse.InvoiceID = this.invoice.InvoiceID;
            this.ServiceResponse.Invoice = this.invoice;

            // The certificate summary is serialized to JSON and then passed through
            // Parser.ToBase64 before being stored.
            this.ServiceResponse.Certificate = RalsaZo.Library.Parser.ToBase64(JsonConvert.SerializeObject(new CertificateInfo(selectedCertificate.X509Certificate)));
            this.ServiceResponse.XmlInquireResponse = response;

            worker.ReportProgress(100, "Finalizado");

            // The log entry holds the whole invoice JSON and the raw service response.
            this.OnLog(MethodBase.GetCurrentMethod(), "Inquire [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(this.ServiceResponse.Invoice), response));

            e.Result = ServiceResponse;
        }

        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // For example, 50 with no state sets the bar to 50 and blanks the label, while 100
            // with "Finalizado" fills the bar and shows that text.
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = (e.UserState != null ? e.UserState.ToString() : null);
        }

        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // After an error the form stays open with its controls enabled again, so the user
                // can choose another certificate and retry.
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, MethodBase.GetCurrentMethod());
                this.AfterAction(false);
            }
            else
            {
                InquireResponse r = (Models.InquireResponse)e.Result;

                // When DoWork finished normally r.success is true, so this call changes nothing
                // before the form closes with OK.
                this.AfterAction(r.success);

                ServiceResponse = r;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void OnLog(MethodBase method, string message, string details)
        {
            CyraRel.Utils.Log.WriteInformation(message, method, details);
        }

        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            // GetCurrentMethod here returns OnLogEvent itself, so the log records this method as
            // the source and not its caller.
            CyraRel.Utils.Log.WriteInformation(message, additionalInfo: details, method: MethodBase.GetCurrentMethod());
        }

        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {
            string certificateCA = RalsaZo.Library.IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), "ResourcesOmegaNF\\CertificatesCA");
        }

        private void Cancel()
        {
            // A fresh cancelled response replaces any partial one. This runs only from the cancel
            // button, which BeforeAction disables during a send.
            ServiceResponse = new InquireResponse(new BaseResponse(false, "Processo cancelado"));

            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnAction_Click(object sender, EventArgs e)
        {
            // The certificate is saved before the send starts, so it stays saved even if the send
            // then fails.
            if (checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(this.ServiceRequest.installId, this.ServiceRequest.installationDomain, this.selectedCertificate);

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
    }
}
