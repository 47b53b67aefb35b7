/*
 * Sends a start-to-end number range, with a justification, to the invoice issuer's SkipNumber call
 * and returns the outcome to the caller. The static ShowDialog stores the request, and Load checks
 * its fields and builds requestInvoice. The certificate is either reused from the saved one for
 * the install (which starts the call at once) or picked by the user before pressing btnAction.
 * DoAction runs the call on a BackgroundWorker, and its completion handler stores ServiceResponse
 * and closes the dialog so ShowDialog can hand the response back.
 */
using RalsaZo.Interfaces.Security.Certificates;
using CyraRel.Models;
using CyraRel.OmegaNFHelper;
using CyraRel.Properties;
using CyraRel.Utils;
using CyraRel.Service;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Base;
using RalsaZo.InvoiceIssuer.Models.Validation;
using RalsaZo.Library;

namespace CyraRel
{
    public partial class SkipNumberForm : Form
    {        
        #region Atributos

        /// <summary>
        /// Set either from the saved certificate in Load or by SelectCertificate; null means none
        /// is chosen, and DoWork then throws instead of calling the service.
        /// </summary>
        private ICertificate selectedCertificate;

        /// <summary>
        /// Assigned by the static ShowDialog before the form is shown; Load dereferences it at
        /// once, so it must not be null.
        /// </summary>
        private Models.SkipNumberRequest ServiceRequest { get; set; }
        /// <summary>
        /// Starts as a cancelled response and is replaced by Cancel, by Load on bad input, or by
        /// the worker result; the static ShowDialog reads it after the dialog closes.
        /// </summary>
        private SkipNumberResponse ServiceResponse { get; set; }

