/*
 * Runs the "skip number" flow for a fiscal document and hands a SignAndSendResponse back to its
 * caller. ShowDialog builds the form with the caller's request and a default "cancelled" response.
 * Load validates and unpacks the JSON payload. If a saved certificate exists, Load starts the work
 * at once; otherwise the user picks a certificate and presses the action button. DoAction runs a
 * BackgroundWorker whose DoWork asks the issuer API for the XML, signs it locally, posts it to
 * SEFAZ and sends the reply back for processing. ServiceResponse is the state shared by every
 * step: DoWork mutates it, and RunWorkerCompleted stores the final value before closing.
 */
using RalsaZo.Library;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using CyraRel.Models;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class SignAndSkipNumberForm : Form
    {
        #region Properties
        /// <summary>
        /// Read once when the form is created, before the constructor body runs. It supplies the
        /// title, icon and logo, the SOURCE_ID compared in Load, and the user agent for API calls.
        /// </summary>
        AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Stays null until Load finds a saved certificate or SelectCertificate gets one from the
        /// picker. DoWork reads it on the worker thread to sign and to build the request.
        /// </summary>
        RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;

        /// <summary>
        /// Valida se o aplicativo é compativel com o modelo de origem
        /// </summary>
        private List<int> ValidateSourceIDList { get; set; } = new List<int>()
        {
            57,
            79,
            78,
            93,
            46,
            94,
        };
        #endregion

        #region Constructors
        public SignAndSkipNumberForm()
        {
            // Must run first, because the lines below overwrite designer values such as the window
            // text and the logo image.
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;

            this.StartPosition = FormStartPosition.CenterScreen;
            // Clears the designer placeholder "[status]". The progress bar stays hidden until
            // BeforeAction shows it.
            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;
        }

        /// <summary>
        /// Assigned by the static ShowDialog before the form is shown. Load reads it without a null
        /// check, so it must be set before display.
        /// </summary>
        private SignAndSendRequest ServiceRequest { get; set; }

        /// <summary>
        /// Starts as a "Processo cancelado" failure. Load replaces it on validation errors, DoWork
        /// fills it in, and ShowDialog returns its final value through the out parameter.
        /// </summary>
        private SignAndSendResponse ServiceResponse { get; set; }

        private RalsaZo.Models.Fiscal.InvoiceBasicInfo invoiceBasicInfo { get; set; }

        /// <summary>
        /// Opaque invoice payload from the nested request. It is sent to both API calls and is
        /// replaced by the string the processing response returns.
        /// </summary>
        private string invoiceData { get; set; }
        #endregion

        #region ShowDialog
        /// <summary>
        /// Exibe o formulário e retorna a resposta do processo
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, SignAndSendRequest serviceRequest, out SignAndSendResponse serviceResponse)
        {
            var self = new SignAndSkipNumberForm();
            self.ServiceRequest = serviceRequest;
            // Pre-set failure, so closing the form before any processing finishes reports the
            // process as cancelled.
            self.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));
            self.Focus();
            var result = self.ShowDialog(owner);
            // Read after the modal loop ends, so the caller gets whatever value was assigned last,
            // including the one set in RunWorkerCompleted.
            serviceResponse = self.ServiceResponse;
            return result;
        }
        #endregion

        #region Form events
        /// <summary>
        /// Steps run in this order: payload check, deserialization, source ID check, then the
        /// saved-certificate lookup, which may start processing at once.
        /// </summary>
        private void SignAndSkipNumberForm_Load(object sender, EventArgs e)
        {
            var request = this.ServiceRequest;
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            StringBuilder errors = new StringBuilder();

            #region Valida os parâmetros
            // An empty payload closes the form with Cancel while it is still loading. The early
            // return stops deserialization of a missing string.
            if (string.IsNullOrEmpty(request.OmegaNFSendRequest))
            {
                ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "SignAndSendRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "SignAndSendRequest não informado.", null, MethodBase.GetCurrentMethod(), null);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }
            #endregion

            // The outer request carries a second, JSON-encoded request of a different type. Only
            // its InvoiceData and InvoiceBasicInfo are kept.
            var serviceRequest = JsonConvert.DeserializeObject<OmegaNFHelper.SignAndSendRequest>(request.OmegaNFSendRequest);

            this.invoiceData = serviceRequest.InvoiceData;
            this.invoiceBasicInfo = serviceRequest.InvoiceBasicInfo;

            // The version check applies only to positive IDs found in ValidateSourceIDList. For
            // example, SourceID 57 with a configured SOURCE_ID of 79 is rejected, while SourceID
            // 0, or an ID not in the list, passes unchecked.
            if (this.invoiceBasicInfo.SourceID > 0 && ValidateSourceIDList.Contains(this.invoiceBasicInfo.SourceID))
            {
                if (this.invoiceBasicInfo.SourceID != this.appGlobalConfiguration.SOURCE_ID)
                {
                    ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente."));
                    UtilsDesktop.ShowCriticalError(this, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente.", null, MethodBase.GetCurrentMethod(), null);
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
            }

            #region Inicializando o certificado
            // The saved certificate is looked up by the invoice's InstallID. When one is found,
            // the panel is filled in and DoAction starts without waiting for the user.
            var savedCertificate = UtilsCertificate.GetSavedCertificate(this.invoiceBasicInfo.InstallID);
            if (savedCertificate != null)
            {
                this.selectedCertificate = savedCertificate;
                this.checkBox1.Checked = true;
                this.btnAction.Visible = true;
                this.btnCancel.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;
                var certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
                this.DoAction();
            }
            #endregion

            #region Erros
            if (errors.Length > 0)
            {
                errors.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                ServiceResponse = new SignAndSendResponse(new BaseResponse(false, errors.ToString()));
                UtilsDesktop.ShowCriticalError(this, errors.ToString(), null, MethodBase.GetCurrentMethod(), null);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            #endregion
        }
        #endregion

        #region PickCertificate
        /// <summary>
        /// Hides the action controls while the picker is open, so the action can't start with a
        /// stale certificate. Any outcome leaves Cancel visible.
        /// </summary>
        private void SelectCertificate()
        {
            this.btnCancel.Visible = false;
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;
            this.lblStatus.Text = string.Empty;

            selectedCertificate = null;
            try
            {
                // The A3 or A1 type follows the radio buttons. The A3 button starts checked in the
                // designer.
                selectedCertificate = UtilsDesktop.SelectCertificate(
                    owner: this,
                    type: this.radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1,
                    flagExportable: false
                );
                // A dismissed picker keeps the action button hidden and shows an error. The method
                // returns without throwing.
                if (selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;

                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod(), null);
                    return;
                }

                this.btnCancel.Visible = true;
                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;

                var certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
            }
            catch (Exception ex)
            {
                selectedCertificate = null;
                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod(), null);
            }
        }
        #endregion

        #region Communication
        /// <summary>
        /// BeforeAction locks the UI, and then the worker is started. RunWorkerAsync returns at
        /// once, so this catch only sees failures to start. Exceptions inside DoWork arrive as
        /// e.Error in RunWorkerCompleted.
        /// </summary>
        private void DoAction()
        {
            this.BeforeAction();

            try
            {
                using (var workerSend = new BackgroundWorker())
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
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod(), null);
                AfterAction(false);
            }
        }

        /// <summary>
        /// Locks the certificate panel and both buttons so nothing can be changed while the worker
        /// runs. The progress bar is reset to 0 and shown.
        /// </summary>
        private void BeforeAction()
        {
            this.lblStatus.Text = "Inicializando...";
            this.pnlCertificate.Enabled = false;
            this.btnAction.Enabled = false;
            this.btnCancel.Enabled = false;
            pBarStatus.Value = 0;
            this.pBarStatus.Visible = true;
        }

        /// <summary>
        /// Restores the controls only on failure. On success nothing is re-enabled, because
        /// RunWorkerCompleted closes the form right after.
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

        #region BackgroundWorker
        /// <summary>
        /// Runs on a background thread. Progress and status text reach the UI only through
        /// ReportProgress, and the outcome goes back through e.Result or a thrown exception.
        /// </summary>
        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // A certificate is required only while the certificate panel is visible. The exception
            // thrown here surfaces as e.Error and re-enables the form.
            if (pnlCertificate.Visible)
                if (selectedCertificate == null)
                    throw new InvalidOperationException("Certificado não selecionado");

            worker.ReportProgress(10, "Iniciando processo de cancelamento do documento fiscal. NÃO FECHE ESTÁ JANELA.");

            /// Envia para o issuer odbc gerar o XML
            GenerateXmlRequest generateXmlRequest = new GenerateXmlRequest();
            // signXml is false because the XML is signed locally below with the chosen
            // certificate. methodRequest tells the API that this is a skip-number request.
            generateXmlRequest.invoiceData = invoiceData;
            generateXmlRequest.signXml = false;
            generateXmlRequest.methodRequest = (int)EnumMethodRequest.SkipNumber;

            // A timeout of 180000 ms allows each API call up to three minutes.
            var cloudRequest = new CyraRel.Utils.JsonWebClient()
            {
                UserAgent = this.appGlobalConfiguration.APPLICATION_TITLE,
                TimeOutMilliseconds = 180000
            };

            // A failure reported by the API is not thrown. It is written into ServiceResponse and
            // returned normally, so the dialog still closes with OK and the caller must check
            // success.
            GenerateXmlResponse xmlResponse = cloudRequest.PostObjReturnObject<GenerateXmlResponse>(new Uri($"{UtilsDesktop.GetInvoiceIssuerApiUrl()}/GenerateSkipNumberXml"), generateXmlRequest);
            if (!xmlResponse.success)
            {
                this.ServiceResponse.success = false;
                this.ServiceResponse.invoiceData = this.invoiceData;
                this.ServiceResponse.errorMessage = this.ServiceResponse.message = xmlResponse.errorMessage;

                OnLog(MethodBase.GetCurrentMethod(), @"SignAndSkipNumber [response]", $"invoice: {JsonConvert.SerializeObject(this.ServiceResponse.Invoice)}; response: {xmlResponse}");

                worker.ReportProgress(100, "Finalizado");
                e.Result = this.ServiceResponse;
                return;
            }

            // 2) Assina o xml
            var soapClient = CyraRel.Service.ErpFactory.CreateSoapClient();
            var service = CyraRel.Service.ErpFactory.CreateProviderService(soapClient);
            // Signs with the provider named by the API response. The signed text is then parsed
            // and compressed because buildRequest takes the raw, compressed and DOM forms
            // together.
            string xmlSigned = service.Sign(xmlResponse.provider, xmlResponse.xml, selectedCertificate);
            System.Xml.XmlDocument xmlSignedDocument = new System.Xml.XmlDocument();
            // LoadXml throws on malformed signed output. That exception ends up in e.Error, not in
            // ServiceResponse.
            xmlSignedDocument.LoadXml(xmlSigned);
            string xmlSignedCompressed = service.CompressString(xmlSigned);

            // 3) Envia o xml assinado para a Sefaz
            var request = soapClient.buildRequest(Service.ErpFactory.CreateIssuerRequestInfo(), xmlResponse.provider, xmlSigned, xmlSignedCompressed, selectedCertificate, xmlSignedDocument, null);
            string xmlResponseSefaz = request.post(Service.ErpFactory.CreateIssuerRequestInfo());

            // The progress reports go 10, 75 and then 100 at each exit, so the bar only moves
            // forward.
            worker.ReportProgress(75, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");

            // 4) Processa o resultado na dll e retorna para o aplicativo
            if (string.IsNullOrEmpty(xmlResponseSefaz))
            {
                this.ServiceResponse.success = false;
                this.ServiceResponse.invoiceData = this.invoiceData;
                this.ServiceResponse.errorMessage = this.ServiceResponse.message = "Não foi possível estabelecer conexão com a SEFAZ.";

                OnLog(MethodBase.GetCurrentMethod(), @"SignAndSkipNumber [response]", $"invoice: {JsonConvert.SerializeObject(this.ServiceResponse.Invoice)}; response: {xmlResponseSefaz}");

                worker.ReportProgress(100, "Finalizado");
                e.Result = this.ServiceResponse;
                return;
            }
            else
            {
                /// Envia o resultado para o odbc processar e salvar no banco
                var processResultRequest = new CyraRel.Models.ProcessInquireResultRequest();

                processResultRequest.invoiceData = invoiceData;
                processResultRequest.provider = xmlResponse.provider;
                // Certificate details are serialized to JSON and then Base64-encoded before being
                // sent to the processing endpoint.
                processResultRequest.certificate = RalsaZo.Library.Parser.ToBase64(JsonConvert.SerializeObject(new CyraRel.Models.CertificateInfo(this.selectedCertificate.X509Certificate)));
                processResultRequest.xmlRequest = xmlResponse.xml;
                processResultRequest.xmlResponse = xmlResponseSefaz;
                processResultRequest.useDesktop = true;
                // Uses the same method code as the generation call, so the processing endpoint
                // treats the reply as a skip-number result.
                processResultRequest.methodRequest = generateXmlRequest.methodRequest;

                cloudRequest = new CyraRel.Utils.JsonWebClient()
                {
                    UserAgent = this.appGlobalConfiguration.APPLICATION_TITLE,
                    TimeOutMilliseconds = 180000
                };

                var processResultResponse = cloudRequest.PostObjReturnObject<CyraRel.Models.ProcessInquireResultResponse>(new Uri($@"{UtilsDesktop.GetInvoiceIssuerApiUrl()}/ProcessDesktopSkipNumberResults"), processResultRequest);

                // The invoice and invoiceData are overwritten before success is checked, so both
                // branches carry the server's returned values.
                this.invoiceBasicInfo = processResultResponse.invoice;
                this.invoiceData = processResultResponse.invoiceData;

                if (!processResultResponse.success)
                {
                    this.ServiceResponse.success = false;
                    this.ServiceResponse.invoiceData = this.invoiceData;
                    this.ServiceResponse.errorMessage = this.ServiceResponse.message = processResultResponse.description;
                    this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(processResultResponse);

                    OnLog(MethodBase.GetCurrentMethod(), @"SignAndSkipNumber [response]", $"invoice: {JsonConvert.SerializeObject(this.ServiceResponse.Invoice)}; response: {processResultResponse}");

                    worker.ReportProgress(100, "Finalizado");
                    e.Result = this.ServiceResponse;
                    return;
                }
                else
                {
                    // Only this path sets success to true and attaches the updated invoice. The
                    // failure paths fill invoiceData and errorMessage instead.
                    this.ServiceResponse.success = true;
                    this.ServiceResponse.Invoice = this.invoiceBasicInfo;
                    this.ServiceResponse.message = processResultResponse.description;
                    this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(processResultResponse);

                    worker.ReportProgress(100, "Finalizado");

                    OnLog(MethodBase.GetCurrentMethod(), @"SignAndSkipNumber [response]", $"invoice: {JsonConvert.SerializeObject(this.ServiceResponse.Invoice)}; response: {xmlResponseSefaz}");

                    e.Result = this.ServiceResponse;
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. A null UserState sets the label text to null.
        /// </summary>
        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = e.UserState?.ToString();
        }

        /// <summary>
        /// An exception from DoWork shows an error and re-enables the form so the user can retry.
        /// Any normal completion, successful or not, stores the result and closes with
        /// DialogResult.OK.
        /// </summary>
        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, $"Erro no processo de envio: {e.Error.Message}", e.Error, MethodBase.GetCurrentMethod(), null);
                this.AfterAction(false);
            }
            else
            {
                SignAndSendResponse serviceResponse = (SignAndSendResponse)e.Result;
                this.AfterAction(serviceResponse.success);
                this.ServiceResponse = serviceResponse;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        #endregion

        #region Logs
        /// <summary>
        /// Forwards to Utils.Log.WriteInformation, reordering the arguments to message, method and
        /// details.
        /// </summary>
        private void OnLog(MethodBase method, string message, string details)
        {
            Utils.Log.WriteInformation(message, method, details);
        }

        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            Utils.Log.WriteInformation(message, MethodBase.GetCurrentMethod(), details);
        }
        #endregion

        #region Settings
        /// <summary>
        /// Obtém o caminho da cadeia de certificados em caso de problema de comunicação com o webservice
        /// </summary>
        private void WebserviceCommunicationProblemEvent(string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            string cadeiaDeCertificados = RalsaZo.Library.IO.GetFullPathFromRelative(System.Reflection.Assembly.GetExecutingAssembly(), "ResourcesOmegaNF\\CertificatesCA", false);
        }

        /// <summary>
        /// Retorna erro ao cancelar
        /// </summary>
        private void Cancel()
        {
            this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion

        #region Inner classes Request
        private class GetGenerateXmlResponse : BaseResponse
        {
            /// <summary>
            /// Nota fiscal
            /// </summary>
            private RalsaZo.Models.Fiscal.Invoice invoice { get; set; }

            /// <summary>
            /// Conteudo em XML da nota fiscal
            /// </summary>
            private string xml { get; set; }

            public GetGenerateXmlResponse(RalsaZo.Models.Fiscal.Invoice invoice, string xml)
            {
                this.invoice = invoice;
                this.xml = xml;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// When the checkbox is ticked, the certificate is saved under the outer request's
        /// installId and installationDomain before processing starts.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            if (this.checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(this.ServiceRequest.installId, this.ServiceRequest.installationDomain, this.selectedCertificate);

            this.DoAction();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Cancel();
        }
        #endregion

        private void btnSelectCertificate_Click(object sender, EventArgs e)
        {
            this.SelectCertificate();
        }

        private void lblStatus_Click(object sender, EventArgs e)
        {

        }
    }
}
