/*
 * Shows a modal dialog that takes a serialized request, lets the user pick an A1 or A3
 * certificate, and sends a correction or a status inquiry for the invoice on a background worker,
 * handing a BaseResponse back to the caller. The static ShowDialog seeds a "cancelled" response,
 * and the Load handler deserializes the request, shows the invoice model and starts sending at
 * once when a saved certificate exists. DoAction runs DoWork off the UI thread, and
 * BackgroundWorker raises ProgressChanged and RunWorkerCompleted back on the UI thread. A finished
 * run stores its response and closes with OK, while an exception re-enables the controls for
 * another try. ServiceResponse is the shared state that every exit path writes before the form
 * closes.
 */
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;
using RalsaZo.Library;
using CyraRel.Models;
using CyraRel.OmegaNFHelper;
using CyraRel.Properties;
using CyraRel.Service;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class NFeForm : Form
    {
        /// <summary>
        /// Request given by the caller through ShowDialog; Load reads its serialized payload and
        /// RequestType, and btnAction_Click uses its install fields to save the certificate.
        /// </summary>
        private BaseRequest ServiceRequest { get; set; }

        /// <summary>
        /// Filled in Load from the deserialized payload; DoWork adds the selected certificate to it
        /// before sending.
        /// </summary>
        private RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice requestInvoice;

        /// <summary>
        /// Result handed back to the caller after the dialog closes; each exit path replaces it, so
        /// it starts as a "cancelled" response.
        /// </summary>
        private BaseResponse ServiceResponse { get; set; }

        /// <summary>
        /// Initialized before the constructor body runs, so the title, icon and logo are available
        /// there.
        /// </summary>
        private readonly AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        private GroupBox pnlButtons;
        private System.Windows.Forms.Button btnAction;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSelectCertificate;
        private RadioButton radTypeA3;
        private RadioButton radTypeA1;
        private GroupBox pnlCertificate;
        private Label label1;
        private Label lblNfeType;
        private Panel panel1;
        private GroupBox pnlSelectedCertificate;
        private PictureBox pictureBox2;
        private Label lblName;
        private Label lblStatus;
        private Label label2;
        private ProgressBar pbStatus;
        private CheckBox checkBox1;
        /// <summary>
        /// Null until a certificate is picked or loaded from the saved selection; DoWork refuses to
        /// send without it unless the model is SAT.
        /// </summary>
        private RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;
        private PictureBox pictureAppLogo;

        /// <summary>
        /// The configured title, icon and logo replace the designer values; the status line and
        /// progress bar stay blank until a send begins.
        /// </summary>
        public NFeForm()
        {
            this.InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;

            this.StartPosition = FormStartPosition.CenterScreen;

            this.lblStatus.Text = string.Empty;
            this.pbStatus.Visible = false;
        }

        /// <summary>
        /// Static entry point; the caller gets the form's ServiceResponse through the out parameter
        /// even when the user cancels, because a "Processo cancelado" response is set before the
        /// dialog opens.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, BaseRequest serviceRequest, out BaseResponse serviceResponse)
        {
            NFeForm f = new NFeForm();
            f.ServiceRequest = serviceRequest;
            f.ServiceResponse = new Models.SendResponse(new BaseResponse(false, "Processo cancelado"));
            f.Focus();
            DialogResult result = f.ShowDialog(owner);
            // Read after the modal loop returns and before Dispose, so the last value written by
            // Cancel, Load or RunWorkerCompleted is the one returned.
            serviceResponse = f.ServiceResponse;
            f.Dispose();
            return result;
        }

        private void NFeForm_Load(object sender, EventArgs e)
        {
            BaseRequest sendRequest = this.ServiceRequest;

            // The action button and certificate details stay hidden until a certificate is chosen
            // (or the SAT model shows the button itself).
            this.btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            // An empty payload closes the dialog with Cancel before any deserialization is tried.
            if (string.IsNullOrEmpty(sendRequest.OmegaNFRequest))
            {
                this.ServiceResponse = new BaseResponse(false, "NFRequest não informado.");
                UtilsDesktop.ShowCriticalError(this, "NFRequest não informado.", null, MethodBase.GetCurrentMethod(), null);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            else
            {
                NFRequest nfRequest;
                string tipoNota = null;

                try
                {
                    // A null result from deserialization makes the next line throw, and that
                    // exception is caught below like any other parse error.
                    nfRequest = JsonConvert.DeserializeObject<NFRequest>(sendRequest.OmegaNFRequest);
                    this.requestInvoice = nfRequest.requestInvoice;

                    // Only Correction and Inquire are supported; any other type throws into the
                    // catch below, which closes the dialog.
                    switch (this.ServiceRequest.RequestType)
                    {
                        case RequestTypeEnum.Correction:
                            btnAction.Text = "Enviar Correção";
                            break;

                        case RequestTypeEnum.Inquire:
                            btnAction.Text = "Consultar Status";
                            break;

                        default:
                            throw new InvalidOperationException($"Tipo de requisição inválido [{this.ServiceRequest.RequestType}]");
                    }
                }
                catch (Exception ex)
                {
                    this.ServiceResponse = new BaseResponse(false, $"Erro nos requisitos para emissão de nota -- {ex.Message}");
                    UtilsDesktop.ShowCriticalError(this, $"Erro nos requisitos para emissão de nota -- {ex.Message}", null, MethodBase.GetCurrentMethod(), null);
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }

                // Collects validation errors; an empty builder later means the parameters are
                // valid and an automatic send may start.
                StringBuilder sb = new StringBuilder();

                // The invoice's model takes precedence; the incident's is used only when invoice
                // or its model is null. If both are null, the switch falls to the default branch
                // and records an error.
                switch (this.requestInvoice.invoice?.InvoiceModel ?? this.requestInvoice.incident?.InvoiceModel)
                {
                    case RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal.EnumInvoiceModel.eNFe:
                        tipoNota = "NF-e (Nota Fiscal Eletrônica)";
                        break;

                    case RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal.EnumInvoiceModel.eNFCe:
                        tipoNota = "NFC-e (Nota Fiscal Consumidor)";
                        break;

                    case RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal.EnumInvoiceModel.eNFSE:
                        tipoNota = "NFS-e (Nota Fiscal de Serviços)";
                        break;
                    // SAT needs no certificate, so the certificate panel is hidden and the action
                    // button is shown directly.
                    case RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal.EnumInvoiceModel.eSAT:
                        tipoNota = "SAT";
                        btnCancel.Visible = true;
                        btnAction.Visible = true;
                        pnlCertificate.Visible = false;
                        lblStatus.Text = string.Empty;
                        break;

                    default:
                        sb.AppendFormat("InvoiceModel {0} inválido\r\n", this.requestInvoice.invoice?.InvoiceModel ?? this.requestInvoice.incident?.InvoiceModel);
                        break;
                }

                // With an unrecognized model, tipoNota is still null here, so the label shows no
                // text.
                this.lblNfeType.Text = tipoNota;

                // A certificate saved for this installId starts the send immediately, without
                // waiting for a click, unless the parameters were found invalid above.
                RalsaZo.Interfaces.Security.Certificates.ICertificate selCert =
                    UtilsCertificate.GetSavedCertificate(this.ServiceRequest.installId);
                if (selCert != null)
                {
                    this.selectedCertificate = selCert;
                    this.btnAction.Visible = true;
                    this.btnCancel.Visible = true;
                    this.pnlSelectedCertificate.Visible = true;
                    this.lblStatus.Text = string.Empty;
                    CertificateInfo certInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                    this.lblName.Text = certInfo.ShortName;

                    // Sending starts from Load without a click only when no parameter error was
                    // recorded.
                    if (sb.Length == 0)
                        this.DoAction();
                }

                // This runs after the saved-certificate block, so a bad model closes the dialog
                // with Cancel even when a saved certificate exists.
                if (sb.Length > 0)
                {
                    sb.Insert(0, "Parâmetros inválidos recebidos:\r\n");

                    this.ServiceResponse = new Models.SendResponse(new BaseResponse(false, sb.ToString()));
                    UtilsDesktop.ShowCriticalError(this, sb.ToString(), null, MethodBase.GetCurrentMethod(), null);
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread, so it touches no controls; any exception thrown here reaches
        /// RunWorkerCompleted through e.Error.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // A certificate is required for every model but SAT, whose certificate panel is hidden
            // in Load, so its request goes out without a certificate.
            if ((this.requestInvoice.invoice?.InvoiceModel ?? this.requestInvoice.incident?.InvoiceModel) != RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal.EnumInvoiceModel.eSAT)
            {
                if (this.selectedCertificate == null)
                    throw new InvalidOperationException("Certificado não selecionado");

                this.requestInvoice.certificate = this.selectedCertificate;
            }

            // The factory builds the client chain new for each send: soap client, then provider
            // service, then issuer.
            RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice resp = null;

            SoapClient soap = ErpFactory.CreateSoapClient();
            ProviderService providerService = ErpFactory.CreateProviderService(soap);
            InvoiceIssuerClient invoiceIssuer = ErpFactory.CreateInvoiceIssuer(providerService);

            BaseResponse r = null;

            switch (ServiceRequest.RequestType)
            {
                case RequestTypeEnum.Correction:
                    // The asynchronous calls are waited on synchronously; this blocks only the
                    // worker thread, not the UI.
                    resp = invoiceIssuer.Event(requestInvoice).GetAwaiter().GetResult();
                    break;

                case RequestTypeEnum.Inquire:
                    resp = invoiceIssuer.InquireInvoice(requestInvoice).GetAwaiter().GetResult();
                    break;

                default:
                    throw new InvalidOperationException($"Tipo de requisição inválido [{ServiceRequest.RequestType}]");
            }

            // Always an InquireResponse, even for corrections, which is why the cast in the
            // Inquire branch below cannot yield null.
            NFResponse nfResp = new OmegaNFHelper.InquireResponse();
            if (resp.certificateInformation != null)
                nfResp.CertificateInformation =
                    new CertificateInformation
                    {
                        Issuer = resp.certificateInformation.issuer,
                        Subject = resp.certificateInformation.subject,
                        Type = resp.certificateInformation.type,
                        ValidityDate = resp.certificateInformation.validityDate,
                        UsedDesktop = true
                    };

            // Code "204" counts as a failure whatever success flag came back; for example, code
            // "204" with success true ends as Success false, Code 204.
            if(resp.code == "204")
                resp.success = false;

            nfResp.Success = resp.success;
            nfResp.Message = resp.description;
            // A code that is not an integer is replaced by 666; for example, "100" becomes 100,
            // while "" or "abc" becomes 666.
            nfResp.Code = int.TryParse(resp.code, out int code) ? code : 666;
            nfResp.Protocol = resp.protocol;
            nfResp.SentXml = resp?.file?.request?.xml;
            nfResp.ReceivedXml = resp?.file?.response?.xml;
            // The payload is serialized here, so the error-list message set below changes only
            // r.message, not the Message inside OmegaNFResponse.
            r = new BaseResponse(resp.success, resp.description) { OmegaNFResponse = Converter.Serialize(nfResp) };

            if (!resp.success)
            {
                // If there are errors, their messages replace the description, one per line; for
                // example, errors "A" and "B" give "A\r\nB".
                if (resp.errors?.FirstOrDefault() != null)
                    r.message = string.Join("\r\n", resp.errors.Select(error => error.message));
                e.Result = r;
                worker.ReportProgress(100, "Finalizado");
            }
            else
            {
                // For inquiries, the XML field is cleared and the payload serialized again, so the
                // XML is left out of the response.
                if (this.ServiceRequest.RequestType == RequestTypeEnum.Inquire)
                {
                    var tempNFResp = nfResp as OmegaNFHelper.InquireResponse;
                    tempNFResp.XML = string.Empty;
                    r.OmegaNFResponse = Converter.Serialize(tempNFResp);
                }

                worker.ReportProgress(100, "Finalizado");
                e.Result = r;
            }
        }

        /// <summary>
        /// Raised on the UI thread; DoWork reports only 100 with "Finalizado".
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = e.UserState?.ToString();
        }

        /// <summary>
        /// An exception keeps the dialog open and re-enables the controls so the user can retry; a
        /// completed run always closes with OK, and the success flag is carried only inside
        /// ServiceResponse.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, $"Erro no processo de envio: {e.Error.Message}", e.Error, MethodBase.GetCurrentMethod(), null);
                this.AfterAction(false);
            }
            else
            {
                var result = (BaseResponse)e.Result;
                AfterAction(result.success);
                this.ServiceResponse = result;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnAction_Click(object sender, EventArgs e)
        {
            // The selection is saved before sending, so a later dialog with the same installId
            // loads it in Load and sends at once.
            if (this.checkBox1.Checked)
                UtilsCertificate.SaveSelectedCertificate(this.ServiceRequest.installId, this.ServiceRequest.installationDomain, selectedCertificate);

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

        /// <summary>
        /// Disables the certificate panel and both buttons so no second send or certificate change
        /// can start while the worker runs.
        /// </summary>
        private void BeforeAction()
        {
            this.lblStatus.Text = "Inicializando...";
            this.pnlCertificate.Enabled = false;
            this.btnAction.Enabled = false;
            this.btnCancel.Enabled = false;
            this.pbStatus.Value = 0;
            this.pbStatus.Visible = true;
        }

        /// <summary>
        /// Restores the controls only on failure; on success the form closes, so nothing needs
        /// re-enabling.
        /// </summary>
        private void AfterAction(bool success)
        {
            if (!success)
            {
                this.lblStatus.Text = string.Empty;
                this.pnlCertificate.Enabled = true;
                this.btnAction.Enabled = true;
                this.btnCancel.Enabled = true;
                this.pbStatus.Visible = false;
            }
        }

        private void DoAction()
        {
            this.BeforeAction();

            try
            {
                // The catch below covers only failures while setting up and starting the worker;
                // errors inside DoWork arrive in RunWorkerCompleted instead.
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.WorkerReportsProgress = true;
                    worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
                    worker.DoWork += new DoWorkEventHandler(DoWork);
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, $"Erro ao iniciar o processo de envio -- {ex.Message}", ex, MethodBase.GetCurrentMethod(), null);
                this.AfterAction(false);
            }
        }

        /// <summary>
        /// Forwards a message to the information log, tagged with the given method.
        /// </summary>
        private void OnLog(MethodBase method, string message, string details)
        {
            Log.WriteInformation(message, method, details);
        }

        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            Log.WriteInformation(message, MethodBase.GetCurrentMethod(), details);
        }

        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {
            string caFolder = RalsaZo.Library.IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);
        }

        /// <summary>
        /// Overwrites any earlier response so the caller gets a "cancelled" result with
        /// DialogResult.Cancel.
        /// </summary>
        private void Cancel()
        {
            this.ServiceResponse = new BaseResponse(false, "Processo cancelado");
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Clears the previous selection and hides the action controls first, so a failed or
        /// aborted pick never leaves an old certificate active.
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
                // The A3 radio button chooses the certificate type; otherwise A1 is used.
                this.selectedCertificate = UtilsDesktop.SelectCertificate(this,
                    this.radTypeA3.Checked ? Models.CertificateTypeEnum.A3 : Models.CertificateTypeEnum.A1, false);

                // A null result means nothing was picked; Cancel stays available while sending
                // stays hidden.
                if (this.selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;
                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;
                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod(), null);
                    return;
                }

                this.btnAction.Visible = true;
                this.btnCancel.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;
                CertificateInfo certInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
                this.lblName.Text = certInfo.ShortName;
            }
            catch (Exception ex)
            {
                // Any error while picking resets to the same state as a null pick before the error
                // is shown.
                this.selectedCertificate = null;
                this.btnCancel.Visible = true;
                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;
                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod(), null);
                return;
            }
        }
    }
}