        /// <summary>
        /// Built in Load from ServiceRequest; DoWork attaches the certificate to it just before
        /// sending.
        /// </summary>
        private RequestInvoice requestInvoice { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so the title, icon and logo read
        /// below are already loaded.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        #endregion

        /// <summary>
        /// InitializeComponent must run first, because the following lines set properties on
        /// controls it creates.
        /// </summary>
        public SkipNumberForm()
        {
            InitializeComponent();

            this.Text = this.appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
            this.StartPosition = FormStartPosition.CenterScreen;

            // The status label and progress bar stay empty and hidden until BeforeAction; the 0 to
            // 100 range matches the 75 and 100 values DoWork reports.
            this.lblStatus.Text = string.Empty;
            this.pBarStatus.Visible = false;
            this.pBarStatus.Minimum = 0;
            this.pBarStatus.Maximum = 100;
        }

        /// <summary>
        /// The response is pre-set to a cancelled result, so any close path that does not replace
        /// it still reports failure; ShowDialog blocks until the form closes, and Load runs inside
        /// it.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, Models.SkipNumberRequest serviceRequest, out SkipNumberResponse serviceResponse)
        {
            var frmSkipNumberNF = new SkipNumberForm();
            frmSkipNumberNF.ServiceRequest = serviceRequest;
            frmSkipNumberNF.ServiceResponse = new SkipNumberResponse(new BaseResponse(false, "Operação cancelada."));
            frmSkipNumberNF.Focus();
            var dgResult = frmSkipNumberNF.ShowDialog(owner);

            serviceResponse = frmSkipNumberNF.ServiceResponse;

            return dgResult;
        }

        private void SkipNumberForm_Load(object sender, EventArgs e)
        {
            btnAction.Visible = false;
            this.pnlSelectedCertificate.Visible = false;

            var serviceRequest = ServiceRequest;

            // With no embedded request the form closes with Cancel during Load and never shows a
            // certificate choice.
            if (string.IsNullOrEmpty(serviceRequest.OmegaNFSkipNumberRequest))
            {
                this.ServiceResponse = new SkipNumberResponse(new BaseResponse(false, "SkipNumberRequest não informado."));
                UtilsDesktop.ShowCriticalError(this, "SkipNumberRequest não informado.", exception: null, method: MethodBase.GetCurrentMethod());
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else
            {
                // The JSON round trip copies values from the Models request into the helper
                // request by matching property names; properties missing from the target type are
                // dropped.
                var jsonvalue = JsonConvert.SerializeObject(serviceRequest);
                OmegaNFHelper.SkipNumberRequest skipNumberRequest =
                    JsonConvert.DeserializeObject<OmegaNFHelper.SkipNumberRequest>(jsonvalue);

                skipNumberRequest.requestInvoice = new RequestInvoice();

                skipNumberRequest.requestInvoice.skipNumber = new SkipNumber();
                skipNumberRequest.requestInvoice.skipNumber.EndNumber = skipNumberRequest.EndNumber.ToString();
                skipNumberRequest.requestInvoice.skipNumber.StartNumber = skipNumberRequest.StartNumber.ToString();
                skipNumberRequest.requestInvoice.skipNumber.Year = skipNumberRequest.Year.ToString();
                skipNumberRequest.requestInvoice.skipNumber.Justification = skipNumberRequest.Justification;
                skipNumberRequest.requestInvoice.skipNumber.InvoiceSerie = skipNumberRequest.Serie.ToString();
                skipNumberRequest.requestInvoice.skipNumber.InvoiceModel = skipNumberRequest.InvoiceModel;
                skipNumberRequest.requestInvoice.skipNumber.Cnpj = skipNumberRequest.Cnpj;
                skipNumberRequest.requestInvoice.skipNumber.StateCode = skipNumberRequest.StateIbgeCode;
                skipNumberRequest.requestInvoice.skipNumber.CityCode = skipNumberRequest.CityIbgeCode;
                // The environment is always Production here, whatever the incoming request holds.
                skipNumberRequest.requestInvoice.skipNumber.Environment = EnumEnvironment.Production;

                requestInvoice = skipNumberRequest.requestInvoice;

                StringBuilder errosDados = new StringBuilder();
                if (requestInvoice != null)
                {
                    // All checks run, and messages are collected rather than stopped at the first,
                    // so one dialog lists every problem; for example StartNumber "0" and an empty
                    // Justification give two lines.
                    if (int.Parse(requestInvoice.skipNumber.StartNumber) < 1) errosDados.Append("Número inicial não informado!\r\n");
                    if (int.Parse(requestInvoice.skipNumber.EndNumber) < 1) errosDados.Append("Número final não informado!\r\n");
                    if (string.IsNullOrEmpty(requestInvoice.skipNumber.Justification)) errosDados.Append("Justificativa não informado!\r\n");
                    if (requestInvoice.skipNumber.CityCode < 1) errosDados.Append("Código de cidade não informado!\r\n");
                    if (requestInvoice.skipNumber.StateCode < 1) errosDados.Append("Código de estado não informado!\r\n");
                }

                // A saved certificate for this install is reused and the request starts at once,
                // without waiting for btnAction, unless the data was found invalid above.
                var certificateSaved = UtilsCertificate.GetSavedCertificate(this.ServiceRequest.installId);
                if (certificateSaved != null && errosDados.Length == 0)
                {
                    this.selectedCertificate = certificateSaved;
                    // Ticking the box shows the user that the saved selection is in use.
                    this.checkBox1.Checked = true;

                    btnAction.Visible = true;
                    btnCancel.Visible = true;
                    this.pnlSelectedCertificate.Visible = true;
                    this.lblStatus.Text = string.Empty;

                    var certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                    this.lblName.Text = certificateInfo.ShortName;

                    // DoAction returns as soon as the worker starts; the completion handler closes
                    // the form later.
                    DoAction();
                }
                
                // A saved certificate is never used when errors exist. If there are no errors and
                // no saved certificate, the form stays open and waits for a certificate to be
                // picked and btnAction pressed.
                if (errosDados.Length > 0)
                {
                    errosDados.Insert(0, "Parâmetros inválidos recebidos:\r\n");
                    UtilsDesktop.ShowCriticalError(this, errosDados.ToString(), exception: null, method: MethodBase.GetCurrentMethod());
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
        }

        /// <summary>
        /// The certificate and UI are reset first, so a cancelled or failed pick leaves no stale
        /// certificate behind btnAction. The radio buttons choose A3 or A1. A null result or an
        /// exception both leave only Cancel usable and show an error; success shows the certificate
        /// name and the action button.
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
                selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);

                if (this.selectedCertificate == null)
                {
                    this.btnCancel.Visible = true;

                    this.btnAction.Visible = false;
                    this.pnlSelectedCertificate.Visible = false;
                    this.lblStatus.Text = string.Empty;

                    UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", exception: null, method: MethodBase.GetCurrentMethod());
                    return;
                }

                this.btnCancel.Visible = true;

                this.btnAction.Visible = true;
                this.pnlSelectedCertificate.Visible = true;
                this.lblStatus.Text = string.Empty;

                var certificateInfo = new CertificateInfo(selectedCertificate.X509Certificate);
                this.lblName.Text = certificateInfo.ShortName;
            }
            catch (Exception ex)
            {
                this.selectedCertificate = null;

                this.btnCancel.Visible = true;

                this.btnAction.Visible = false;
                this.pnlSelectedCertificate.Visible = false;
                this.lblStatus.Text = string.Empty;

                UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// The catch only covers failures when starting the worker; exceptions thrown inside DoWork
        /// arrive in RunWorkerCompleted as e.Error.
        /// </summary>
        private void DoAction()
        {
            BeforeAction();

            try
            {
                using (var backSkipNumber = new BackgroundWorker())
                {
                    backSkipNumber.WorkerReportsProgress = true;
                    backSkipNumber.ProgressChanged += workerSkipNumber_ProgressChanged;
                    backSkipNumber.RunWorkerCompleted += workerSkipNumber_RunWorkerCompleted;
                    backSkipNumber.DoWork += workerSkipNumber_DoWork;
                    backSkipNumber.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), exception: ex, method: MethodBase.GetCurrentMethod());
                AfterAction(success: false);
            }
        }

        /// <summary>
        /// Disabling the certificate panel and both buttons keeps a second run or a cancel from
        /// starting while the worker is busy.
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
        /// Controls are restored only on failure, so the user can retry; on success they stay
        /// disabled because the form is about to close.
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
        /// Runs on a pool thread, so it touches no controls; progress goes through ReportProgress,
        /// and any exception, including the missing-certificate one, surfaces as e.Error.
        /// </summary>
        private void workerSkipNumber_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            if (selectedCertificate == null) throw new InvalidOperationException("Certificado não selecionado");

            // The certificate is attached at run time, so whichever one is current when the worker
            // starts is sent.
            requestInvoice.certificate = selectedCertificate;

            worker.ReportProgress(75);

            var soapClient = ErpFactory.CreateSoapClient();
            var providerService = ErpFactory.CreateProviderService(soapClient);
            var invoiceIssuerBusiness = ErpFactory.CreateInvoiceIssuer(providerService);
            // Blocking on the async call is done on the worker thread, not the UI thread.
            var responseSkipNumberInvoice = invoiceIssuerBusiness.SkipNumber(requestInvoice).GetAwaiter().GetResult();

            if (!responseSkipNumberInvoice.success)
            {
                // The logged XML is the request XML when present, otherwise the response's XML
                // property.
                OnLog(MethodBase.GetCurrentMethod(), "Erro na inutilização de NF", string.Format("id_invoice_model={0} / Erro=({1}) {2} / XML={3}", requestInvoice.skipNumber.InvoiceModel, responseSkipNumberInvoice.code, responseSkipNumberInvoice.description, responseSkipNumberInvoice?.file?.request?.xml != null ? responseSkipNumberInvoice.file.request.xml : responseSkipNumberInvoice.XML));
            }

            worker.ReportProgress(100, "Finalizado");

            ServiceResponse = new SkipNumberResponse(new BaseResponse(responseSkipNumberInvoice.success, responseSkipNumberInvoice.description));
            // A non-empty errors list replaces the description as the message, joined with CRLF;
            // errors "a" and "b" give "a\r\nb".
            if (responseSkipNumberInvoice.errors?.FirstOrDefault() != null) ServiceResponse.message = string.Join("\r\n", responseSkipNumberInvoice.errors.Select(error => error.message));

            var nfResponse = new NFResponse();
            nfResponse.Success = ServiceResponse.success;
            nfResponse.Message = ServiceResponse.message;
            // A non-numeric code becomes 666; for example "135" gives 135 and "" gives 666.
            nfResponse.Code = int.TryParse(responseSkipNumberInvoice.code, out int code) ? code : 666;
            nfResponse.Protocol = responseSkipNumberInvoice.protocol;
            nfResponse.SentXml = responseSkipNumberInvoice?.file?.request?.xml;
            nfResponse.ReceivedXml = responseSkipNumberInvoice?.file?.response?.xml;

            // The serialized NFResponse is what the caller reads from the returned
            // SkipNumberResponse.
            ServiceResponse.OmegaNFSkipNumberResponse = Converter.Serialize(nfResponse);

            worker.ReportProgress(100, "Finalizado");

            e.Result = ServiceResponse;
        }
        /// <summary>
        /// A null UserState sets the label text to null, so the 75 report, which passes no state,
        /// clears the status text.
        /// </summary>
        private void workerSkipNumber_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pBarStatus.Value = e.ProgressPercentage;
            this.lblStatus.Text = (e.UserState != null ? e.UserState.ToString() : null);
        }

