/*
 * A modal Windows Forms dialog that cancels a fiscal document: it reads a JSON payload, restores
 * or asks for a signing certificate, and runs the cancellation exchange on a background worker.
 * The static ShowDialog seeds a "cancelled" response, and the Load handler either waits for the
 * user or starts at once when a saved certificate exists. The worker has the issuer API build the
 * cancellation XML, signs it locally, posts it through a SOAP client, and sends the raw reply back
 * to the API for processing. The worker and the UI handlers share invoiceData, invoiceBasicInfo,
 * selectedCertificate and ServiceResponse, and ShowDialog returns that response through its out
 * parameter once the form closes.
 */
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.ViewModel;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.Library;
using RalsaZo.Models.Fiscal;
using CyraRel.Models;
using CyraRel.Properties;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace CyraRel
{
    /// <summary>
    /// Each ShowDialog call builds a new instance, so the request, response and chosen certificate
    /// never carry over between dialogs.
    /// </summary>
    public class SignAndCancelForm : Form
    {
        GroupBox pnlButtons;
        Button btnAction;
        Button btnCancel;
        Button btnSelectCertificate;
        RadioButton radTypeA3;
        RadioButton radTypeA1;
        GroupBox pnlCertificate;
        Label label1;
        Label lblNfeType;
        Panel panel1;
        Label lblStatus;
        Label label2;
        ProgressBar pBarStatus;
        GroupBox pnlSelectedCertificate;
        Label lblName;
        PictureBox pictureBox2;
        CheckBox checkBox1;
        PictureBox pictureAppLogo;

        /// <summary>
        /// Set by ShowDialog before the form is shown; the Load handler reads it, so the form must
        /// not be shown any other way.
        /// </summary>
        private SignAndSendRequest ServiceRequest { get; set; }
        /// <summary>
        /// Starts as a "Processo cancelado" failure, so every close path that does not assign a new
        /// value reports a cancellation to the caller.
        /// </summary>
        private SignAndSendResponse ServiceResponse { get; set; }
        private InvoiceBasicInfo invoiceBasicInfo { get; set; }
        /// <summary>
        /// Source IDs that must equal the configured SOURCE_ID; an ID that is zero, negative or
        /// missing from this list skips the version check entirely.
        /// </summary>
        private List<int> ValidateSourceIDList { get; set; } = new List<int> { 57, 79, 78, 93, 46, 94 };
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        private string invoiceData { get; set; }
        /// <summary>
        /// Null until a saved certificate is restored or the user picks one; the worker signs with
        /// whatever value this holds when it runs.
        /// </summary>
        private ICertificate selectedCertificate = null;
        private System.ComponentModel.IContainer components = null;

        public SignAndCancelForm()
        {
            InitializeComponent();

            //form
            Text = appGlobalConfiguration.APPLICATION_TITLE;
            Icon = appGlobalConfiguration.APP_ICO;
            pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            StartPosition = FormStartPosition.CenterScreen;

            //group certificate
            lblStatus.Text = string.Empty;
            pBarStatus.Visible = false;
        }

        /// <summary>
        /// Runs the dialog modally and hands back ServiceResponse as it stands after closing: the
        /// seeded cancellation, a validation error, or the worker's result.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, SignAndSendRequest serviceRequest, out SignAndSendResponse serviceResponse)
        {
            SignAndCancelForm frm = new SignAndCancelForm();
            frm.ServiceRequest = serviceRequest;
            frm.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));
            frm.Focus();
            DialogResult result = frm.ShowDialog(owner);
            serviceResponse = frm.ServiceResponse;
            return result;
        }

        private void SignAndCancelForm_Load(object sender, EventArgs e)
        {
            SignAndSendRequest request = this.ServiceRequest;

            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            StringBuilder sb = new StringBuilder();

            string nfeTypeName = null;

            // An empty payload cannot be parsed, so the dialog closes with Cancel before any
            // deserialization is attempted.
            if (string.IsNullOrEmpty(request.OmegaNFSendRequest))
            {
                this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "SignAndSendRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "SignAndSendRequest não informado.", null, MethodInfo.GetCurrentMethod());
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            else
            {
                CyraRel.OmegaNFHelper.SignAndSendRequest omegaNFSendRequest = JsonConvert.DeserializeObject<CyraRel.OmegaNFHelper.SignAndSendRequest>(request.OmegaNFSendRequest);

                invoiceData = omegaNFSendRequest.InvoiceData;
                invoiceBasicInfo = omegaNFSendRequest.InvoiceBasicInfo;

                // For example, SourceID 57 with a configured SOURCE_ID of 79 closes the form,
                // while SourceID 12 is never compared.
                if ((invoiceBasicInfo.SourceID > 0) && (ValidateSourceIDList.Contains(invoiceBasicInfo.SourceID)))
                {
                    if (invoiceBasicInfo.SourceID != appGlobalConfiguration.SOURCE_ID)
                    {
                        this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente."));
                        UtilsDesktop.ShowCriticalError(this, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente.", null, MethodInfo.GetCurrentMethod());
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                }

                // An unknown model leaves nfeTypeName null, so the label is cleared, and adds a
                // line to sb; the form then closes through the error block further down instead of
                // starting.
                switch (invoiceBasicInfo.InvoiceModel)
                {
                    case (int)InvoiceModelEnum.NFe:
                        nfeTypeName = "NF-e (Nota Fiscal Eletrônica)";
                        break;
                    case (int)InvoiceModelEnum.NFCe:
                        nfeTypeName = "NFC-e (Nota Fiscal Consumidor)";
                        break;
                    case (int)InvoiceModelEnum.NFSe:
                        nfeTypeName = "NFS-e (Nota Fiscal de Serviços)";
                        break;
                    case (int)InvoiceModelEnum.CTe:
                        nfeTypeName = "CT-e (Conhecimento de Transporte)";
                        break;
                    default:
                        sb.AppendFormat("InvoiceModel {0} inválido\r\n", invoiceBasicInfo.InvoiceModel);
                        break;
                }

                this.lblNfeType.Text = nfeTypeName;

                // Keyed by the invoice's InstallID. Returns null when nothing was saved, and then
                // the user must pick a certificate. Invalid parameters start nothing.
                ICertificate savedCertificate = UtilsCertificate.GetSavedCertificate(invoiceBasicInfo.InstallID);

                // A saved certificate starts the cancellation straight from Load with no click;
                // btnAction_Click is bypassed, so the selection is not saved again.
                if (savedCertificate != null && sb.Length == 0)
                {
                    this.selectedCertificate = savedCertificate;

                    this.checkBox1.Checked = true;

                    this.btnAction.Visible = true;
                    this.btnCancel.Visible = true;
                    this.pnlSelectedCertificate.Visible = true;

                    this.lblStatus.Text = string.Empty;

                    CertificateInfo certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                    this.lblName.Text = certificateInfo.ShortName;

                    DoAction();
                }

                // Every message gathered in sb is reported at once under a single heading, and the
                // form closes with Cancel.
                if (sb.Length > 0)
                {
                    sb.Insert(0, "Parâmetros inválidos recebidos:" + "\r\n");
                    this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, sb.ToString()));

                    UtilsDesktop.ShowCriticalError(this, sb.ToString(), null, MethodInfo.GetCurrentMethod());
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Clears the previous choice before asking, so a failed or abandoned selection never
        /// leaves a stale certificate behind; only Cancel remains visible until a certificate is
        /// chosen.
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
                // The selected radio button decides the certificate kind: A3 when radTypeA3 is
                // checked, otherwise A1.
                this.selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1);

                if (this.selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;

                    this.lblStatus.Text = string.Empty;

                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodInfo.GetCurrentMethod());

                    return;
                }

                this.btnCancel.Visible = true;
                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;

                CertificateInfo certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
            }
            catch (Exception ex)
            {
                this.selectedCertificate = null;
                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;
                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Locks the UI first, then starts the worker; the completion handler decides whether the
        /// form closes or is unlocked for another try.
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
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, MethodInfo.GetCurrentMethod());
                // Only a failure while starting the worker ends up here; errors inside DoWork
                // arrive later through RunWorkerCompleted instead.
                AfterAction(false);
            }
        }

        /// <summary>
        /// Disables the certificate group and both buttons so nothing can change the certificate or
        /// close the form while the worker runs.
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
        /// Restores the controls only on failure, because a successful run closes the form and
        /// needs no reset.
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

        /// <summary>
        /// Runs off the UI thread; any exception thrown here reaches workerSend_RunWorkerCompleted
        /// as e.Error instead of crashing the form. Progress goes 10, 75, then 100.
        /// </summary>
        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // A visible certificate group with no certificate selected aborts the run, which the
            // completion handler reports as an error.
            if (pnlCertificate.Visible)
                if (selectedCertificate == null)
                    throw new InvalidOperationException("Certificado não selecionado");

            worker.ReportProgress(10, "Iniciando processo de cancelamento do documento fiscal. NÃO FECHE ESTÁ JANELA.");

            GenerateXmlRequest serviceGenerateRequest = new GenerateXmlRequest();
            serviceGenerateRequest.invoiceData = invoiceData;
            // The API returns unsigned XML because signing happens locally with
            // selectedCertificate further down.
            serviceGenerateRequest.signXml = false;
            serviceGenerateRequest.methodRequest = (int)EnumMethodRequest.Cancel;

            JsonWebClient jsonWebClientGen = new JsonWebClient();
            jsonWebClientGen.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
            // 180000 ms is a three-minute limit for each API call.
            jsonWebClientGen.TimeOutMilliseconds = 180000;

            GenerateXmlResponse generateXmlResponse = jsonWebClientGen.PostObjReturnObject<GenerateXmlResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/GenerateXml"), serviceGenerateRequest);

            // When the API cannot build the XML, its error message goes back to the caller and no
            // SOAP request is sent.
            if (!generateXmlResponse.success)
            {
                this.ServiceResponse.success = true;
                this.ServiceResponse.invoiceData = invoiceData;
                this.ServiceResponse.message = this.ServiceResponse.errorMessage = generateXmlResponse.errorMessage;
                OnLog(MethodInfo.GetCurrentMethod(), "SignAndCancel [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(this.ServiceResponse.Invoice), generateXmlResponse));

                worker.ReportProgress(100, "Finalizado");
                e.Result = ServiceResponse;
            }
            else
            {
                RalsaZo.InvoiceIssuer.Business.SoapClient soapClient = Service.ErpFactory.CreateSoapClient();
                ProviderService providerService = Service.ErpFactory.CreateProviderService(soapClient);

                string xmlSigned = providerService.Sign(generateXmlResponse.provider, generateXmlResponse.xml, selectedCertificate);

                XmlDocument xmlSignedDoc = new XmlDocument();
                // Loading the signed XML into a document throws if the text is not well-formed,
                // and that error reaches the completion handler.
                xmlSignedDoc.LoadXml(xmlSigned);

                Request issuerRequest = soapClient.buildRequest(Service.ErpFactory.CreateIssuerRequestInfo(0), generateXmlResponse.provider, xmlSigned, null, selectedCertificate, xmlSignedDoc);
                // An empty or null reply counts as no connection; any non-empty reply is forwarded
                // to the API for interpretation.
                string xmlRetorno = issuerRequest.post(Service.ErpFactory.CreateIssuerRequestInfo(0), string.Empty);

                worker.ReportProgress(75, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");
                if (string.IsNullOrEmpty(xmlRetorno))
                {
                    this.ServiceResponse.success = true;
                    this.ServiceResponse.invoiceData = invoiceData;
                    this.ServiceResponse.message = this.ServiceResponse.errorMessage = "Não foi possível estabelecer conexão com a SEFAZ.";
                    OnLog(MethodInfo.GetCurrentMethod(), "SignAndCancel [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(this.ServiceResponse.Invoice), xmlRetorno));
                    worker.ReportProgress(100, "Finalizado");
                    e.Result = ServiceResponse;
                }
                else
                {
                    ProcessInquireResultRequest serviceProcessInquireResultRequest = new ProcessInquireResultRequest();
                    serviceProcessInquireResultRequest.invoiceData = invoiceData;
                    serviceProcessInquireResultRequest.provider = generateXmlResponse.provider;
                    serviceProcessInquireResultRequest.invoiceID = invoiceBasicInfo.InvoiceID;
                    // The certificate's details, not the certificate itself, are serialized to
                    // JSON and passed through Parser.ToBase64.
                    serviceProcessInquireResultRequest.certificate = RalsaZo.Library.Parser.ToBase64(JsonConvert.SerializeObject(new CertificateInfo(selectedCertificate.X509Certificate)));
                    serviceProcessInquireResultRequest.xmlRequest = generateXmlResponse.xml;
                    serviceProcessInquireResultRequest.xmlResponse = xmlRetorno;
                    serviceProcessInquireResultRequest.useDesktop = true;
                    serviceProcessInquireResultRequest.methodRequest = serviceGenerateRequest.methodRequest;

                    jsonWebClientGen = new JsonWebClient();
                    jsonWebClientGen.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                    jsonWebClientGen.TimeOutMilliseconds = 180000;
                    ProcessInquireResultResponse serviceProcessInquireResultResponse = jsonWebClientGen.PostObjReturnObject<ProcessInquireResultResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/ProcessDesktopResults"), serviceProcessInquireResultRequest);
                    // The form's invoice data is replaced with the API's version before success is
                    // checked, so both outcomes below report the updated data.
                    invoiceBasicInfo = serviceProcessInquireResultResponse.invoice;
                    invoiceData = serviceProcessInquireResultResponse.invoiceData;

                    serviceProcessInquireResultResponse.methodRequest = serviceProcessInquireResultRequest.methodRequest;

                    if (!serviceProcessInquireResultResponse.success)
                    {
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceData = invoiceData;
                        this.ServiceResponse.message = this.ServiceResponse.errorMessage = serviceProcessInquireResultResponse.errorMessage;
                        this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(serviceProcessInquireResultResponse);
                        OnLog(MethodInfo.GetCurrentMethod(), "SignAndCancel [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(this.ServiceResponse.Invoice), serviceProcessInquireResultResponse));
                        worker.ReportProgress(100, "Finalizado");
                        e.Result = ServiceResponse;
                    }
                    else
                    {
                        // Clearing message leaves the caller an empty message on success; Invoice
                        // and invoiceID come from the API response.
                        this.ServiceResponse.message = null;
                        this.ServiceResponse.success = true;
                        this.ServiceResponse.invoiceID = invoiceBasicInfo.InvoiceID;
                        this.ServiceResponse.Invoice = invoiceBasicInfo;
                        this.ServiceResponse.invoiceData = invoiceData;
                        this.ServiceResponse.SendResponse = JsonConvert.SerializeObject(serviceProcessInquireResultResponse);

                        worker.ReportProgress(100, "Finalizado");
                        OnLog(MethodInfo.GetCurrentMethod(), "SignAndCancel [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(this.ServiceResponse.Invoice), xmlRetorno));
                        e.Result = ServiceResponse;
                    }
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread by BackgroundWorker, so the progress bar and status label can be
        /// updated directly.
        /// </summary>
        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pBarStatus.Value = e.ProgressPercentage;
            lblStatus.Text = e.UserState == null ? null : e.UserState.ToString();
        }

        /// <summary>
        /// An error keeps the dialog open and unlocked so the user can retry or cancel; a result
        /// closes the form with OK and makes it the response ShowDialog returns.
        /// </summary>
        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, MethodInfo.GetCurrentMethod());
                AfterAction(false);
            }
            else
            {
                SignAndSendResponse result = (SignAndSendResponse)e.Result;
                AfterAction(result.success);
                this.ServiceResponse = result;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        private void OnLog(MethodBase method, string message, string details)
        {
            Log.WriteInformation(message, method, details);
        }
        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            Log.WriteInformation(message, MethodInfo.GetCurrentMethod(), details);
        }
        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {

            string certificatesFolder = IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), "ResourcesOmegaNF\\CertificatesCA");
        }

        /// <summary>
        /// Only the Cancel button closes the form in normal use because the designer turns the
        /// control box off; it restores the cancelled response over any earlier validation message.
        /// </summary>
        private void Cancel()
        {
            //feedback
            this.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));

            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// The selection is saved before the run starts, so it stays saved even if the cancellation
        /// fails.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(this.ServiceRequest.installId, this.ServiceRequest.installationDomain, this.selectedCertificate);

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

        /// <summary>
        /// Keeps an invoice and its XML in private properties that only the constructor sets.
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
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when disposing is true, so nothing is released
            // on the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        // <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.lblName = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblNfeType = new System.Windows.Forms.Label();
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
            this.pnlButtons.Location = new System.Drawing.Point(0, 391);
            this.pnlButtons.Margin = new System.Windows.Forms.Padding(4);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Padding = new System.Windows.Forms.Padding(4);
            this.pnlButtons.Size = new System.Drawing.Size(667, 80);
            this.pnlButtons.TabIndex = 5;
            this.pnlButtons.TabStop = false;
            // 
            // pBarStatus
            // 
            this.pBarStatus.Location = new System.Drawing.Point(20, 17);
            this.pBarStatus.Margin = new System.Windows.Forms.Padding(4);
            this.pBarStatus.Name = "pBarStatus";
            this.pBarStatus.Size = new System.Drawing.Size(281, 14);
            this.pBarStatus.TabIndex = 3;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.Location = new System.Drawing.Point(17, 36);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(340, 34);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "[status]";
            // 
            // btnAction
            // 
            this.btnAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAction.Image = global::CyraRel.Properties.Resources.confirm_16x16;
            this.btnAction.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAction.Location = new System.Drawing.Point(364, 33);
            this.btnAction.Margin = new System.Windows.Forms.Padding(4);
            this.btnAction.Name = "btnAction";
            this.btnAction.Size = new System.Drawing.Size(145, 34);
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
            this.btnCancel.Location = new System.Drawing.Point(517, 33);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(132, 34);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSelectCertificate
            // 
            this.btnSelectCertificate.Location = new System.Drawing.Point(208, 69);
            this.btnSelectCertificate.Margin = new System.Windows.Forms.Padding(4);
            this.btnSelectCertificate.Name = "btnSelectCertificate";
            this.btnSelectCertificate.Size = new System.Drawing.Size(189, 42);
            this.btnSelectCertificate.TabIndex = 6;
            this.btnSelectCertificate.Text = "Selecionar certificado...";
            this.btnSelectCertificate.UseVisualStyleBackColor = true;
            this.btnSelectCertificate.Click += new System.EventHandler(this.btnSelectCertificate_Click);
            // 
            // radTypeA3
            // 
            this.radTypeA3.AutoSize = true;
            this.radTypeA3.Checked = true;
            this.radTypeA3.Location = new System.Drawing.Point(32, 38);
            this.radTypeA3.Margin = new System.Windows.Forms.Padding(4);
            this.radTypeA3.Name = "radTypeA3";
            this.radTypeA3.Size = new System.Drawing.Size(94, 20);
            this.radTypeA3.TabIndex = 7;
            this.radTypeA3.TabStop = true;
            this.radTypeA3.Text = "A3 (Token)";
            this.radTypeA3.UseVisualStyleBackColor = true;
            // 
            // radTypeA1
            // 
            this.radTypeA1.AutoSize = true;
            this.radTypeA1.Location = new System.Drawing.Point(32, 80);
            this.radTypeA1.Margin = new System.Windows.Forms.Padding(4);
            this.radTypeA1.Name = "radTypeA1";
            this.radTypeA1.Size = new System.Drawing.Size(101, 20);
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
            this.pnlCertificate.Location = new System.Drawing.Point(20, 154);
            this.pnlCertificate.Margin = new System.Windows.Forms.Padding(4);
            this.pnlCertificate.Name = "pnlCertificate";
            this.pnlCertificate.Padding = new System.Windows.Forms.Padding(4);
            this.pnlCertificate.Size = new System.Drawing.Size(629, 236);
            this.pnlCertificate.TabIndex = 8;
            this.pnlCertificate.TabStop = false;
            this.pnlCertificate.Text = "Tipo de certificado";
            // 
            // pnlSelectedCertificate
            // 
            this.pnlSelectedCertificate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSelectedCertificate.Controls.Add(this.checkBox1);
            this.pnlSelectedCertificate.Controls.Add(this.lblName);
            this.pnlSelectedCertificate.Controls.Add(this.pictureBox2);
            this.pnlSelectedCertificate.Location = new System.Drawing.Point(32, 132);
            this.pnlSelectedCertificate.Margin = new System.Windows.Forms.Padding(4);
            this.pnlSelectedCertificate.Name = "pnlSelectedCertificate";
            this.pnlSelectedCertificate.Padding = new System.Windows.Forms.Padding(4);
            this.pnlSelectedCertificate.Size = new System.Drawing.Size(571, 97);
            this.pnlSelectedCertificate.TabIndex = 9;
            this.pnlSelectedCertificate.TabStop = false;
            this.pnlSelectedCertificate.Text = "Certificado";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(8, 70);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(204, 20);
            this.checkBox1.TabIndex = 3;
            this.checkBox1.Text = "Salvar seleção de certificado";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // lblName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblName.Location = new System.Drawing.Point(71, 22);
            this.lblName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(492, 54);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "[name]";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::CyraRel.Properties.Resources.certificate_32x32;
            this.pictureBox2.Location = new System.Drawing.Point(8, 23);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(52, 39);
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 112);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 16);
            this.label1.TabIndex = 9;
            this.label1.Text = "Tipo de Nota:";
            // 
            // lblNfeType
            // 
            this.lblNfeType.AutoSize = true;
            this.lblNfeType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNfeType.Location = new System.Drawing.Point(120, 112);
            this.lblNfeType.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNfeType.Name = "lblNfeType";
            this.lblNfeType.Size = new System.Drawing.Size(52, 17);
            this.lblNfeType.TabIndex = 10;
            this.lblNfeType.Text = "label2";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.DarkGray;
            this.panel1.Location = new System.Drawing.Point(0, 82);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(667, 2);
            this.panel1.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(16, 58);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(277, 18);
            this.label2.TabIndex = 13;
            this.label2.Text = "Emissor de Nota Fiscal Eletrônica";
            // 
            // pictureAppLogo
            // 
            this.pictureAppLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right)));
            this.pictureAppLogo.Image = global::CyraRel.Properties.Resources.placeholder_130x60;
            this.pictureAppLogo.Location = new System.Drawing.Point(485, 4);
            this.pictureAppLogo.Margin = new System.Windows.Forms.Padding(4);
            this.pictureAppLogo.Name = "pictureAppLogo";
            this.pictureAppLogo.Size = new System.Drawing.Size(173, 74);
            this.pictureAppLogo.TabIndex = 14;
            this.pictureAppLogo.TabStop = false;
            // 
            // SignAndSendForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(667, 471);
            this.ControlBox = false;
            this.Controls.Add(this.pictureAppLogo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblNfeType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlCertificate);
            this.Controls.Add(this.pnlButtons);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignAndSendForm";
            this.Text = "Emissor de Nota Fiscal Eletrônica";
            this.Load += new System.EventHandler(this.SignAndCancelForm_Load);
            this.pnlButtons.ResumeLayout(false);
            this.pnlCertificate.ResumeLayout(false);
            this.pnlCertificate.PerformLayout();
            this.pnlSelectedCertificate.ResumeLayout(false);
            this.pnlSelectedCertificate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAppLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
