/*
 * Runs a modal dialog that signs and sends an event for a fiscal document described by a JSON
 * request. ShowDialog seeds a cancelled response, then the Load handler deserializes the request,
 * checks its source ID and invoice model, and either starts sending at once with a saved
 * certificate or waits for the user to pick one. Sending runs on a BackgroundWorker: the issuer
 * API generates the event XML, it is signed locally with the chosen certificate and posted, and
 * the raw reply goes back to the API to be processed. The worker's result becomes ServiceResponse,
 * which ShowDialog hands back through its out parameter once the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CyraRel.Models;
using Newtonsoft.Json;
using CyraRel.Service;
using RalsaZo.Business.Fiscal;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using CyraRel.Utils;
using RalsaZo.Interfaces.Security.Certificates;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using RalsaZo.Library;
using CyraRel.Properties;

namespace CyraRel
{
    public partial class SignAndEventForm : Form
    {
        public SignAndEventForm()
        {
            // Branding from the global configuration is applied after InitializeComponent, because
            // the title, icon and logo controls must exist first; status text and the progress bar
            // stay hidden until a send begins.
            InitializeComponent();

            Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;

            this.StartPosition = FormStartPosition.CenterScreen;
            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;
        }

        /// <summary>
        /// Static entry point. The response is preset to a failed "Processo cancelado" result, so
        /// any close path that does not replace it reports cancellation. ShowDialog blocks until
        /// the form closes, so the out value read afterwards is whatever Load, Cancel or the
        /// worker's completion assigned last.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, SignAndSendRequest serviceRequest, out SignAndSendResponse serviceResponse)
        {
            SignAndEventForm frmSend = new SignAndEventForm();
            frmSend.ServiceRequest = serviceRequest;
            frmSend.ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));

            frmSend.Focus();
            var dr = frmSend.ShowDialog(owner);

            serviceResponse = frmSend.ServiceResponse;

            return dr;
        }

        /// <summary>
        /// Must be set before the form loads, since the Load handler reads OmegaNFSendRequest from
        /// it.
        /// </summary>
        private CyraRel.Models.SignAndSendRequest ServiceRequest { get; set; }
        private SignAndSendResponse ServiceResponse { get; set; }

        /// <summary>
        /// Filled from the deserialized request in Load and read by the worker; the worker later
        /// replaces invoiceBasicInfo and invoiceData with the values returned by the processing
        /// API.
        /// </summary>
        private RalsaZo.Models.Fiscal.Incident incident { get; set; }
        private RalsaZo.Models.Fiscal.InvoiceBasicInfo invoiceBasicInfo { get; set; }
        private string invoiceData { get; set; }

        /// <summary>
        /// Source IDs for which the request must match this application's SOURCE_ID. An ID that is
        /// zero, negative or absent from the list skips that check.
        /// </summary>
        private List<int> ValidateSourceIDList { get; set; } = new List<int> { 57, 79, 78, 93, 46, 94 };
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        /// <summary>
        /// Certificate used for signing. It is set from the saved selection in Load or by
        /// SelectCertificate, and reset to null whenever a selection fails.
        /// </summary>
        private ICertificate selectedCertificate = null;

        private class GetGenerateXmlResponse : BaseResponse
        {
            public GetGenerateXmlResponse(RalsaZo.Models.Fiscal.Invoice invoice, string xml)
            {
                this.invoice = invoice;
                this.xml = xml;
            }

            private RalsaZo.Models.Fiscal.Invoice invoice { get; set; }
            private string xml { get; set; }
        }

        private void SignAndEventForm_Load(object sender, EventArgs e)
        {
            SignAndSendRequest serviceRequest = ServiceRequest;

            // The action button and the certificate panel stay hidden until a certificate is
            // known, either saved or picked.
            btnAction.Visible = false;
            pnlSelectedCertificate.Visible = false;

            StringBuilder sbErrors = new StringBuilder();
            string invoiceModelDescription = null;

            // With no request JSON there is nothing to send, so the form records the error, shows
            // it and closes with Cancel; the else branch keeps the rest of Load from running.
            if (string.IsNullOrEmpty(serviceRequest.OmegaNFSendRequest))
            {
                ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "SignAndSendRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "SignAndSendRequest não informado.", null, System.Reflection.MethodBase.GetCurrentMethod());
                this.DialogResult = DialogResult.Cancel;
                Close();
            }
            else
            {
                OmegaNFHelper.SignAndSendRequest nfeRequest = JsonConvert.DeserializeObject<OmegaNFHelper.SignAndSendRequest>(serviceRequest.OmegaNFSendRequest);
                incident = nfeRequest.Incident;
                invoiceData = nfeRequest.InvoiceData;
                invoiceBasicInfo = nfeRequest.InvoiceBasicInfo;

                // For example, SourceID 57 is in the list, so with SOURCE_ID 79 the request is
                // rejected and Load returns early, while with SOURCE_ID 57 it passes; SourceID 10
                // is not in the list and is accepted without comparison.
                if (invoiceBasicInfo.SourceID > 0 && ValidateSourceIDList.Contains(invoiceBasicInfo.SourceID))
                {
                    if (invoiceBasicInfo.SourceID != appGlobalConfiguration.SOURCE_ID)
                    {
                        ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente."));
                        UtilsDesktop.ShowCriticalError(this, "Versão incorreta do aplicativo. Execute a versão correta e tente novamente.", null, System.Reflection.MethodBase.GetCurrentMethod());
                        this.DialogResult = DialogResult.Cancel;
                        Close();
                        return;
                    }
                }

                // Maps the numeric model to the label text. An unknown model leaves the
                // description null and adds a line to sbErrors, which blocks the automatic send
                // and is reported at the end of Load.
                switch (invoiceBasicInfo.InvoiceModel)
                {
                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.NFe:
                        invoiceModelDescription = "NF-e (Nota Fiscal Eletrônica)";
                        break;

                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.NFCe:
                        invoiceModelDescription = "NFC-e (Nota Fiscal Consumidor)";
                        break;

                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.NFSe:
                        invoiceModelDescription = "NFS-e (Nota Fiscal de Serviços)";
                        break;

                    case (int)RalsaZo.Models.Fiscal.InvoiceModelEnum.CTe:
                        invoiceModelDescription = "CT-e (Conhecimento de Transporte)";
                        break;

                    default:
                        sbErrors.AppendFormat("InvoiceModel {0} inválido\r\n", invoiceBasicInfo.InvoiceModel);
                        break;
                }

                this.lblNfeType.Text = invoiceModelDescription;

                // When a certificate is saved for this installation, manual selection is skipped.
                // The panel is filled and sending starts without a click, unless the parameters
                // were found invalid above.
                ICertificate certificate = UtilsCertificate.GetSavedCertificate(invoiceBasicInfo.InstallID);
                // Auto-send happens only when the parameters were valid. DoAction starts the
                // worker asynchronously, so Load returns before the send finishes and the
                // completion handler closes the form later.
                if (certificate != null && sbErrors.Length == 0)
                {
                    selectedCertificate = certificate;
                    checkBox1.Checked = true;

                    btnAction.Visible = true;
                    btnCancel.Visible = true;
                    pnlSelectedCertificate.Visible = true;
                    lblStatus.Text = string.Empty;

                    CertificateInfo certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                    lblName.Text = certificateInfo.ShortName;

                    DoAction();
                }

                // All collected errors are reported together under one heading line, and the form
                // closes with Cancel after storing that message as the response.
                if (sbErrors.Length > 0)
                {
                    sbErrors.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                    ServiceResponse = new SignAndSendResponse(new BaseResponse(false, sbErrors.ToString()));
                    UtilsDesktop.ShowCriticalError(this, sbErrors.ToString(), null, System.Reflection.MethodBase.GetCurrentMethod());
                    this.DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Before the picker opens, the buttons are hidden and the current certificate is cleared,
        /// so nothing can act on a stale choice. The type follows the radio buttons: A3 when
        /// radTypeA3 is checked, otherwise A1. A null result or an exception both leave only Cancel
        /// visible and show an error, while a valid selection shows both buttons and the
        /// certificate's short name.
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
                selectedCertificate = UtilsDesktop.SelectCertificate(this, (radTypeA3.Checked) ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);

                if (selectedCertificate == null)
                {
                    btnCancel.Visible = true;
                    btnAction.Visible = false;
                    pnlSelectedCertificate.Visible = false;
                    lblStatus.Text = string.Empty;

                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, System.Reflection.MethodBase.GetCurrentMethod());
                    return;
                }

                btnCancel.Visible = true;
                btnAction.Visible = true;
                pnlSelectedCertificate.Visible = true;
                lblStatus.Text = string.Empty;

                CertificateInfo certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
            }
            catch (Exception exc)
            {
                selectedCertificate = null;

                btnCancel.Visible = true;
                btnAction.Visible = false;
                pnlSelectedCertificate.Visible = false;
                lblStatus.Text = string.Empty;

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, exc.Message, exc, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// BeforeAction locks the UI first. All worker handlers are attached before RunWorkerAsync,
        /// and if the worker cannot be started the catch unlocks the UI again through
        /// AfterAction(false).
        /// </summary>
        private void DoAction()
        {
            this.BeforeAction();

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
            catch(Exception exc)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", exc.Message), exc, System.Reflection.MethodBase.GetCurrentMethod());
                this.AfterAction(false);
            }
        }

        /// <summary>
        /// Disables the certificate panel and both buttons, so the user can neither change the
        /// certificate nor start a second send while the worker runs; the progress bar is reset to
        /// zero.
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
        /// The UI is unlocked only after a failure, so the user can retry or cancel. After success
        /// the controls stay disabled because the completion handler closes the form.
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

        /// <summary>
        /// Runs on the worker thread, and any exception thrown here arrives as e.Error in
        /// workerSend_RunWorkerCompleted. The flow is: ask the API for unsigned event XML, sign it
        /// locally, post it, then send the raw reply to the API for processing. Every branch that
        /// completes places ServiceResponse in e.Result.
        /// </summary>
        private void workerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;

            if (pnlCertificate.Visible)
                if (selectedCertificate == null)
                    throw new InvalidOperationException("Certificado não selecionado");

            // Progress is reported at 10 here, at 75 after the post and at 100 at the end of each
            // branch.
            worker.ReportProgress(10, "Iniciando processo de envio de evento para o documento fiscal. NÃO FECHE ESTÁ JANELA.");

            var genXmlReq = new GenerateXmlRequest();
            genXmlReq.incident = incident;
            genXmlReq.invoiceData = invoiceData;
            genXmlReq.signXml = false;
            // signXml is false because signing is done locally with the selected certificate
            // further down.
            genXmlReq.methodRequest = (int)EnumMethodRequest.SendEvent;

            var customWb = new Utils.JsonWebClient();
            customWb.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
            // Three minutes, which is 180000 milliseconds.
            customWb.TimeOutMilliseconds = (int)TimeSpan.FromMinutes(3).TotalMilliseconds;

            GenerateXmlResponse dtoResp = customWb.PostObjReturnObject<GenerateXmlResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/GenerateEventXml"), genXmlReq);

            // If the API could not generate the XML, its error text goes into both errorMessage
            // and message, and nothing is signed or sent.
            if (!dtoResp.success)
            {
                ServiceResponse.success = true;
                ServiceResponse.invoiceData = invoiceData;
                ServiceResponse.errorMessage = ServiceResponse.message = dtoResp.errorMessage;
                this.OnLog(System.Reflection.MethodBase.GetCurrentMethod(), "SignAndEvent [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(ServiceResponse.Invoice), dtoResp));
                worker.ReportProgress(100, "Finalizado");
                e.Result = ServiceResponse;
            }
            else
            {
                SoapClient cliente = ErpFactory.CreateSoapClient();
                ProviderService providerService = ErpFactory.CreateProviderService(cliente);
                // The signed text is also parsed into an XmlDocument for buildRequest, so
                // malformed output from Sign throws here and surfaces as e.Error.
                string signedXML = providerService.Sign(dtoResp.provider, dtoResp.xml, selectedCertificate);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(signedXML);
                RalsaZo.InvoiceIssuer.Models.ViewModel.Request requestVm = cliente.buildRequest(ErpFactory.CreateIssuerRequestInfo(), dtoResp.provider, signedXML, null, selectedCertificate, doc, null);
                string respOp = requestVm.post(ErpFactory.CreateIssuerRequestInfo(), string.Empty, null);
                worker.ReportProgress(75, "Verificando a resposta da SEFAZ. NÃO FECHE ESTÁ JANELA.");
                // An empty reply from the post is treated as a failed connection, and its message
                // is returned without calling the processing API.
                if (string.IsNullOrEmpty(respOp))
                {
                    ServiceResponse.success = true;
                    ServiceResponse.invoiceData = invoiceData;
                    ServiceResponse.errorMessage = ServiceResponse.message = "Não foi possível estabelecer conexão com a SEFAZ.";
                    this.OnLog(System.Reflection.MethodBase.GetCurrentMethod(), "SignAndEvent [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(ServiceResponse.Invoice), respOp));
                    worker.ReportProgress(100, "Finalizado");
                    e.Result = ServiceResponse;
                }
                else
                {

                    // The processing API receives the original unsigned XML, the raw reply and the
                    // certificate details serialized to JSON and then base64, so it can interpret
                    // the reply.
                    ProcessInquireResultRequest pInqRequest = new ProcessInquireResultRequest();
                    pInqRequest.invoiceData = invoiceData;
                    pInqRequest.provider = dtoResp.provider;
                    pInqRequest.invoiceID = invoiceBasicInfo.InvoiceID;
                    pInqRequest.certificate = JsonConvert.SerializeObject(new CertificateInfo(selectedCertificate.X509Certificate)).ToBase64();
                    pInqRequest.xmlRequest = dtoResp.xml;
                    pInqRequest.xmlResponse = respOp;
                    pInqRequest.useDesktop = true;
                    pInqRequest.methodRequest = genXmlReq.methodRequest;

                    customWb = new Utils.JsonWebClient();
                    customWb.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                    customWb.TimeOutMilliseconds = (int)TimeSpan.FromMinutes(3).TotalMilliseconds;
                    ProcessInquireResultResponse pInqResp = customWb.PostObjReturnObject<ProcessInquireResultResponse>(new Uri(UtilsDesktop.GetInvoiceIssuerApiUrl() + "/ProcessDesktopResults"), pInqRequest);
                    // Form state is replaced with the invoice and data returned by the API, and
                    // these values are then copied into the response in both branches below.
                    invoiceBasicInfo = pInqResp.invoice;
                    invoiceData = pInqResp.invoiceData;
                    pInqResp.methodRequest = pInqRequest.methodRequest;
                    if (!pInqResp.success)
                    {
                        /*se aconteceu algum erro ao processar o xml de retorno (não confundir com erro de retorno elacionado "xml invalido"), exibir o erro*/
                        ServiceResponse.success = true;
                        ServiceResponse.invoiceData = invoiceData;
                        ServiceResponse.errorMessage = ServiceResponse.message = pInqResp.errorMessage;
                        ServiceResponse.SendResponse = JsonConvert.SerializeObject(pInqResp);
                        this.OnLog(System.Reflection.MethodBase.GetCurrentMethod(), "SignAndEvent [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(ServiceResponse.Invoice), pInqResp));
                        worker.ReportProgress(100, "Finalizado");
                        e.Result = ServiceResponse;
                    }
                    else
                    {
                        /*se NÃO aconteceu erro no processamento do retorno, prosseguir (POREM RETORNO PODE TER "ERRO DE NEGÓCIO")*/
                        ServiceResponse.message = null;
                        ServiceResponse.success = true;
                        ServiceResponse.invoiceID = invoiceBasicInfo.InvoiceID;
                        ServiceResponse.Invoice = invoiceBasicInfo;
                        ServiceResponse.invoiceData = invoiceData;
                        ServiceResponse.SendResponse = JsonConvert.SerializeObject(pInqResp);//Enviar todo o objeto pInqResp apra que o processo de estorno saiba se é CCe
                        worker.ReportProgress(100, "Finalizado");
                        this.OnLog(System.Reflection.MethodBase.GetCurrentMethod(), "SignAndEvent [response]", string.Format("invoice: {0}; response: {1}", JsonConvert.SerializeObject(ServiceResponse.Invoice), respOp));
                        e.Result = ServiceResponse;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, so it can update the controls directly. A null user state clears
        /// the status label.
        /// </summary>
        private void workerSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = ((e.UserState != null) ? e.UserState.ToString() : null);
        }

        /// <summary>
        /// On an exception the error is shown and the UI is unlocked, so the form stays open for a
        /// retry or Cancel. Otherwise the worker's response replaces ServiceResponse, and the form
        /// closes with OK whatever that response contains.
        /// </summary>
        private void workerSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, System.Reflection.MethodBase.GetCurrentMethod());
                AfterAction(false);
            }
            else
            {
                SignAndSendResponse result = (SignAndSendResponse)e.Result;

                AfterAction(result.success);
                ServiceResponse = result;
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Writes an informational log entry attributed to the given calling method.
        /// </summary>
        private void OnLog(MethodBase method, string message, string details)
        {
            Utils.Log.WriteInformation(message, method, details);
        }

        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            Utils.Log.WriteInformation(message, System.Reflection.MethodBase.GetCurrentMethod(), details);
        }

        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {
            string certFolder = IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), "ResourcesOmegaNF\\CertificatesCA");
        }

        /// <summary>
        /// Sets the same cancelled response that ShowDialog seeds, so the caller cannot tell an
        /// explicit cancel from the initial state.
        /// </summary>
        private void Cancel()
        {
            ServiceResponse = new SignAndSendResponse(new BaseResponse(false, "Processo cancelado"));
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The selection is saved for this installation before sending only when the checkbox is
        /// ticked; a saved certificate is what lets Load skip manual selection and send without a
        /// click next time.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            if (this.checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(ServiceRequest.installId, ServiceRequest.installationDomain, selectedCertificate);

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
    }
}
