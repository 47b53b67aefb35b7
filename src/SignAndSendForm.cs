/*
 * Runs a modal dialog that issues a fiscal invoice from a JSON request: it checks the request,
 * gets a signing certificate (a saved one, or one the user picks as A3 token or A1 file), then
 * runs the issue flow on a BackgroundWorker. The static ShowDialog creates the form, seeds a
 * cancelled response and hands back whatever ServiceResponse holds when the form closes.
 * SignAndSendForm_Load can call DoAction at once when a saved certificate exists; otherwise
 * SelectCertificate and btnAction_Click lead there. The worker asks the issuer API for XML, signs
 * it unless in contingency, posts it over SOAP, sends the raw reply back to the API and, if the
 * invoice is not yet issued, runs one protocol inquiry round. Every outcome of the worker ends up
 * in ServiceResponse, which RunWorkerCompleted stores before closing the dialog.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using RalsaZo.Library;
using RalsaZo.Models.Fiscal;
using RalsaZo.Interfaces;
using RalsaZo.Common.Models;
using RalsaZo.Business.Fiscal;
using CyraRel.Models;
using CyraRel.Utils;
using RalsaZo.InvoiceIssuer.Business;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyraRel.Service;
using System.Security.Cryptography.X509Certificates;
using RalsaZo.Models.Enumeration;
using Newtonsoft.Json;
using RalsaZo.InvoiceIssuer.Models.ViewModel;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using System.Threading;
using RalsaZo.Library.Extensions;
using RalsaZo.Interfaces.Security.Certificates;

namespace CyraRel
{
    public partial class SignAndSendForm : Form
    {
        /// <summary>
        /// Set by ShowDialog before the form is shown; Load reads OmegaNFSendRequest from it and
        /// btnAction_Click reads installId and installationDomain to save the certificate.
        /// </summary>
        private SignAndSendRequest ServiceRequest { get; set; }
        /// <summary>
        /// Starts as a failed "Processo cancelado" response, so any close that skips the worker
        /// still returns a non-null failure; the worker changes this same object and
        /// RunWorkerCompleted assigns the object the worker returned.
        /// </summary>
        private SignAndSendResponse ServiceResponse { get; set; }
        /// <summary>
        /// Comes from the deserialized request, then is replaced by the invoice returned from
        /// ProcessDesktopResults after the send and again after an inquiry.
        /// </summary>
        private InvoiceBasicInfo invoiceBasicInfo { get; set; }
        /// <summary>
        /// Payload passed through every API call: taken from the request, then replaced by the
        /// GenerateXml output and by each ProcessDesktopResults response, so each call sends the
        /// newest value.
        /// </summary>
        private string invoiceData { get; set; }
        /// <summary>
        /// Only these SourceID values must match the running application's SOURCE_ID; any other
        /// value, including zero or a negative one, skips the version check in SignAndSendForm_Load.
        /// </summary>
        private List<int> ValidateSourceIDList { get; set; } = new List<int> { 57, 79, 78, 93, 46, 94 };
        /// <summary>
        /// Read once per form instance; it supplies the window title, icon, logo, the SOURCE_ID
        /// compared in Load and the user agent of every API call.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        /// <summary>
        /// Stays null until the user picks a certificate or SignAndSendForm_Load restores the one saved
        /// for the InstallID.
        /// </summary>
        private ICertificate selectedCertificate = null;

        /// <summary>
        /// Brands the window from configuration and hides the progress bar and status text until
        /// BeforeAction shows them for a send.
        /// </summary>
        public SignAndSendForm()
        {
            InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;

        }

        /// <summary>
        /// The out value is always set: a Load abort or the Cancel button leaves a failure
        /// response, and a finished worker leaves its own response. The result is Cancel for those
        /// aborts and OK whenever the worker completes without an exception.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, SignAndSendRequest serviceRequest, out SignAndSendResponse serviceResponse)
        {
            var form = new SignAndSendForm();
            form.ServiceRequest = serviceRequest;
            form.ServiceResponse = new SignAndSendResponse(new BaseResponse(success: false, "Processo cancelado"));

            // Calls Focus on the form before ShowDialog(owner) shows it modally.
            form.Focus();

            var result = form.ShowDialog(owner);
            serviceResponse = form.ServiceResponse;
            return result;
        }

        /// <summary>
        /// Checks run in order: an empty request aborts at once, then the SourceID check, then the
        /// InvoiceModel check, which only collects errors; a saved certificate is used only when no
        /// error was collected.
        /// </summary>
        private void SignAndSendForm_Load(object sender, EventArgs e)
        {
            var request = this.ServiceRequest;

            // The action button and certificate panel stay hidden until a certificate is known,
            // either restored below or chosen in SelectCertificate.
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            var stringBuilder = new System.Text.StringBuilder();

            string modelName = null;

            // The return stops Load before deserializing; DialogResult Cancel and Close end the
            // dialog with the failure response set here.
            if (string.IsNullOrEmpty(request.OmegaNFSendRequest))
            {
                this.ServiceResponse = new SignAndSendResponse(new BaseResponse(success: false, "SignAndSendRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "SignAndSendRequest não informado.", null, MethodInfo.GetCurrentMethod(), null);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }

            // The request string is JSON for OmegaNFHelper.SignAndSendRequest; its InvoiceData and
            // InvoiceBasicInfo become the form's working state.
            var sendRequest = JsonConvert.DeserializeObject<OmegaNFHelper.SignAndSendRequest>(request.OmegaNFSendRequest);

            this.invoiceData = sendRequest.InvoiceData;
            this.invoiceBasicInfo = sendRequest.InvoiceBasicInfo;

            // Example: SourceID 57 is in the list, so an application whose SOURCE_ID is 79 aborts
            // here; SourceID 12 is not in the list and passes with no check.
            if (invoiceBasicInfo.SourceID > 0 && ValidateSourceIDList.Contains(invoiceBasicInfo.SourceID))
            {
                if (invoiceBasicInfo.SourceID != this.appGlobalConfiguration.SOURCE_ID)
                {
                    this.ServiceResponse = new SignAndSendResponse(new BaseResponse(success: false, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente."));
                    UtilsDesktop.ShowCriticalError(this, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente.", null, MethodInfo.GetCurrentMethod(), null);
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
            }

            // Maps the numeric InvoiceModel to a display label; an unknown value leaves modelName
            // null and records an error line that later closes the form.
            switch(invoiceBasicInfo.InvoiceModel)
            {
                case (int)RalsaZo.Models.Enumeration.ModelEnum.NFE:
                {
                    modelName = "NF-e (Nota Fiscal Eletrônica)";
                    break;
                }
                case (int)RalsaZo.Models.Enumeration.ModelEnum.CFE:
                {
                    modelName = "NFC-e (Nota Fiscal Consumidor)";
                    break;
                }
                case (int)RalsaZo.Models.Enumeration.ModelEnum.NFS:
                {
                    modelName = "NFS-e (Nota Fiscal de Serviços)";
                    break;
                }
                case (int)RalsaZo.Models.Enumeration.ModelEnum.CTE:
                {
                    modelName = "CT-e (Conhecimento de Transporte)";
                    break;
                }

                default:
                {
                    // Each error ends with CRLF so more lines could follow; the "Parâmetros
                    // inválidos recebidos" header is inserted at position 0 before it is shown.
                    stringBuilder.AppendFormat("InvoiceModel {0} inválido\r\n", invoiceBasicInfo.InvoiceModel);
                    break;
                }
            }

            lblNfeType.Text = modelName;

            // The lookup key is invoiceBasicInfo.InstallID, while btnAction_Click saves with
            // ServiceRequest.installId.
            var certificate = UtilsCertificate.GetSavedCertificate(invoiceBasicInfo.InstallID);

            // A saved certificate ticks the save box and goes straight to DoAction, so the user
            // never sees the selection step. Invalid parameters start nothing.
            if (certificate != null && stringBuilder.Length == 0)
            {
                selectedCertificate = certificate;
                this.checkBox1.Checked = true;
                this.btnAction.Visible = true;
                this.btnCancel.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;
                CertificateInfo certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
                DoAction();
            }

            // Runs after the saved-certificate block; that block needs an empty builder, so the
            // two never both act on one load.
            if (stringBuilder.Length > 0)
            {
                stringBuilder.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                this.ServiceResponse = new SignAndSendResponse(new BaseResponse(success: false, stringBuilder.ToString()));
                UtilsDesktop.ShowCriticalError(this, stringBuilder.ToString(), null, MethodInfo.GetCurrentMethod(), null);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Clears the selection and hides the action controls before opening the picker, so a
        /// cancelled or failed pick never leaves an earlier certificate active. A3 when its radio
        /// button is checked, A1 otherwise. Three outcomes: null shows an error and keeps only
        /// Cancel, an exception does the same with the exception's message, and success shows the
        /// certificate name and the action button.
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
                selectedCertificate = UtilsDesktop.SelectCertificate(this, (radTypeA3.Checked) ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);

                if (selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;
                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodInfo.GetCurrentMethod(), null);
                    return;
                }

                this.btnCancel.Visible = true;
                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;

                // CertificateInfo is built from the chosen X509Certificate, and its ShortName
                // fills the label.
                CertificateInfo certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
            }
            catch (Exception ex)
            {
                selectedCertificate = null;
                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;
                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodInfo.GetCurrentMethod(), null);
            }
        }

        /// <summary>
        /// BeforeAction locks the UI, then DoWork runs on a pool thread while ProgressChanged and
        /// RunWorkerCompleted are raised back on the UI thread that called RunWorkerAsync. The
        /// catch covers only failures while starting the worker; exceptions inside DoWork arrive as
        /// e.Error in workerSend_RunWorkerCompleted.
        /// </summary>
        private void DoAction()
        {
            BeforeAction();

            try
            {
                using (BackgroundWorker workerSend = new BackgroundWorker())
                {
                    workerSend.WorkerReportsProgress = true;
                    workerSend.ProgressChanged += workerSend_ProgressChanged;
                    workerSend.RunWorkerCompleted += workerSend_RunWorkerCompleted;
                    workerSend.DoWork += workerSend_DoWork;
                    workerSend.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, MethodInfo.GetCurrentMethod(), null);
                AfterAction(success: false);
            }
        }

        /// <summary>
        /// Disables the certificate panel and both buttons so neither the certificate nor the
        /// dialog can change mid-send; the bar restarts at 0.
        /// </summary>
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
        /// Restores controls only on failure, so the user can pick again, retry or cancel; on
        /// success nothing is undone because RunWorkerCompleted closes the form.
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

        #region Worker
        /// <summary>
        /// Flow: GenerateXml, local signing, SOAP post with one TLS 1.2 retry,
        /// ProcessDesktopResults, and an Inquire round when the invoice is not issued. Each of the
        /// six error returns sets ServiceResponse.success to true, puts the reason in message and
        /// errorMessage, reports 100 and returns ServiceResponse in e.Result. Exceptions are not
        /// caught here and reach RunWorkerCompleted as e.Error.
        /// </summary>
        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Throwing here ends the worker through e.Error, which shows the message and
            // re-enables the UI.
            if (this.pnlCertificate.Visible)
                if (selectedCertificate == null)
                    throw new InvalidOperationException("Certificado não selecionado");

            worker.ReportProgress(10, "Iniciando processo de emissão de documento fiscal. NÃO FECHE ESTÁ JANELA.");
            
            // IsSyncEmission equal to 1 picks SendSync; null or any other value picks Send. The
            // same methodRequest is forwarded later to ProcessDesktopResults. signXml is false
            // because signing is done below with the selected certificate.
            var generateXmlRequest = new GenerateXmlRequest()
            {
                invoiceData = invoiceData,
                signXml = false,
                methodRequest = (this.invoiceBasicInfo.IsSyncEmission.HasValue && this.invoiceBasicInfo.IsSyncEmission.Value == 1) ? (int)EnumMethodRequest.SendSync : (int)EnumMethodRequest.Send,
            };

            // 3 * 60 * 1000 gives a 180000 ms timeout; the same client settings are rebuilt for
            // each later API call.
            var jsonWebClient = new JsonWebClient { UserAgent = appGlobalConfiguration.APPLICATION_TITLE, TimeOutMilliseconds = (3 * 60 * 1000) };//3 min
            var generateXmlResponse = jsonWebClient.PostObjReturnObject<GenerateXmlResponse>(new Uri(string.Format("{0}/GenerateXml", UtilsDesktop.GetInvoiceIssuerApiUrl())), generateXmlRequest);
            
            // The caller gets back the unchanged input invoiceData with the API's errorMessage;
            // the log records the serialized request.
            if(!generateXmlResponse.success)
            {
                this.ServiceResponse.success = true;
                this.ServiceResponse.invoiceData = this.invoiceData;
                this.ServiceResponse.message = this.ServiceResponse.errorMessage = generateXmlResponse.errorMessage;
                OnLog(MethodInfo.GetCurrentMethod(), "GenerateXml [response][error]", string.Format("message: {0}; response: {1}", this.ServiceResponse.message, JsonConvert.SerializeObject(generateXmlRequest)));
                worker.ReportProgress(100, "Finalizado");
                e.Result = this.ServiceResponse;
                return;
            }

            // From here on the generated invoiceData is what gets sent onward.
            this.invoiceData = generateXmlResponse.invoiceData;

            worker.ReportProgress(25, "Assinando documento fiscal e enviando para a SEFAZ. NÃO FECHE ESTÁ JANELA.");
            
            #region ASSINA E ENVIA
            // The same SOAP client builds both the send request and any inquiry request.
            var soapClient = ErpFactory.CreateSoapClient();
            var providerService = ErpFactory.CreateProviderService(soapClient);

            string xmlSigned;

            // IsContigency true sends the generated XML unsigned; null or false signs it with the
            // provider named by GenerateXml and the selected certificate.
            if (!this.invoiceBasicInfo.IsContigency.HasValue || !this.invoiceBasicInfo.IsContigency.Value)
                xmlSigned = providerService.Sign(generateXmlResponse.provider, generateXmlResponse.xml, selectedCertificate);
            else
                xmlSigned = generateXmlResponse.xml;

            
            // buildRequest receives the XML three ways: raw string, compressed string and parsed
            // document. LoadXml throws on malformed XML, which ends the worker through e.Error.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlSigned);

            string compressXml = providerService.CompressString(xmlSigned);

            var issuerRequest = soapClient.buildRequest(ErpFactory.CreateIssuerRequestInfo(0),
                                                        generateXmlResponse.provider, 
                                                        xmlSigned, 
                                                        compressXml,
                                                        selectedCertificate,
                                                        xmlDocument);

            // Each unit of CertificateWaitingTime adds 30 seconds before posting. For example, 2
            // gives 60000 ms; 0 gives no wait.
            Thread.Sleep(UtilsConfiguration.CertificateWaitingTime * 30000);
            // The reply is raw text; empty or equal to Request.INVALID_HANDSHAKE is treated as a
            // failed connection.
            string responseResult = issuerRequest.post(ErpFactory.CreateIssuerRequestInfo(0), string.Empty);

            // ServicePointManager.SecurityProtocol is process-wide, so setting Tls12 here also
            // applies to every later connection in the process, not just this retry.
            if (!string.IsNullOrEmpty(responseResult) && responseResult == Request.INVALID_HANDSHAKE)
            {
                OnLog(MethodInfo.GetCurrentMethod(), "SignAndSend [InvalidHandShake]", "Tentativa utilizando TLS 1.2.");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                responseResult = issuerRequest.post(ErpFactory.CreateIssuerRequestInfo(0), string.Empty);
            }

            // After at most one retry, an empty reply or a second handshake marker ends the flow
            // with a connection message.
            if (string.IsNullOrEmpty(responseResult) || (!string.IsNullOrEmpty(responseResult) && responseResult == Request.INVALID_HANDSHAKE))
            {
                this.ServiceResponse.success = true;
                this.ServiceResponse.invoiceData = this.invoiceData;
                this.ServiceResponse.message = this.ServiceResponse.errorMessage = "Não foi possível estabelecer conexão com a SEFAZ. Tente novamente mais tarde.";
                OnLog(MethodInfo.GetCurrentMethod(), "SignAndSend [response][error]", string.Format("message: {0};", this.ServiceResponse.message));
                worker.ReportProgress(100, "Finalizado");
                e.Result = this.ServiceResponse;
                return;
            }
            #endregion

            #region PROCESSA RESULTADO
            worker.ReportProgress(50, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");

            OnLog(MethodInfo.GetCurrentMethod(), "invoiceBasicInfo ", string.Format("invoiceBasicInfo: {0};", JsonConvert.SerializeObject(this.invoiceBasicInfo)));
            // Carries the invoice data, provider, invoice ID, certificate details as Base64 of
            // their JSON, the signed XML and the raw SEFAZ reply, marked useDesktop.
            var processSign = new ProcessSignAndSendResultRequest();
            processSign.invoiceData = invoiceData;
            processSign.provider = generateXmlResponse.provider;
            processSign.invoiceID = invoiceBasicInfo.InvoiceID;
            processSign.certificate = Parser.ToBase64(JsonConvert.SerializeObject(new CertificateInfo(selectedCertificate.X509Certificate)));
            processSign.xmlRequest = xmlSigned;
            processSign.xmlResponse = responseResult;
            processSign.useDesktop = true;

            processSign.methodRequest = generateXmlRequest.methodRequest;
            jsonWebClient = new JsonWebClient { UserAgent = this.appGlobalConfiguration.APPLICATION_TITLE, TimeOutMilliseconds = (3 * 60 * 1000) };//3 min
            var responseSignAndSend = jsonWebClient.PostObjReturnObject<ProcessSignAndSendResultResponse>(new Uri(string.Format("{0}/ProcessDesktopResults", UtilsDesktop.GetInvoiceIssuerApiUrl())), processSign);

            // Copying methodRequest onto the reply puts it into the JSON stored in SendResponse.
            responseSignAndSend.methodRequest = processSign.methodRequest;

            // invoiceData is cleared on the reply before it is serialized into SendResponse; the
            // caller gets invoiceData through ServiceResponse.invoiceData, here the value from
            // GenerateXml.
            if (!responseSignAndSend.success)
            {
                responseSignAndSend.invoiceData = null;
                this.ServiceResponse.success = true;
                this.ServiceResponse.invoiceData = this.invoiceData;
                this.ServiceResponse.message = this.ServiceResponse.errorMessage = responseSignAndSend.errorMessage;
                this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(responseSignAndSend);
                OnLog(MethodInfo.GetCurrentMethod(), "ProcessDesktopResults [response][error]", string.Format("invoiceData: {0}; errorMessage: {1}", JsonConvert.SerializeObject(this.ServiceResponse.invoiceData), this.ServiceResponse.message));
                worker.ReportProgress(100, "Finalizado");
                e.Result = this.ServiceResponse;
                return;
            }
            else
            {
                // Both fields are replaced before Issued is read, so the check and the inquiry use
                // the API's updated invoice.
                this.invoiceBasicInfo = responseSignAndSend.invoice;
                this.invoiceData = responseSignAndSend.invoiceData;             

                // An issued invoice completes the flow with no inquiry; SendResponse holds the
                // reply without its invoiceData.
                if (invoiceBasicInfo.Issued)
                {
                    responseSignAndSend.invoiceData = null;
                    this.ServiceResponse.message = null;
                    this.ServiceResponse.success = true;
                    this.ServiceResponse.Invoice = invoiceBasicInfo;
                    this.ServiceResponse.invoiceID = invoiceBasicInfo.InvoiceID;
                    this.ServiceResponse.invoiceData = this.invoiceData;
                    this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(responseSignAndSend);                    
                    worker.ReportProgress(100, "Finalizado");
                    OnLog(MethodInfo.GetCurrentMethod(), "SignAndSend [response]", string.Format("invoice: {0}; response: {1}",
                                                                                                  JsonConvert.SerializeObject(this.ServiceResponse.Invoice),
                                                                                                  responseSignAndSend));
                    e.Result = this.ServiceResponse;
                    return;
                }
                else
                {
                    // Reports 50 again, the same value as the previous step, with a new message
                    // before the inquiry.
                    worker.ReportProgress(50, "Realizando a consulta do protocolo de envio do documento fiscal na SEFAZ. NÃO FECHE ESTÁ JANELA.");

                    // The inquiry XML is generated from the invoiceData just returned by
                    // ProcessDesktopResults.
                    generateXmlRequest = new GenerateXmlRequest()
                    {
                        invoiceData = invoiceData,
                        signXml = false,
                        methodRequest = (int)EnumMethodRequest.Inquire,
                    };

                    jsonWebClient = new JsonWebClient { UserAgent = this.appGlobalConfiguration.APPLICATION_TITLE, TimeOutMilliseconds = (3 * 60 * 1000) };//3 min
                    generateXmlResponse = jsonWebClient.PostObjReturnObject<GenerateXmlResponse>(new Uri(string.Format("{0}/GenerateXml", UtilsDesktop.GetInvoiceIssuerApiUrl())), generateXmlRequest);

                    if (!generateXmlResponse.success)
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        this.ServiceResponse.message = this.ServiceResponse.errorMessage = generateXmlResponse.errorMessage;
                        OnLog(MethodInfo.GetCurrentMethod(), "GenerateInquireXml [response][error]", string.Format("invoiceData: {0}; errorMessage: {1}", JsonConvert.SerializeObject(this.ServiceResponse.invoiceData), this.ServiceResponse.message));
                        worker.ReportProgress(100, "Finalizado");
                        e.Result = this.ServiceResponse;
                        return;
                    }

                    xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(generateXmlResponse.xml);

                    // Built from the inquiry XML as generated, with no signing step and null for
                    // the compressed argument.
                    issuerRequest = soapClient.buildRequest(ErpFactory.CreateIssuerRequestInfo(0), generateXmlResponse.provider, generateXmlResponse.xml, null, selectedCertificate, xmlDocument);
                    // Only an empty reply counts as failure below; this post has no handshake
                    // retry.
                    responseResult = issuerRequest.post(ErpFactory.CreateIssuerRequestInfo(0), string.Empty);
                  
                    #region PROCESSA RESULTADO INQUIRE
                    worker.ReportProgress(75, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");

                    if (string.IsNullOrEmpty(responseResult))
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        this.ServiceResponse.message = this.ServiceResponse.errorMessage = "Não foi possível estabelecer conexão com a SEFAZ.";
                        OnLog(MethodInfo.GetCurrentMethod(), "Inquire [response][error]", string.Format("invoiceData: {0}; errorMessage: {1}", JsonConvert.SerializeObject(this.ServiceResponse.invoiceData), this.ServiceResponse.message));
                        worker.ReportProgress(100, "Finalizado");
                        e.Result = this.ServiceResponse;
                        return;
                    }

                    // Same shape as the send step's request, but carrying the inquiry XML and its
                    // reply.
                    var processRequest = new ProcessInquireResultRequest();
                    processRequest.invoiceData = invoiceData;
                    processRequest.provider = generateXmlResponse.provider;
                    processRequest.invoiceID = invoiceBasicInfo.InvoiceID;
                    processRequest.certificate = Parser.ToBase64(JsonConvert.SerializeObject(new CertificateInfo(selectedCertificate.X509Certificate)));
                    processRequest.xmlRequest = generateXmlResponse.xml;
                    processRequest.xmlResponse = responseResult;
                    processRequest.useDesktop = true;

                    processRequest.methodRequest = generateXmlRequest.methodRequest;
                    jsonWebClient = new JsonWebClient { UserAgent = this.appGlobalConfiguration.APPLICATION_TITLE, TimeOutMilliseconds = (3 * 60 * 1000) };//3 min
                    var responseInquire = jsonWebClient.PostObjReturnObject<ProcessInquireResultResponse>(new Uri(string.Format("{0}/ProcessDesktopResults", UtilsDesktop.GetInvoiceIssuerApiUrl())), processRequest);
                    // Both fields are overwritten before success is checked, so on failure
                    // ServiceResponse.invoiceData holds the value from the inquiry response.
                    invoiceBasicInfo = responseInquire.invoice;
                    invoiceData = responseInquire.invoiceData;
                    responseInquire.methodRequest = processRequest.methodRequest;

                    if (!responseInquire.success)
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        this.ServiceResponse.message = this.ServiceResponse.errorMessage = responseInquire.errorMessage;
                        ServiceResponse.SendResponse = JsonConvert.SerializeObject(responseInquire);
                        OnLog(MethodInfo.GetCurrentMethod(), "ProcessDesktopInquireResults [response][error]", string.Format("invoiceData: {0}; errorMessage: {1}", JsonConvert.SerializeObject(this.ServiceResponse.invoiceData), this.ServiceResponse.message));
                        worker.ReportProgress(100, "Finalizado");
                        e.Result = this.ServiceResponse;
                        return;
                    }
                    else
                    {
                        this.ServiceResponse.message = null;
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceID = invoiceBasicInfo.InvoiceID;
                        this.ServiceResponse.Invoice = invoiceBasicInfo;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        ServiceResponse.SendResponse = JsonConvert.SerializeObject(responseInquire);
                        worker.ReportProgress(100, "Finalizado");
                        OnLog(MethodInfo.GetCurrentMethod(), "SignAndSend [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(this.ServiceResponse.Invoice), responseResult));
                        e.Result = this.ServiceResponse;
                        return;
                    }
                    #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs on the UI thread; UserState becomes the status text, and a null state clears it.
        /// </summary>
        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = (e.UserState != null) ? e.UserState.ToString() : null;
        }

        /// <summary>
        /// An exception shows the error and restores the UI while the dialog stays open for another
        /// try. Otherwise the worker's response is stored and the dialog closes with OK whatever
        /// response.success holds, so callers must read the response fields.
        /// </summary>
        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, MethodInfo.GetCurrentMethod(), null);
                AfterAction(success: false);
            }
            else
            {
                var response = (SignAndSendResponse)e.Result;

                // Every return in workerSend_DoWork sets success to true, so this call leaves the
                // controls disabled until Close.
                AfterAction(success: response.success);
                this.ServiceResponse = response;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        #endregion

        #region DataSource Event
        /// <summary>
        /// Passes the caller's method, message and details to Utils.Log.WriteInformation.
        /// </summary>
        void OnLog(MethodBase method, string message, string details)
        {               
            Utils.Log.WriteInformation(message, method, details);
        }

        /// <summary>
        /// elapsedTime is not logged, and the method recorded is OnLogEvent itself.
        /// </summary>
        void OnLogEvent(string message, string details, long elapsedTime)
        {
            Utils.Log.WriteInformation(message, MethodInfo.GetCurrentMethod(), details);
        }

        void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {
            // Resolves the ResourcesOmegaNF\CertificatesCA path relative to the executing
            // assembly, with isDirectory false.
            var certificateCAPath = IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), "ResourcesOmegaNF\\CertificatesCA", isDirectory: false);
        }
        #endregion

        #region GetGenerateXmlResponse
        /// <summary>
        /// A BaseResponse holding an invoice and its XML in private properties that only the
        /// constructor sets.
        /// </summary>
        private class GetGenerateXmlResponse : BaseResponse
        {
            private Invoice invoice { get; set; }
            private string xml { get; set; }

            public GetGenerateXmlResponse(Invoice invoice, string xml)
            {
                this.invoice = invoice;
                this.xml = xml;
            }
        }
        #endregion

        #region Actions

        /// <summary>
        /// Overwrites any earlier response with a fresh cancelled one; reachable only through
        /// btnCancel, which BeforeAction disables during a send.
        /// </summary>
        private void Cancel()
        {
            this.ServiceResponse = new SignAndSendResponse(new BaseResponse(success: false, "Processo cancelado"));
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion

        #region Events

        /// <summary>
        /// With the box ticked, the certificate is saved under installId and installationDomain
        /// before sending. After a restored certificate fails, the box is still ticked, so a retry
        /// saves it again.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(this.ServiceRequest.installId, this.ServiceRequest.installationDomain, this.selectedCertificate);
                   
            DoAction();
        }

        /// <summary>
        /// The Cancel button's click handler; it calls Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Opens the certificate picker for the type chosen by the radio buttons.
        /// </summary>
        private void btnSelectCertificate_Click(object sender, EventArgs e)
        {
            SelectCertificate();
        }
        #endregion
    }
}
