/*
 * Runs a modal dialog that cancels an already issued fiscal document. The caller passes a JSON
 * request through the static ShowDialog and receives a CancelResponse back. Load decodes the
 * request and picks one of two paths. SAT coupons (CF-e) need no certificate. Other models use a
 * certificate, either a saved one, which starts the work at once, or one the user picks. DoAction
 * runs workerCancel_DoWork on a BackgroundWorker, reporting progress at 50, 75 and 100. The
 * ServiceResponse object created in ShowDialog is filled on the worker thread, handed back through
 * e.Result, and becomes the dialog's output when RunWorkerCompleted closes the form.
 */
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Library.SAT;
using CyraRel.Models;
using CyraRel.Service;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace CyraRel {
    public partial class CancelForm : Form {
        /// <summary>
        /// Input JSON set by ShowDialog before the form is shown; Load reads it, so it must not be
        /// null by then.
        /// </summary>
        private CancelRequest ServiceRequest { get; set; }
        /// <summary>
        /// Output read by ShowDialog after the dialog closes. It starts as a "cancelled" response,
        /// and the worker code mutates the same instance in place.
        /// </summary>
        private CancelResponse ServiceResponse { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so this configuration is available
        /// when the constructor sets the title, icon and logo.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        /// <summary>
        /// Stays null until Load finds a saved certificate or SelectCertificate returns one;
        /// workerCancel_DoWork refuses to run without it on the non-CF-e path.
        /// </summary>
        private ICertificate selectedCertificate = null;
        /// <summary>
        /// Set once in Load; decides whether a certificate is needed and whether the SAT fields are
        /// filled.
        /// </summary>
        private bool isCFe { get; set; }

        /// <summary>
        /// Taken from the decoded request in Load and then enriched in place with the certificate
        /// or SAT data before being sent.
        /// </summary>
        private RequestInvoice requestInvoice;

        public CancelForm() {
            InitializeComponent();
            Text = appGlobalConfiguration.APPLICATION_TITLE;
            Icon = appGlobalConfiguration.APP_ICO;
            pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            StartPosition = FormStartPosition.CenterScreen;
            lblStatus.Text = string.Empty;
            pBarStatus.Visible = false;
            pBarStatus.Minimum = 0;
            // The 0–100 range matches the percentages passed to ReportProgress by
            // workerCancel_DoWork.
            pBarStatus.Maximum = 100;
        }

        /// <summary>
        /// Seeds the response with a "Processo cancelado." failure, so closing the dialog without a
        /// completed action still yields a non-null response. The response is read before Dispose,
        /// because Dispose would release the form.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, CancelRequest serviceRequest, out CancelResponse cancelResponse) {
            var frm = new CancelForm();
            frm.ServiceRequest = serviceRequest;
            frm.ServiceResponse = new CancelResponse(new BaseResponse(false, "Processo cancelado."));

            frm.Focus();
            var result = frm.ShowDialog(owner);

            cancelResponse = frm.ServiceResponse;
            frm.Dispose();
            return result;
        }

        /// <summary>
        /// Hides the action button and the certificate panel until a certificate or the CF-e path
        /// makes them meaningful.
        /// </summary>
        private void CancelForm_Load(object sender, EventArgs e) {
            var request = ServiceRequest;

            btnAction.Visible = false;
            pnlSelectedCertificate.Visible = false;

            var erro = new StringBuilder();
            string nfType = null;

            // An empty request closes the dialog immediately with Cancel and an explanatory
            // failure response.
            if (string.IsNullOrEmpty(request.OmegaNFCancelRequest)) {
                ServiceResponse = new CancelResponse(new BaseResponse(false, "CancelRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "CancelRequest não informado.", null, MethodBase.GetCurrentMethod());
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            // The request string is a serialized SendRequest. Only its requestInvoice is kept, and
            // its invoice model drives the rest of Load.
            var sendRequest = JsonConvert.DeserializeObject<OmegaNFHelper.SendRequest>(request.OmegaNFCancelRequest);
            requestInvoice = sendRequest.requestInvoice;

            switch (requestInvoice.invoice.InvoiceModel) {
                case EnumInvoiceModel.NFE:
                    nfType = "NF-e (Nota Fiscal Eletrônica)";
                    break;
                case EnumInvoiceModel.NFCE:
                    nfType = "NFC-e (Nota Fiscal Consumidor)";
                    break;
                case EnumInvoiceModel.NFSE:
                    nfType = "NFS-e (Nota Fiscal de Serviços)";
                    break;
                case EnumInvoiceModel.CTE:
                    nfType = "CT-e (Conhecimento de Transporte Eletrônico)";
                    break;
                case EnumInvoiceModel.CFE:
                    nfType = "CF-e (Cupom Fiscal Eletrônico)";
                    break;
                // An unknown model leaves nfType null and only records the error. The form closes
                // at the end of Load, after the certificate step has been skipped.
                default:
                    erro.AppendFormat("InvoiceModel {0} inválido\r\n", requestInvoice.invoice.InvoiceModel);
                    break;
            }
            // Null-conditional access makes a missing invoice count as not CF-e here, although the
            // switch above has already read the invoice.
            isCFe = requestInvoice?.invoice?.InvoiceModel == EnumInvoiceModel.CFE;
            if (isCFe) {
                btnCancel.Visible = true;
                btnAction.Visible = true;
                pnlCertificate.Visible = false;
                lblStatus.Text = string.Empty;

                // For CF-e, a missing SAT serial number or activation code throws out of the Load
                // handler instead of closing the form with a response.
                if (string.IsNullOrEmpty(UtilsConfiguration.SatSerialNumber)) throw new InvalidOperationException("O número de série do SAT não está configurado corretamente no Desktop. Faça a configuração e tente emitir novamente.");
                requestInvoice.satSerialNumber = UtilsConfiguration.SatSerialNumber;

                if (string.IsNullOrEmpty(UtilsConfiguration.SatActivationCode)) throw new InvalidOperationException("Código de ativação do SAT não está configurado corretamente no Desktop. Faça a configuração e tente emitir novamente.");
                requestInvoice.satActivationCode = UtilsConfiguration.SatActivationCode;
            }

            lblNfeType.Text = nfType;

            // When a certificate is saved for this InstallID, cancellation starts right away from
            // Load without waiting for a button click, unless a model error was collected above.
            if (!isCFe) {
                // The lookup is keyed by the invoice's InstallID; a null result leaves the user to
                // choose A3 or A1 and press the select button.
                var savedCertificate = UtilsCertificate.GetSavedCertificate(requestInvoice.invoice.InstallID);
                if (savedCertificate != null) {
                    selectedCertificate = savedCertificate;
                    // Marks the "save selection" box when the certificate came from saved storage.
                    checkBox1.Checked = true;
                    btnAction.Visible = true;
                    btnCancel.Visible = true;
                    pnlSelectedCertificate.Visible = true;
                    lblStatus.Text = string.Empty;
                    var certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                    lblName.Text = certificateInfo.ShortName;
                    if (erro.Length == 0) DoAction();
                }
            }

            // Model errors are reported only here, after the certificate step above, which then
            // started no cancellation.
            if (erro.Length > 0) {
                // Prefixes the collected lines, e.g. "Parâmetros inválidos
                // recebidos:\r\nInvoiceModel X inválido\r\n".
                erro.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                ServiceResponse = new CancelResponse(new BaseResponse(false, erro.ToString()));
                UtilsDesktop.ShowCriticalError(this, erro.ToString(), null, MethodBase.GetCurrentMethod());
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }
        }

        /// <summary>
        /// Hides the buttons while the picker runs and clears any earlier choice first, so a
        /// cancelled or failed pick never leaves a stale certificate in place.
        /// </summary>
        private void SelectCertificate() {
            btnCancel.Visible = false;
            btnAction.Visible = false;
            pnlSelectedCertificate.Visible = false;
            lblStatus.Text = string.Empty;

            selectedCertificate = null;

            try {
                // The radio buttons choose the certificate type, A3 when the token option is
                // checked and A1 otherwise.
                selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1);
                // The user dismissed the picker; only Cancel stays usable.
                if (selectedCertificate == null) {
                    btnCancel.Visible = true;
                    btnAction.Visible = false;
                    pnlSelectedCertificate.Visible = false;
                    lblStatus.Text = string.Empty;
                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod());
                    return;
                }

                // A certificate was chosen: show its short name and enable the action.
                btnCancel.Visible = true;
                btnAction.Visible = true;
                pnlSelectedCertificate.Visible = true;
                lblStatus.Text = string.Empty;
                var certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                lblName.Text = certificateInfo.ShortName;
            } catch (Exception erro) {
                selectedCertificate = null;
                btnCancel.Visible = true;
                btnAction.Visible = false;
                pnlSelectedCertificate.Visible = false;
                lblStatus.Text = string.Empty;
                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, erro.Message, erro, MethodBase.GetCurrentMethod());
                return;
            }
        }

        /// <summary>
        /// Disables the UI through BeforeAction, then starts the worker. Only failures to start the
        /// worker are caught here; failures inside DoWork arrive in RunWorkerCompleted as e.Error.
        /// </summary>
        private void DoAction() {
            BeforeAction();
            try {
                using (var workerCancel = new BackgroundWorker()) {
                    workerCancel.WorkerReportsProgress = true;
                    workerCancel.ProgressChanged += workerCancel_ProgressChanged;
                    workerCancel.RunWorkerCompleted += workerCancel_RunWorkerCompleted;
                    workerCancel.DoWork += workerCancel_DoWork;
                    workerCancel.RunWorkerAsync();
                }
            } catch (Exception erro) {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", erro.Message), erro, MethodBase.GetCurrentMethod());
                AfterAction(false);
                return;
            }
        }

        /// <summary>
        /// Locks certificate choice and both buttons so nothing can start a second run while the
        /// worker is busy.
        /// </summary>
        private void BeforeAction() {
            lblStatus.Text = "Inicializando...";
            pnlCertificate.Enabled = false;
            btnAction.Enabled = false;
            btnCancel.Enabled = false;
            pBarStatus.Value = 0;
            pBarStatus.Visible = true;
        }

        /// <summary>
        /// Restores controls only on failure. On success the form closes right after, so nothing is
        /// re-enabled.
        /// </summary>
        private void AfterAction(bool success) {
            if (!success) {
                lblStatus.Text = string.Empty;
                pnlCertificate.Enabled = true;
                btnAction.Enabled = true;
                btnCancel.Enabled = true;
                pBarStatus.Visible = false;
            }
        }

        /// <summary>
        /// Runs off the UI thread. Exceptions thrown here are captured by BackgroundWorker and
        /// surface as e.Error in workerCancel_RunWorkerCompleted.
        /// </summary>
        private void workerCancel_DoWork(object sender, DoWorkEventArgs e) {
            var worker = (BackgroundWorker)sender;
            if (!isCFe) {
                if (selectedCertificate == null) throw new InvalidOperationException("Certificado não selecionado");
                requestInvoice.certificate = selectedCertificate;
            }

            // Reported without user state, so workerCancel_ProgressChanged clears the status label
            // at this step.
            worker.ReportProgress(50);

            #region  Chamada no Webservice

            var soapClient = ErpFactory.CreateSoapClient();
            var providerService = ErpFactory.CreateProviderService(soapClient);

            var invoiceIssuer = ErpFactory.CreateInvoiceIssuer(providerService);

            ResponseInvoice response = null;

            #region Para CF-e
            // CF-e goes to CancelSat, which always sets e.Result itself; the issuer created above
            // is not used on this path.
            if (requestInvoice.invoice.InvoiceModel == EnumInvoiceModel.CFE) {
                CancelSat(e, requestInvoice);
                return;
            }
            #endregion

            // Blocks the worker thread on the asynchronous cancel call; the thread is already off
            // the UI thread.
            response = invoiceIssuer.Cancel(requestInvoice).GetAwaiter().GetResult();

            worker.ReportProgress(75);
            if (!response.success) {
                var erroMessage = response.description;
                // Aggregate's accumulator is the first lambda argument, so messages come out
                // reversed: ["a","b","c"] gives "c\r\nb\r\na". The same pattern is used for
                // result.Message below.
                if (response?.errors?.FirstOrDefault() != null) erroMessage = response.errors.Select(error => error.message).Aggregate((errorMessage, completeErrorMessage) => completeErrorMessage + "\r\n" + errorMessage);

                // Failures are only logged here; the response is still packed and returned below,
                // carrying success false.
                OnLog(MethodBase.GetCurrentMethod(), "Erro no cancelamento de NF", string.Format("id_invoice={0} / id_invoice_model={1} / Erro=({2}) {3} / XML={4}",
                                                                                         requestInvoice.invoice.InvoiceID,
                                                                                         requestInvoice.invoice.InvoiceModel,
                                                                                         response.code,
                                                                                         erroMessage,
                                                                                         response.file == null ? string.Empty : response.file.request.xml));
            }

            var result = new OmegaNFHelper.CancelResponse();
            if (response.certificateInformation != null) result.CertificateInformation = new OmegaNFHelper.CertificateInformation {
                Issuer = response.certificateInformation.issuer,
                Subject = response.certificateInformation.subject,
                Type = response.certificateInformation.type,
                ValidityDate = response.certificateInformation.validityDate,
                UsedDesktop = true
            };
            result.Success = response.success;
            result.Message = response.description;
            if (response.errors != null && response.errors.Count > 0) result.Message = response.errors.Select(error => error.message).Aggregate((errorMessage, completeErrorMessage) => completeErrorMessage + "\r\n" + errorMessage);
            // A numeric code such as "135" becomes 135. A null or non-numeric code falls back to
            // 666.
            result.Code = int.TryParse(response.code, out int cancelStatus) ? cancelStatus : 666;
            result.Protocol = response.protocol;
            result.SentXml = response?.file?.request?.xml;
            result.ReceivedXml = response?.file?.response?.xml;
            result.ProtocolXml = response?.file?.response?.xml;

            // Fills the shared ServiceResponse, which RunWorkerCompleted then reassigns to itself
            // through e.Result.
            ServiceResponse.InvoiceJson = JsonConvert.SerializeObject(requestInvoice.invoice);
            ServiceResponse.InvoiceID = requestInvoice.invoice.InvoiceID;
            worker.ReportProgress(100, "Finalizado");
            ServiceResponse.success = result.Success;
            ServiceResponse.message = response.description;
            ServiceResponse.OmegaNFCancelResponse = JsonConvert.SerializeObject(result);
            e.Result = ServiceResponse;
            #endregion
        }

        /// <summary>
        /// Cancels a CF-e through the local SAT device rather than a certificate. Each failure sets
        /// success false, stores a message, sets e.Result and returns without throwing.
        /// </summary>
        private void CancelSat(DoWorkEventArgs e, RequestInvoice requestInvoice) {
            // SatBase.Create is given the saved activation code, brand and version; a null result
            // means no matching SAT implementation was found.
            var satBase = SatBase.Create(UtilsConfiguration.SatActivationCode, UtilsConfiguration.SatBrandEnum, UtilsConfiguration.SatVersion);
            if (satBase == null) {
                ServiceResponse.success = false;
                ServiceResponse.message = "Não foi possível encontrar um emissor de SAT com as configurações salvas.";
                e.Result = ServiceResponse;
                return;
            }

            // Copies identification from configuration and the device object into the request so
            // the issuer can build the cancel XML.
            requestInvoice.satSerialNumber = UtilsConfiguration.SatSerialNumber;
            requestInvoice.satActivationCode = UtilsConfiguration.SatActivationCode;
            requestInvoice.satIssuerCNPJ = satBase.IssuerCNPJ;
            requestInvoice.satIssuerIE = satBase.IssuerIE;
            requestInvoice.satSoftwareHouseCNPJ = satBase.SoftwareHouseCNPJ;
            requestInvoice.satLayoutVersion = satBase.LayoutVersion;

            var soapClient = ErpFactory.CreateSoapClient();
            var providerService = ErpFactory.CreateProviderService(soapClient);
            var invoiceIssuer = ErpFactory.CreateInvoiceIssuer(providerService);
            var response = invoiceIssuer.GenerateSatXmlCancel(requestInvoice);
            if (!response.success) {
                ServiceResponse.success = false;
                // The issuer's error messages are joined with ", " into a single line.
                ServiceResponse.message = string.Join(", ", response.errors.Select(errorMessage => errorMessage.message));
                e.Result = ServiceResponse;
                return;
            }

            // The key is "CFe" followed by the invoice's Danfe, e.g. Danfe "123" gives "CFe123".
            // The XML produced by the issuer is sent to the device.
            var cancelSat = satBase.Cancel($"CFe{requestInvoice.invoice.Danfe}", response?.file?.request?.xml);
            // Success is decided only by this exact device error code; any other code fails with
            // the device's message.
            var success = cancelSat.ErrorCode == "07000";
            if (!success) {
                ServiceResponse.success = false;
                ServiceResponse.message = ServiceResponse.errorMessage = cancelSat.ErrorMessage;
                e.Result = ServiceResponse;
                return;
            }

            // Stores the cancel XML, the device XML and the session code on the invoice before it
            // is serialized into InvoiceJson.
            requestInvoice.invoice.CancelXml = response?.file?.request?.xml;
            requestInvoice.invoice.CancelProtocolXml = cancelSat.Xml;
            requestInvoice.invoice.CancelProtocol = cancelSat.SessionCode.ToString();

            ServiceResponse.success = success;
            ServiceResponse.message = cancelSat.ErrorMessage;
            ServiceResponse.InvoiceJson = JsonConvert.SerializeObject(requestInvoice.invoice);
            ServiceResponse.OmegaNFCancelResponse = JsonConvert.SerializeObject(new {
                ReceivedXml = cancelSat.Xml,
                Protocol = cancelSat.SessionCode.ToString(),
                ProtocolXml = string.Empty,
                Success = success,
            });
            e.Result = ServiceResponse;
        }

        /// <summary>
        /// Runs on the UI thread. A report without user state sets the label text to null, which
        /// shows empty.
        /// </summary>
        private void workerCancel_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            pBarStatus.Value = e.ProgressPercentage;
            lblStatus.Text = e.UserState?.ToString();
        }

        /// <summary>
        /// Unhandled worker exceptions keep the dialog open with controls restored so the user can
        /// retry.
        /// </summary>
        private void workerCancel_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, MethodBase.GetCurrentMethod());
                AfterAction(false);
                return;
            }

            CancelResponse result = (CancelResponse)e.Result;
            // A returned failure also re-enables the controls, but the dialog still closes with
            // OK. The caller must check success in the response.
            AfterAction(result.success);

            ServiceResponse = result;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Forwards to the application log with the calling method for context.
        /// </summary>
        private void OnLog(MethodBase method, string message, string details) {
            Utils.Log.WriteInformation(message, method, details);
        }

        private void OnLogEvent(string message, string details, long elapsedTime) {
            Utils.Log.WriteInformation(message, MethodBase.GetCurrentMethod(), details);
        }

        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate) {
            var certificatesCA = RalsaZo.Library.IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);
        }

        /// <summary>
        /// Discards any partial result and closes with the same "cancelled" response that
        /// ShowDialog seeds.
        /// </summary>
        private void Cancel() {
            ServiceResponse = new CancelResponse(new BaseResponse(false, "Processo cancelado."));
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnAction_Click(object sender, EventArgs e) {
            DoAction();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            Cancel();
        }

        private void btnSelectCertificate_Click(object sender, EventArgs e) {
            SelectCertificate();
        }
    }
}