        /// <summary>
        /// On an exception the error is shown and the form stays open for a retry. Otherwise the
        /// dialog closes with OK even when the service reported failure; the success flag travels
        /// inside the response.
        /// </summary>
        private void workerSkipNumber_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, MethodBase.GetCurrentMethod());
                AfterAction(success: false);
            }
            else
            {
                var erpResponseSkipNumber = (SkipNumberResponse)e.Result;
                AfterAction(success: erpResponseSkipNumber.success);

                this.ServiceResponse = erpResponseSkipNumber;

                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void OnLog(MethodBase method, String message, string details)
        {
            Log.WriteInformation(message, method, details);
        }

        private void OnLogEvent(String message, string details, long elapsedTime)
        {
            Log.WriteInformation(message, MethodBase.GetCurrentMethod(), details);
        }

        private void WebserviceCommunicationProblemEvent(String url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            String certificateCA = RalsaZo.Library.IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);
        }

        /// <summary>
        /// Any earlier response is overwritten with a cancelled one; btnCancel is disabled while
        /// the worker runs, so this cannot happen mid-call.
        /// </summary>
        private void Cancel()
        {
            this.ServiceResponse = new SkipNumberResponse(new BaseResponse(false, "Operação cancelada."));
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// btnAction is only visible once a certificate has been set, either from the saved one or
        /// by SelectCertificate.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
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
    }
}
