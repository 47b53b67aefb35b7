/*
 * Runs the inquiry of one fiscal document as a modal dialog that returns its outcome through
 * ServiceResponse. ShowDialog builds the form, presets a cancelled response, shows the form and
 * hands back whatever ServiceResponse holds once the form closes. On Load the JSON request is
 * deserialized into invoiceData, InvoiceControlDataList and invoiceBasicInfo, and the source ID
 * and invoice model are checked; a saved certificate starts the work at once, otherwise the user
 * picks one and clicks btnAction. The BackgroundWorker asks the issuer API for XML at
 * /GenerateXml, posts a SOAP request built with the selected certificate, and sends the reply to
 * /ProcessDesktopResults. RunWorkerCompleted then closes the dialog with OK, or re-enables the
 * controls after an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RalsaZo.InvoiceIssuer.Models.ViewModel;
using CyraRel.Models;
using CyraRel.Properties;
using CyraRel.Service;
using CyraRel.Utils;
using Newtonsoft.Json;
using RalsaZo.Library;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using CyraRel.OmegaNFHelper;
using RalsaZo.Models.Fiscal;
using RalsaZo.Interfaces.Security.Certificates;

using SignAndSendRequest = CyraRel.Models.SignAndSendRequest;

namespace CyraRel
{
    public partial class SignAndInquireForm : Form
    {
        #region PROPERTIES

        /// <summary>
        /// Set by ShowDialog before the form is shown. Load reads OmegaNFSendRequest from it, and
        /// btnAction_Click reads installId and installationDomain from it.
        /// </summary>
        private SignAndSendRequest ServiceRequest { get; set; }
        /// <summary>
        /// Starts as the "Processo cancelado" failure and is replaced on each path that closes the
        /// form, because ShowDialog returns whatever it holds at that moment.
        /// </summary>
        private SignAndSendResponse ServiceResponse { get; set; }
        /// <summary>
        /// Filled from the deserialized request in Load, then overwritten by the worker with the
        /// invoice returned from /ProcessDesktopResults.
        /// </summary>
        private RalsaZo.Models.Fiscal.InvoiceBasicInfo invoiceBasicInfo { get; set; }
        /// <summary>
        /// Serialized invoice passed to every API call. Like invoiceBasicInfo, it is replaced by
        /// the processing result.
        /// </summary>
        private string invoiceData { get; set; }
        /// <summary>
        /// Its Count decides which branch workerSend_DoWork takes. Only the branch for more than
        /// one entry sends each entry as invoiceControlData.
        /// </summary>
        private List<string> InvoiceControlDataList { get; set; }

        /// <summary>
        /// Read once, as a field initializer, before the constructor body runs. It supplies the
        /// title, icon and logo, the SOURCE_ID checked in Load, and the user agent for API calls.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        /// <summary>
        /// Source IDs that are tied to a specific build of the application. See the check in
        /// SignAndInquireForm_Load.
        /// </summary>
        private List<int> ValidateSourceIDList { get; set; } = new List<int>() { 57, 79, 78, 93, 46, 94 };

        /// <summary>
        /// Set by Load from a saved certificate or by SelectCertificate, and reset to null when
        /// selection fails. workerSend_DoWork reads it on the worker thread both to build the SOAP
        /// request and to build the CertificateInfo sent to the API.
        /// </summary>
        private RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;

        #endregion

        #region INITIALIZE FORM

        public SignAndInquireForm()
        {
            // Must run first. The lines below overwrite the text and images the designer assigns,
            // such as "[status]" and the placeholder logo.
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.lblStatus.Text = string.Empty;
            // Stays hidden until BeforeAction resets it to 0 and shows it.
            this.pBarStatus.Visible = false;
        }

        /// <summary>
        /// Exibe o formulário de diálogo
        /// </summary>
        /// <param name="owner">Form que esta exibindo este diálogo</param>
        /// <param name="serviceRequest">Objeto de SignAndSendRequest previamente montado</param>
        /// <param name="serviceResponse">SignAndSendResponse vazio que será preenchido pelo método</param>
        /// <returns>DialogResult</returns>
        public static DialogResult ShowDialog(IWin32Window owner, SignAndSendRequest serviceRequest, out SignAndSendResponse serviceResponse)
        {
            // Each call creates a fresh form, so no state carries over between inquiries.
            SignAndInquireForm dialog = new SignAndInquireForm();
            dialog.ServiceRequest = serviceRequest;
            // Default result. If no later step assigns ServiceResponse, the caller receives this
            // cancelled response.
            dialog.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));
            dialog.Focus();

            DialogResult result = dialog.ShowDialog(owner);
            // Read only after the modal loop ends, so it reflects the last assignment made by
            // Load, Cancel or RunWorkerCompleted.
            serviceResponse = dialog.ServiceResponse;

            return result;
        }

        /// <summary>
        /// Checks run in a fixed order: the request is present, then the source ID, then the
        /// invoice model. Model errors are collected in sbErrors and reported only after the
        /// certificate section, and that section starts work only while sbErrors is empty.
        /// </summary>
        private void SignAndInquireForm_Load(object sender, EventArgs e)
        {
            var serviceRequest = ServiceRequest;

            // btnAction and the certificate details stay hidden until a certificate is known,
            // either saved or picked.
            btnAction.Visible = false;
            pnlSelectedCertificate.Visible = false;

            StringBuilder sbErrors = new StringBuilder();

            string nfeInfo = null;

            // A null or empty JSON payload yields a failed response and closes the form with
            // Cancel. The return skips every later check.
            if (String.IsNullOrEmpty(serviceRequest.OmegaNFSendRequest))
            {
                this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "SignAndSendRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "SignAndSendRequest não informado.", null, MethodBase.GetCurrentMethod(), null);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }
            else
            {
                // The payload is deserialized into OmegaNFHelper.SignAndSendRequest, which is a
                // different type from the SignAndSendRequest alias declared at the top of this
                // file (CyraRel.Models).
                var request = JsonConvert.DeserializeObject<OmegaNFHelper.SignAndSendRequest>(serviceRequest.OmegaNFSendRequest);

                this.invoiceData = request.InvoiceData;
                this.InvoiceControlDataList = request.InvoiceControlDataList;
                this.invoiceBasicInfo = request.InvoiceBasicInfo;
            }

            /* Validando o sourceID passado está de acordo com o válido da aplicação, caso não, não há prosseguimento */
            if(invoiceBasicInfo.SourceID > 0)
            {
                // The ID must equal SOURCE_ID only when it is positive and is in
                // ValidateSourceIDList. For example, SourceID 57 against a SOURCE_ID of 79 is
                // rejected, while a positive ID outside the list, or 0, passes unchecked.
                if (ValidateSourceIDList.Contains(invoiceBasicInfo.SourceID))
                {
                    if(invoiceBasicInfo.SourceID != appGlobalConfiguration.SOURCE_ID)
                    {
                        this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente."));
                        UtilsDesktop.ShowCriticalError(this, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente.", null, MethodBase.GetCurrentMethod(), null);
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                }
            }

            // Maps the numeric model to its display text. An unknown value leaves nfeInfo null and
            // adds a line to sbErrors.
            switch (invoiceBasicInfo.InvoiceModel)
            {
                case (int)InvoiceModelEnum.NFe:
                    nfeInfo = "NF-e (Nota Fiscal Eletrônica)";
                    break;
                case (int)InvoiceModelEnum.NFCe:
                    nfeInfo = "NFC-e (Nota Fiscal Consumidor)";
                    break;
                case (int)InvoiceModelEnum.NFSe:
                    nfeInfo = "NFS-e (Nota Fiscal de Serviços)";
                    break;
                case (int)InvoiceModelEnum.CTe:
                    nfeInfo = "CT-e (Conhecimento de Transporte)";
                    break;
                default:
                    sbErrors.AppendFormat("InvoiceModel {0} inválido\r\n", invoiceBasicInfo.InvoiceModel);
                    break;
            }

            // Receives null in the default case; the form closes in the error block below before
            // that matters.
            lblNfeType.Text = nfeInfo;

            #region CERTIFICATE

            // A certificate saved for this InstallID skips manual selection and starts the work
            // immediately, without a click on btnAction, unless the parameters were found invalid.
            ICertificate certificate = UtilsCertificate.GetSavedCertificate(invoiceBasicInfo.InstallID);

            if (certificate != null && sbErrors.Length == 0)
            {
                // The saved certificate is used as is. The picker is skipped, so the type radio
                // buttons have no effect here.
                this.selectedCertificate = certificate;

                // Ticked to show that a saved selection is in use. btnAction_Click's save step is
                // not run, because DoAction is called directly.
                checkBox1.Checked = true;
                btnAction.Visible = true;
                btnCancel.Visible = true;
                pnlSelectedCertificate.Visible = true;
                lblStatus.Text = string.Empty;
                CertificateInfo certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                lblName.Text = certificateInfo.ShortName;

                // Starts the worker inside Load, before the form has been painted. Progress and
                // completion events are queued to the UI thread and run once the message loop is
                // active.
                DoAction();
            }

            #endregion

            // The only errors collected here come from the invoice model. Since the auto-start
            // above requires sbErrors to be empty, no worker is running when this closes the form.
            // For example, InvoiceModel 99 produces "Parâmetros inválidos
            // recebidos:\r\nInvoiceModel 99 inválido\r\n".
            if (sbErrors.Length > 0)
            {
                sbErrors.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                ServiceResponse = new SignAndSendResponse(new BaseResponse(false, sbErrors.ToString()));
                UtilsDesktop.ShowCriticalError(this, sbErrors.ToString(), null, MethodBase.GetCurrentMethod(), null);
                DialogResult = DialogResult.Cancel;
                this.Close();
                return;
            }
        }

        #endregion

        #region SEND

        /// <summary>
        /// Hides the buttons and clears the previous selection before the picker opens, so a stale
        /// certificate is never shown. It ends in one of three states: certificate chosen, none
        /// chosen, or an exception.
        /// </summary>
        private void SelectCertificate()
        {
            btnCancel.Visible = false;
            btnAction.Visible = false;
            pnlSelectedCertificate.Visible = false;
            lblStatus.Text = string.Empty;
            selectedCertificate = null;

            try
            {
                // Uses A3 when radTypeA3 is checked, which is the designer default, and A1
                // otherwise.
                selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);

                // Nothing was chosen, so only Cancel is offered. The user can retry through
                // btnSelectCertificate.
                if (selectedCertificate == null)
                {
                    btnCancel.Visible = true;
                    btnAction.Visible = false;
                    pnlSelectedCertificate.Visible = false;
                    lblStatus.Text = string.Empty;
                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod(), null);
                    return;
                }
                else
                {
                    // Only this outcome shows btnAction, so a click can reach DoAction only with a
                    // certificate set.
                    btnCancel.Visible = true;
                    btnAction.Visible = true;
                    pnlSelectedCertificate.Visible = true;
                    lblStatus.Text = string.Empty;
                    CertificateInfo certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                    lblName.Text = certificateInfo.ShortName;
                }
            }
            catch (Exception ex)
            {
                // Leaves the form in the same state as when no certificate is chosen, and shows
                // the exception message.
                this.selectedCertificate = null;
                btnCancel.Visible = true;
                btnAction.Visible = false;
                pnlSelectedCertificate.Visible = false;
                lblStatus.Text = string.Empty;
                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod(), null);
            }
        }

        /// <summary>
        /// BeforeAction locks the UI, then the worker runs DoWork on a thread-pool thread while
        /// ProgressChanged and RunWorkerCompleted run on the UI thread. Exceptions thrown inside
        /// DoWork arrive as e.Error in RunWorkerCompleted; this catch covers only failures while
        /// setting up or starting the worker.
        /// </summary>
        private void DoAction()
        {
            BeforeAction();

            try
            {
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.WorkerReportsProgress = true;
                    worker.ProgressChanged += new ProgressChangedEventHandler(workerSend_ProgressChanged);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerSend_RunWorkerCompleted);
                    worker.DoWork += new DoWorkEventHandler(workerSend_DoWork);
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, $"Erro ao iniciar o processo de envio -- {ex.Message}", ex, MethodBase.GetCurrentMethod(), null);
                AfterAction(false);
            }
        }

        /// <summary>
        /// Disabling the certificate panel and both buttons prevents a second run or a cancel while
        /// the worker is busy. The progress bar restarts at 0.
        /// </summary>
        private void BeforeAction()
        {
            lblStatus.Text = "Inicializando...";
            pnlCertificate.Enabled = false;
            btnAction.Enabled = false;
            btnCancel.Enabled = false;
            pBarStatus.Value = 0;
            pBarStatus.Visible = true;
        }

        /// <summary>
        /// Restores the controls only on failure. On success RunWorkerCompleted closes the form, so
        /// the controls stay disabled.
        /// </summary>
        private void AfterAction(bool success)
        {
            if (!success)
            {
                lblStatus.Text = string.Empty;
                pnlCertificate.Enabled = true;
                btnAction.Enabled = true;
                btnCancel.Enabled = true;
                pBarStatus.Visible = false;
            }
        }

        #endregion

        #region WORKER

        /// <summary>
        /// Runs off the UI thread. It reads form fields and writes invoiceBasicInfo, invoiceData
        /// and ServiceResponse, and passes ServiceResponse out through e.Result. Any exception
        /// thrown here surfaces as e.Error.
        /// </summary>
        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;

            // pnlCertificate is never hidden in this form, so this throws whenever no certificate
            // has been chosen. RunWorkerCompleted then shows the message and re-enables the
            // controls.
            if (this.pnlCertificate.Visible && this.selectedCertificate == null)
                throw new InvalidOperationException("Certificado não selecionado");

            // The first progress step, 10%. The text is shown in lblStatus by
            // workerSend_ProgressChanged.
            backgroundWorker.ReportProgress(10, "Iniciando processo de consulta do documento fiscal. NÃO FECHE ESTÁ JANELA.");

            // With more than one control entry, XML is generated for each entry before any SOAP
            // call is made. With 0 or 1 entries, a single request is sent without
            // invoiceControlData. For example, 3 entries mean three /GenerateXml posts followed by
            // up to three SOAP posts.
            if (InvoiceControlDataList.Count > 1)
            {
                List<GenerateXmlResponse> xmlList = new List<GenerateXmlResponse>();

                // The first failed generation ends the job before any SOAP post, and the API's
                // errorMessage is copied into both message and errorMessage.
                foreach (var item in InvoiceControlDataList)
                {
                    GenerateXmlRequest generateXmlRequest = new GenerateXmlRequest();
                    generateXmlRequest.invoiceData = this.invoiceData;
                    generateXmlRequest.invoiceControlData = item;
                    generateXmlRequest.signXml = false; /* DESNECESSÁRIO, pois nesse ponto ele só estará gerando o xml unitário do documento fiscal */
                    generateXmlRequest.methodRequest = (int)EnumMethodRequest.Inquire;

                    // A new client is created per call, with a timeout of 180000 ms, which is 3
                    // minutes.
                    JsonWebClient invoiceIssuerApi = new JsonWebClient();
                    invoiceIssuerApi.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                    invoiceIssuerApi.TimeOutMilliseconds = 180000;

                    GenerateXmlResponse generateXmlResponse = invoiceIssuerApi.PostObjReturnObject<GenerateXmlResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/GenerateXml"), generateXmlRequest);
                    if (!generateXmlResponse.success)
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        this.ServiceResponse.errorMessage = ServiceResponse.message = generateXmlResponse.errorMessage;
                        OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {generateXmlResponse}");
                        backgroundWorker.ReportProgress(100, "Finalizado");
                        e.Result = this.ServiceResponse;
                        return;
                    }
                    else
                        xmlList.Add(generateXmlResponse);
                }
                
                // The first item processed successfully returns at once, so later items are not
                // queried. After an empty reply or a failed processing result, e.Result is set and
                // the loop moves on, so a later item can overwrite that result.
                foreach (var xmlGenerated in xmlList)
                {
                    #region ASSINANDO E PROCESSANDO OS RETORNOS DE AUTORIZAÇÃO/CONSULTA

                    // A new SOAP client is created from the factory for each generated XML.
                    SoapClient soapClient = ErpFactory.CreateSoapClient();
                    ProviderService providerService = ErpFactory.CreateProviderService(soapClient);

                    XmlDocument xmlS = new XmlDocument();
                    // The XML is passed to buildRequest both as a string and parsed into an
                    // XmlDocument. Malformed XML makes LoadXml throw, which ends the worker with
                    // e.Error.
                    xmlS.LoadXml(xmlGenerated.xml);
                    Request request = soapClient.buildRequest(ErpFactory.CreateIssuerRequestInfo(0), xmlGenerated.provider, xmlGenerated.xml, null, this.selectedCertificate, xmlS);

                    /* Recuperando a resposta da SEFAZ a partir do xml retornado pela issuerApi com o provider e separando o xml da resposta */
                    string xmlResponse = request.post(ErpFactory.CreateIssuerRequestInfo(0), String.Empty);

                    // Progress jumps to 75% once the SOAP reply is back, whatever its content.
                    backgroundWorker.ReportProgress(75, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");

                    if (String.IsNullOrEmpty(xmlResponse))
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        this.ServiceResponse.errorMessage = ServiceResponse.message = "Não foi possível estabelecer conexão com a SEFAZ.";
                        OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {xmlResponse}");
                        e.Result = this.ServiceResponse;
                    }
                    else
                    {
                        /* Passando o retorno da SEFAZ para processar a resposta e tomar as devidas ações no BD e Cloud */
                        ProcessInquireResultRequest processResultRequest = new ProcessInquireResultRequest();
                        processResultRequest.invoiceData = this.invoiceData;
                        processResultRequest.provider = xmlGenerated.provider;
                        processResultRequest.invoiceID = invoiceBasicInfo.InvoiceID;
                        // The certificate details are serialized to JSON and then encoded with
                        // Parser.ToBase64 before being sent to the API.
                        processResultRequest.certificate = Parser.ToBase64(JsonConvert.SerializeObject(new CertificateInfo(this.selectedCertificate.X509Certificate)));
                        processResultRequest.xmlRequest = xmlGenerated.xml;
                        processResultRequest.xmlResponse = xmlResponse;
                        processResultRequest.useDesktop = true;
                        processResultRequest.methodRequest = (int)EnumMethodRequest.Inquire;

                        JsonWebClient invoiceIssuerApi = new JsonWebClient();
                        invoiceIssuerApi.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                        invoiceIssuerApi.TimeOutMilliseconds = 180000;

                        ProcessInquireResultResponse processResultResponse = invoiceIssuerApi.PostObjReturnObject<ProcessInquireResultResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/ProcessDesktopResults"), processResultRequest);
                        // These overwrite the form's fields before success is checked, so the
                        // failure branch also reports the invoiceData returned by the API.
                        invoiceBasicInfo = processResultResponse.invoice;
                        invoiceData = processResultResponse.invoiceData;
                        // Copied onto the response so that the JSON stored in SendResponse carries
                        // the Inquire method code.
                        processResultResponse.methodRequest = processResultRequest.methodRequest;

                        if (!processResultResponse.success)
                        {
                            this.ServiceResponse.success = true;
                            this.ServiceResponse.invoiceData = this.invoiceData;
                            this.ServiceResponse.errorMessage = ServiceResponse.message = processResultResponse.errorMessage;
                            this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(processResultResponse);
                            OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {processResultResponse}");
                            e.Result = this.ServiceResponse;
                        }
                        else
                        {
                            #region SUCCESS
                            // Clears any message set by an earlier failed item, so the caller sees
                            // only the successful outcome.
                            this.ServiceResponse.message = null;
                            this.ServiceResponse.errorMessage = null;
                            this.ServiceResponse.success = true;
                            this.ServiceResponse.invoiceID = invoiceBasicInfo.InvoiceID;
                            this.ServiceResponse.Invoice = invoiceBasicInfo;
                            this.ServiceResponse.invoiceData = invoiceData;
                            this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(processResultResponse);

                            backgroundWorker.ReportProgress(100, "Finalizado");
                            OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {xmlResponse}");
                            e.Result = this.ServiceResponse;
                            return;
                            #endregion
                        }
                    }

                    #endregion 
                }
            }
            else
            {
                // Same flow as one loop pass, but invoiceControlData is left unset.
                GenerateXmlRequest generateXmlRequest = new GenerateXmlRequest();
                generateXmlRequest.invoiceData = this.invoiceData;
                generateXmlRequest.signXml = false; /* DESNECESSÁRIO, pois nesse ponto ele só estará gerando o xml unitário do documento fiscal */
                generateXmlRequest.methodRequest = (int)EnumMethodRequest.Inquire;

                JsonWebClient invoiceIssuerApi = new JsonWebClient();
                invoiceIssuerApi.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                invoiceIssuerApi.TimeOutMilliseconds = 180000;

                // Like the loop branch, a failed generation returns before any SOAP request is
                // built.
                GenerateXmlResponse generateXmlResponse = invoiceIssuerApi.PostObjReturnObject<GenerateXmlResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/GenerateXml"), generateXmlRequest);

                if (!generateXmlResponse.success)
                {
                    this.ServiceResponse.success = true;
                    this.ServiceResponse.invoiceData = this.invoiceData;
                    this.ServiceResponse.errorMessage = ServiceResponse.message = generateXmlResponse.errorMessage;
                    OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {generateXmlResponse}");
                    backgroundWorker.ReportProgress(100, "Finalizado");
                    e.Result = this.ServiceResponse;
                    return;
                }
                else
                {
                    #region ASSINANDO E PROCESSANDO OS RETORNOS DE AUTORIZAÇÃO/CONSULTA

                    SoapClient soapClient = ErpFactory.CreateSoapClient();
                    ProviderService providerService = ErpFactory.CreateProviderService(soapClient);

                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(generateXmlResponse.xml);
                    // The certificate from Load or SelectCertificate is handed to buildRequest
                    // together with the provider chosen by the API.
                    Request request = soapClient.buildRequest(ErpFactory.CreateIssuerRequestInfo(0), generateXmlResponse.provider, generateXmlResponse.xml, null, this.selectedCertificate, xml);

                    /* Recuperando a resposta emissão da NF-e da SEFAZ a partir do xml retornado pela issuerApi com o provider e separando o xml da resposta */
                    string xmlResponse = request.post(ErpFactory.CreateIssuerRequestInfo(0), String.Empty);

                    backgroundWorker.ReportProgress(75, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");

                    // Treated like the loop's empty reply, except that this branch also reports
                    // 100% and returns.
                    if (String.IsNullOrEmpty(xmlResponse))
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = this.invoiceData;
                        this.ServiceResponse.errorMessage = ServiceResponse.message = "Não foi possível estabelecer conexão com a SEFAZ.";
                        OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {xmlResponse}");
                        backgroundWorker.ReportProgress(100, "Finalizado");
                        e.Result = this.ServiceResponse;
                        return;
                    }
                    else
                    {
                        /* Passando o retorno da SEFAZ para processar a resposta e tomar as devidas ações no BD e Cloud */
                        ProcessInquireResultRequest processResultRequest = new ProcessInquireResultRequest();
                        processResultRequest.invoiceData = this.invoiceData;
                        processResultRequest.provider = generateXmlResponse.provider;
                        processResultRequest.invoiceID = invoiceBasicInfo.InvoiceID;
                        processResultRequest.certificate = Parser.ToBase64(JsonConvert.SerializeObject(new CertificateInfo(this.selectedCertificate.X509Certificate)));
                        processResultRequest.xmlRequest = generateXmlResponse.xml;
                        processResultRequest.xmlResponse = xmlResponse;
                        processResultRequest.useDesktop = true;
                        // Takes the value from generateXmlRequest, which is the same Inquire code
                        // the loop branch uses.
                        processResultRequest.methodRequest = generateXmlRequest.methodRequest;

                        JsonWebClient invoiceIssuerApiNew = new JsonWebClient();
                        invoiceIssuerApiNew.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                        invoiceIssuerApiNew.TimeOutMilliseconds = 180000;

                        ProcessInquireResultResponse processResultResponse = invoiceIssuerApiNew.PostObjReturnObject<ProcessInquireResultResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/ProcessDesktopResults"), processResultRequest);
                        // As in the loop, the returned invoice and invoiceData replace the form's
                        // copies before success is checked.
                        invoiceBasicInfo = processResultResponse.invoice;
                        invoiceData = processResultResponse.invoiceData;
                        processResultResponse.methodRequest = processResultRequest.methodRequest;

                        // No return is needed, because nothing follows this if/else in the method.
                        if (!processResultResponse.success)
                        {
                            this.ServiceResponse.success = true;
                            this.ServiceResponse.invoiceData = this.invoiceData;
                            this.ServiceResponse.errorMessage = ServiceResponse.message = processResultResponse.errorMessage;
                            this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(processResultResponse);
                            OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {processResultResponse}");
                            backgroundWorker.ReportProgress(100, "Finalizado");
                            e.Result = this.ServiceResponse;
                        }
                        else
                        {
                            #region SUCCESS
                            // The success path fills invoiceID and Invoice from the processed
                            // result, which the failure paths leave untouched.
                            this.ServiceResponse.message = null;
                            this.ServiceResponse.errorMessage = null;
                            this.ServiceResponse.success = true;
                            this.ServiceResponse.invoiceID = invoiceBasicInfo.InvoiceID;
                            this.ServiceResponse.Invoice = invoiceBasicInfo;
                            this.ServiceResponse.invoiceData = invoiceData;
                            this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(processResultResponse);

                            backgroundWorker.ReportProgress(100, "Finalizado");
                            OnLog(MethodBase.GetCurrentMethod(), "SignAndInquire [response]", $"invoice: {JsonConvert.SerializeObject(ServiceResponse.Invoice)}; response: {xmlResponse}");
                            e.Result = this.ServiceResponse;
                            return;
                            #endregion
                        }
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread with the steps DoWork reports: 10, 75 and 100. A null UserState
        /// leaves the label empty.
        /// </summary>
        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = e.UserState?.ToString();
        }

        /// <summary>
        /// After an exception the dialog stays open with its controls re-enabled, so the user can
        /// retry. Reading e.Result when e.Error is set would throw, which is why the two branches
        /// are kept apart. Otherwise the form closes with OK whatever the response's success flag
        /// says, so the caller must inspect ServiceResponse.
        /// </summary>
        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, $"Erro no processo de envio: {e.Error.Message}", e.Error, MethodBase.GetCurrentMethod(), null);
                AfterAction(false);
            }
            else
            {
                var serviceResponse = (SignAndSendResponse)e.Result;
                // Only changes the controls when success is false, and the form closes right after
                // in both cases.
                AfterAction(serviceResponse.success);

                this.ServiceResponse = serviceResponse;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        #endregion

        #region OUTROS

        /// <summary>
        /// Forwards to Log.WriteInformation, reordering the arguments so the message comes first.
        /// </summary>
        private void OnLog(MethodBase method, string message, string details)
        {
            Log.WriteInformation(message, method, details);
        }

        /// <summary>
        /// Logs under OnLogEvent's own MethodBase, not the caller's, and passes only message and
        /// details.
        /// </summary>
        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            Log.WriteInformation(message, System.Reflection.MethodBase.GetCurrentMethod(), details);
        }

        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {
            // Resolves the CertificatesCA folder relative to the executing assembly's location.
            string strCADirectory = IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);
        }

        /// <summary>
        /// Resets ServiceResponse to the same cancelled value ShowDialog presets, because a failed
        /// run may have changed it.
        /// </summary>
        private void Cancel()
        {
            this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion

        #region BUTTONS CLICKS

        private void btnAction_Click(object sender, EventArgs e)
        {
            // Saves on every click while the box is ticked, keyed by installId and
            // installationDomain from ServiceRequest. Load later looks the certificate up by
            // invoiceBasicInfo.InstallID.
            if (checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(ServiceRequest.installId, ServiceRequest.installationDomain, this.selectedCertificate);

            // Called after the save, so an exception thrown while saving would stop the click
            // before any work starts.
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

        /// <summary>
        /// Holds an invoice and its XML in private properties set only by the constructor.
        /// </summary>
        private class GetGenerateXmlResponse : BaseResponse
        {
            private RalsaZo.Models.Fiscal.Invoice invoice { get; set; }
            private string xml { get; set; }

            public GetGenerateXmlResponse(RalsaZo.Models.Fiscal.Invoice invoice, string xml)
            {
                this.invoice = invoice;
                this.xml = xml;
            }
        }
    }
}
