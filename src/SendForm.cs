/*
 * Runs a modal dialog that turns a JSON send request into an issued fiscal document and hands a
 * result object back to the caller. The static ShowDialog seeds a cancelled response. Load
 * deserializes the request, labels the document model, and either prepares a SAT-based CF-e send
 * or looks for a saved certificate for the other models. DoAction runs workerSend_DoWork on a
 * BackgroundWorker; that method fills the shared ServiceResponse and returns it as e.Result, and
 * workerSend_RunWorkerCompleted stores it and closes the form with OK. A non-CF-e send needs
 * selectedCertificate, which comes either from the saved certificate in Load or from
 * SelectCertificate.
 */
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Base;
using RalsaZo.InvoiceIssuer.Models.Validation;
using RalsaZo.Library.SAT;
using CyraRel.Models;
using CyraRel.OmegaNFHelper;
using CyraRel.Service;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using ErrorMessage = RalsaZo.InvoiceIssuer.Models.Validation.ErrorMessage;
using Log = CyraRel.Utils.Log;

namespace CyraRel
{
  public partial class SendForm : Form
  {
    /// <summary>
    /// Caller's input, set by ShowDialog before the form is shown; Load reads its JSON send request
    /// and btnAction_Click reads its install fields.
    /// </summary>
    private CyraRel.Models.SendRequest ServiceRequest { get; set; }

    /// <summary>
    /// Result handed back through ShowDialog; starts as a cancelled response and is replaced or
    /// edited by Load's error paths, Cancel, the worker and RunWorkerCompleted.
    /// </summary>
    private CyraRel.Models.SendResponse ServiceResponse { get; set; }
    /// <summary>
    /// Invoice request taken from the deserialized JSON; the worker writes the certificate, SAT
    /// settings and issued data into it, so it is shared between the UI thread and the worker.
    /// </summary>
    private RequestInvoice requestInvoice { get; set; }
    /// <summary>
    /// Set once in Load from the invoice model; it chooses between the SAT path, which needs no
    /// certificate, and the certificate-based path in Load and in the worker.
    /// </summary>
    private bool isCFe { get; set; }
    /// <summary>
    /// Invoice id from the request JSON; only the CF-e path reads it, reporting 0 when it is null.
    /// </summary>
    private int? invoiceId { get; set; }

    /// <summary>
    /// Read once per form instance at construction; supplies the title, icon and large logo.
    /// </summary>
    private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
    /// <summary>
    /// Certificate used for non-CF-e sends; null until Load finds a saved one or SelectCertificate
    /// succeeds, and reset to null whenever a selection starts or fails.
    /// </summary>
    private RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;

    public SendForm()
    {
      // The designer controls must exist before the branding and status settings below touch them.
      InitializeComponent();

      Text = appGlobalConfiguration.APPLICATION_TITLE;
      Icon = appGlobalConfiguration.APP_ICO;
      pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
      StartPosition = FormStartPosition.CenterScreen;

      // The status label and progress bar stay empty and hidden until BeforeAction starts a send.
      lblStatus.Text = String.Empty;
      pBarStatus.Visible = false;
    }

    /// <summary>
    /// The out response is always assigned, whichever way the dialog closes.
    /// </summary>
    public static DialogResult ShowDialog(IWin32Window owner, CyraRel.Models.SendRequest serviceRequest, out CyraRel.Models.SendResponse serviceResponse)
    {
      SendForm form = new SendForm();
      form.ServiceRequest = serviceRequest;
      // Seeded with a failure carrying a cancel message, so a dialog closed without any handler
      // storing a result still reports failure.
      form.ServiceResponse = new CyraRel.Models.SendResponse(new CyraRel.Models.BaseResponse(false, "Processo cancelado"));

      form.Focus();
      DialogResult dialogResult = form.ShowDialog(owner);
      // Read after the modal loop ends, so it holds whatever the last handler stored: the worker
      // result, the Cancel response or a Load error.
      serviceResponse = form.ServiceResponse;
      // A form shown modally is not disposed when it closes, so it is disposed here once the
      // response reference has been taken.
      form.Dispose();

      return dialogResult;
    }

    private void SendForm_Load(object sender, EventArgs e)
    {
      CyraRel.Models.SendRequest request = this.ServiceRequest;

      // The action button and the certificate box start hidden; each branch below shows only what
      // it needs.
      btnAction.Visible = false;
      pnlSelectedCertificate.Visible = false;

      StringBuilder sb = new StringBuilder();
      string nfeTypeDescription = null;

      // An empty request string ends the dialog with Cancel and a failure response before any
      // deserialization is tried.
      if (string.IsNullOrEmpty(request.OmegaNFSendRequest))
      {
        this.ServiceResponse = new CyraRel.Models.SendResponse(new CyraRel.Models.BaseResponse(false, "SendRequest não informado."));
        UtilsDesktop.ShowCriticalError(this, "SendRequest não informado.", null, MethodBase.GetCurrentMethod(), null);
        DialogResult = DialogResult.Cancel;
        Close();
        return;
      }

      // The assignments below assume the deserialized request and its invoice are present.
      var apiRequest = JsonConvert.DeserializeObject<OmegaNFHelper.SendRequest>(request.OmegaNFSendRequest);

      requestInvoice = apiRequest.requestInvoice;
      // The SAT signature arrives on the outer request and is copied onto the invoice request,
      // which is what the worker sends.
      requestInvoice.satSignature = apiRequest.SatSignature;
      invoiceId = apiRequest.InvoiceID;

      // Maps the model to the label text; an unknown model leaves the text null and records an
      // error in sb, which the check at the end of Load turns into a Cancel close.
      switch (requestInvoice.invoice.InvoiceModel)
      {
        case EnumInvoiceModel.NFe: nfeTypeDescription = "NF-e (Nota Fiscal Eletrônica)";
          break;
        case EnumInvoiceModel.NFCe: nfeTypeDescription = "NFC-e (Nota Fiscal Consumidor)";
          break;
        case EnumInvoiceModel.NFSe: nfeTypeDescription = "NFS-e (Nota Fiscal de Serviços)";
          break;
        case EnumInvoiceModel.CTe: nfeTypeDescription = "CT-e (Conhecimento de Transporte)";
          break;
        case EnumInvoiceModel.CFe: nfeTypeDescription = "CF-e (Cupom Fiscal Eletrônico)";
          break;
        default: sb.AppendFormat("InvoiceModel {0} inválido\r\n", requestInvoice.invoice.InvoiceModel);
          break;
      }

      // True only for the CF-e model; every other model takes the certificate path.
      this.isCFe = this.requestInvoice?.invoice?.InvoiceModel == EnumInvoiceModel.CFe;

      if(this.isCFe)
      {
        // Both SAT settings must be non-empty; a missing one throws out of the Load handler rather
        // than closing the form with a response.
        if (String.IsNullOrEmpty(UtilsConfiguration.SatSerialNumber)) throw new InvalidOperationException("O número de série do SAT não está configurado corretamente no Desktop. Faça a configuração e tente emitir novamente.");
        if (String.IsNullOrEmpty(UtilsConfiguration.SatActivationCode)) throw new InvalidOperationException("Código de ativação do SAT não está configurado corretamente no Desktop. Faça a configuração e tente emitir novamente.");

        // A CF-e needs no certificate, so the certificate group is hidden and the send waits for
        // the user to press the action button.
        this.btnCancel.Visible = true;
        this.btnAction.Visible = true;
        this.pnlCertificate.Visible = false;
        this.lblStatus.Text = string.Empty;
      }

      lblNfeType.Text = nfeTypeDescription;

      if (!this.isCFe)
      {
        // Looks up a certificate saved earlier for this installation; when none is found the form
        // waits for the user to pick one, and the action button stays hidden.
        ICertificate certificate = UtilsCertificate.GetSavedCertificate(requestInvoice.invoice.InstallID);

        if (certificate != null)
        {
          this.selectedCertificate = certificate;
          // The box starts ticked because this selection is already saved.
          checkBox1.Checked = true;

          btnAction.Visible = true;
          btnCancel.Visible = true;
          pnlSelectedCertificate.Visible = true;
          lblStatus.Text = string.Empty;

          // The short name read from the certificate's X.509 data is what the user sees as the
          // chosen certificate.
          CertificateInfo ci = new CertificateInfo(selectedCertificate.X509Certificate);
          lblName.Text = ci.ShortName;

          // With a saved certificate the send starts straight from Load, without the user pressing
          // the button, so the selection is not saved again. Invalid parameters start no send.
          if (sb.Length == 0)
            DoAction();
        }
      }

      // Reached only for an unknown model; a valid model leaves the form open, either with a send
      // running or waiting for a button.
      if (sb.Length > 0)
      {
        // The header is prepended so the message starts with a title line followed by each
        // collected error.
        sb.Insert(0, "Parâmetros inválidos recebidos:\r\n");

        this.ServiceResponse = new CyraRel.Models.SendResponse(new CyraRel.Models.BaseResponse(false, sb.ToString()));
        UtilsDesktop.ShowCriticalError(this, sb.ToString(), null, MethodBase.GetCurrentMethod(), null);
        DialogResult = DialogResult.Cancel;
        Close();
        return;
      }
      
    }
    
    /// <summary>
    /// Hides both buttons and clears the selection first, so a failed or cancelled pick never
    /// leaves a stale certificate or a visible action button.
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
        // The radio buttons choose the token type (A3) or the file type (A1) for the picker.
        selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);
        // A null result means nothing was chosen: only Cancel is offered and an error box is
        // shown.
        if (selectedCertificate == null)
        {
          btnCancel.Visible = true;
          btnAction.Visible = false;
          pnlSelectedCertificate.Visible = false;
          lblStatus.Text = string.Empty;
          UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod(), null);
          return;
        }

        // On success both buttons and the certificate box are shown and the name label is updated.
        btnCancel.Visible = true;
        btnAction.Visible = true;
        pnlSelectedCertificate.Visible = true;
        lblStatus.Text = string.Empty;

        CertificateInfo ci = new CertificateInfo(selectedCertificate.X509Certificate);
        lblName.Text = ci.ShortName;
      }
      catch (Exception ex)
      {
        // Any exception from the picker or from reading the certificate leaves the same state as
        // an empty pick, then the message is shown.
        selectedCertificate = null;
        btnCancel.Visible = true;
        btnAction.Visible = false;
        pnlSelectedCertificate.Visible = false;
        lblStatus.Text = string.Empty;
        UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod(), null);
      }
    }
    
    /// <summary>
    /// Locks the UI and starts the send on a BackgroundWorker; because it is started from the UI
    /// thread, its ProgressChanged and RunWorkerCompleted events run there and may update controls.
    /// </summary>
    private void DoAction()
    {
      BeforeAction();

      try
      {
        // Carrega tudo em background
        using (System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker())
        {
          worker.WorkerReportsProgress = true;
          worker.ProgressChanged += this.workerSend_ProgressChanged;
          worker.RunWorkerCompleted += this.workerSend_RunWorkerCompleted;
          worker.DoWork += this.workerSend_DoWork;
          worker.RunWorkerAsync();
        }
      }
      catch (Exception ex)
      {
        // Only failures in starting the worker land here; exceptions raised inside DoWork arrive
        // through RunWorkerCompleted instead.
        UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod(), null);
        AfterAction(false);
      }
    }

    /// <summary>
    /// Disables the certificate group and both buttons so no second send or cancel can start while
    /// the worker runs.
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
    /// On success nothing is re-enabled because RunWorkerCompleted closes the form right after; on
    /// failure the controls go back to their state before the send.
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
    /// Runs on a worker thread, so exceptions thrown here, such as a missing certificate or no SAT
    /// emitter, reach RunWorkerCompleted as e.Error. Each early return first fills the failure
    /// fields and sets e.Result to ServiceResponse.
    /// </summary>
    private void workerSend_DoWork(object sender, DoWorkEventArgs e)
    {
      System.ComponentModel.BackgroundWorker bw = (System.ComponentModel.BackgroundWorker)sender;
     
      #region Calcula e envia a NFE
      if (!isCFe)
      {
        // A non-CF-e send needs a certificate; it is attached to the request just before issuing.
        if (selectedCertificate == null)
          throw new InvalidOperationException("Certificado não selecionado");

        this.requestInvoice.certificate = selectedCertificate;
      }

      // Progress goes 0, then 50, then 75 on the certificate path, and finally 100 with the text
      // Finalizado at each exit that returns a response.
      bw.ReportProgress(50);

      var response = new OmegaNFHelper.SendResponse();
      ResponseInvoice responseInvoice = null;
      ResponseInvoice consultaResponse = null;

      // The SOAP client, provider and issuer service are built fresh for each send, each one
      // wrapping the one before.
      var zenvoVoSoapClient = ErpFactory.CreateSoapClient();
      var providerService = ErpFactory.CreateProviderService(zenvoVoSoapClient);
      var zenvoVoInvoiceService = ErpFactory.CreateInvoiceIssuer(providerService);

      if (isCFe)
      {
        // Builds the SAT emitter from the saved activation code, brand and version; a null result
        // means no emitter matches these settings.
        var satBase = SatBase.Create(UtilsConfiguration.SatActivationCode, UtilsConfiguration.SatBrandEnum, UtilsConfiguration.SatVersion);

        if (satBase == null)
          throw new ArgumentOutOfRangeException("Não foi possível encontrar um emissor de SAT com base nas configurações salvas.");

        this.requestInvoice.satBrand = UtilsConfiguration.SatBrand;
        this.requestInvoice.satSerialNumber = UtilsConfiguration.SatSerialNumber;
        this.requestInvoice.satActivationCode = UtilsConfiguration.SatActivationCode;
        this.requestInvoice.satIssuerCNPJ = satBase.IssuerCNPJ;
        this.requestInvoice.satIssuerIE = satBase.IssuerIE;
        this.requestInvoice.satSoftwareHouseCNPJ = satBase.SoftwareHouseCNPJ;
        this.requestInvoice.satLayoutVersion = satBase.LayoutVersion;
        // The cashier number is fixed at 1 for every SAT send.
        this.requestInvoice.satCashierNumber = 1;

        // This step only produces the XML; nothing reaches the SAT device until Send is called
        // below.
        var result = zenvoVoInvoiceService.GenerateSatXml(this.requestInvoice);
        
        response.Success = result.success;
        response.Message = result.description;

        if (result?.errors?.Count > 0)
          response.Message = result.errors.Select(error => error.message).Aggregate((errorMessage, message) => (message + "\r\n" + errorMessage));

        response.SentXml = result?.file?.request?.xml;

        // A failed XML generation stops before the device is called; the description, or the
        // joined errors when there are any, becomes the message.
        if (!result.success)
        {
          response.Message = result.description;
          if (result?.errors?.Count > 0)
            response.Message = result?.errors.Select(error => error.message).Aggregate((errorMessage, message) => (message + "\r\n" + errorMessage));

          this.ServiceResponse.success = false;
          this.ServiceResponse.errorMessage = this.ServiceResponse.message = response.Message;
          this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);

          e.Result = this.ServiceResponse;
          bw.ReportProgress(100, "Finalizado");
          return;
        }

        var satResponse = satBase.Send(result.file.request.xml);
        
        // Only the exact code string 06000 counts as authorized; any other code ends with a
        // failure response.
        bool authorized = satResponse.ErrorCode == "06000";

        if (!authorized)
        {
          response.Message = satResponse.ErrorMessage;
          // A code that does not parse as an integer is stored as 666.
          response.Code = int.TryParse(satResponse.ErrorCode, out int code) ? code : 666;
          
          this.ServiceResponse.success = false;
          this.ServiceResponse.errorMessage = this.ServiceResponse.message = response.Message;
          this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);

          e.Result = this.ServiceResponse;
          bw.ReportProgress(100, "Finalizado");
          return;
        }

        // Stores the issued data on the invoice; the invoice number is the six characters at
        // positions 31 to 36 of the returned key, and long.Parse throws if they are not digits or
        // the key is shorter, which fails the whole send.
        this.requestInvoice.invoice.Issued = true;
        this.requestInvoice.invoice.Danfe = satResponse.InvoiceKey;
        this.requestInvoice.invoice.Protocol = satResponse.SessionCode.ToString();
        this.requestInvoice.invoice.InvoiceNumber = long.Parse(this.requestInvoice.invoice.Danfe.Substring(31, 6));

        response.InvoiceKey = this.requestInvoice.invoice.Danfe;
        // The same six characters are parsed leniently here, giving 0 instead of an exception; the
        // strict parse above has already thrown in that case.
        response.InvoiceNumber = long.TryParse(requestInvoice.invoice.Danfe.Substring(31, 6), out long invoiceNumber) ? invoiceNumber : 0;
        response.Protocol = requestInvoice.invoice.Protocol;
        response.Code = int.TryParse(satResponse.ErrorCode, out int responseCode) ? responseCode : 0;
        response.QRCode = satResponse.QRCode;

        // The new request shares the same invoice object, so setting Xml and QRCode here also
        // changes requestInvoice.invoice, which is later serialized into InvoiceJson.
        var request = new RequestInvoice();
        request.invoice = this.requestInvoice.invoice;
        request.invoice.Xml = satResponse.Xml;
        request.invoice.QRCode = satResponse.QRCode;

        // The async call is waited on synchronously, which blocks the worker thread rather than
        // the UI.
        var danfe = zenvoVoInvoiceService.GenerateDanfe(request).GetAwaiter().GetResult();
        // A failed document render marks the result as failed even though the SAT authorized it;
        // when no errors are listed, response.Message keeps its earlier text.
        if (!danfe.success)
        {
          if (danfe?.errors?.Count > 0)
            response.Message = danfe.errors.Select(error => error.message).Aggregate((errorMessage, message) => (message + "\r\n" + errorMessage));

          this.ServiceResponse.success = false;
          this.ServiceResponse.errorMessage = this.ServiceResponse.message = response.Message;
          this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);

          e.Result = this.ServiceResponse;
          bw.ReportProgress(100, "Finalizado");

          return;
        }

        response.SentXml = satResponse.Xml;
        response.InquireResponse = new OmegaNFHelper.InquireResponse();
        response.InquireResponse.Success = authorized;
        response.InquireResponse.InvoiceNumber = response.InvoiceNumber;

        // Success comes from the XML generation result, which is true on this path.
        this.ServiceResponse.success = response.Success;
        this.ServiceResponse.InvoiceID = this.invoiceId ?? 0;
        this.ServiceResponse.InvoiceJson = JsonConvert.SerializeObject(this.requestInvoice.invoice);
        this.ServiceResponse.Html = danfe?.danfe;
        this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);
      }
      else
      {
        // An NFC-e is sent with local contingency allowed; every other model is sent with
        // always-transmit.
        responseInvoice = zenvoVoInvoiceService.CalcAndSend(requestInvoice, this.requestInvoice.invoice.InvoiceModel == EnumInvoiceModel.NFCe ? TRANSMITE_NFCE.CONTINGENCIA_LOCAL : TRANSMITE_NFCE.ALWAYS_TRANSMIT).GetAwaiter().GetResult();

        bw.ReportProgress(75);

        var errorMessage = string.Empty;
        // Replaces the seeded response with a fresh one, so the earlier cancel text does not carry
        // over.
        this.ServiceResponse = new CyraRel.Models.SendResponse(new CyraRel.Models.BaseResponse());

        if (responseInvoice.certificateInformation != null)
        {
          response.CertificateInformation = new OmegaNFHelper.CertificateInformation
          {
            Issuer = responseInvoice.certificateInformation.issuer,
            Subject = responseInvoice.certificateInformation.subject,
            Type = responseInvoice.certificateInformation.type,
            ValidityDate = responseInvoice.certificateInformation.validityDate,
            UsedDesktop = true
          };
        }

        response.Success = responseInvoice.success;
        response.Message = responseInvoice.description;
        // Codes that are not integers become 666, so the check for 100 below fails for them.
        response.Code = int.TryParse(responseInvoice.code, out int code) ? code : 666;
        response.QRCode = responseInvoice.qrcode;

        if (responseInvoice.success == false)
        {
          response.SentXml = responseInvoice.file?.request?.xml;

          this.ServiceResponse.success = false;

          // For code E160, a sentence pointing to the service codes and the company's fiscal setup
          // is appended to the description before it is reported.
          if (string.Equals(responseInvoice.code, "E160"))
          {
            responseInvoice.description = responseInvoice.description + ".\r\n Verifique os códigos de serviço e sua matriz fiscal.\n Essas informações podem ser obtidas nos documentos de abertura da sua empresa, ou junto ao seu contador";
          }

          this.ServiceResponse.errorMessage = this.ServiceResponse.message = responseInvoice.description;
          // Listed errors, when there are any, replace the description, joined in the same
          // reversed order as in the SAT path.
          if (responseInvoice?.errors?.Count > 0)
            this.ServiceResponse.errorMessage = this.ServiceResponse.message = responseInvoice?.errors.Select(error => error.message).Aggregate((errorMessage, message) => (message + "\r\n" + errorMessage));
          
          this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);

          e.Result = this.ServiceResponse;
          bw.ReportProgress(100, "Finalizado");

          return;
        }

        response.Protocol = responseInvoice.protocol;
        response.SentXml = responseInvoice.file?.request?.xml;
        response.ReceivedXml = responseInvoice.file?.response?.xml;

        #region NFCE - 100 - Autorizado o uso da NFC-e
        // An NFC-e returned with code 100 is finished here without a separate inquiry, using the
        // invoice, protocol and danfe from the send response itself.
        if (response.Code == 100 && requestInvoice.invoice.InvoiceModel == EnumInvoiceModel.NFCe)
        {
          response.InquireResponse = new OmegaNFHelper.InquireResponse();
          if (responseInvoice.certificateInformation != null)
          {
            response.InquireResponse.CertificateInformation = new OmegaNFHelper.CertificateInformation
            {
              Issuer = responseInvoice.certificateInformation.issuer,
              Subject = responseInvoice.certificateInformation.subject,
              Type = responseInvoice.certificateInformation.type,
              ValidityDate = responseInvoice.certificateInformation.validityDate,
              UsedDesktop = true
            };
          }

          response.InquireResponse.Success = responseInvoice.success;
          response.InquireResponse.Message = responseInvoice.description;
          response.InquireResponse.Code = int.TryParse(responseInvoice.code, out int code2) ? code2 : 666;
          // A missing invoice number is reported as 0.
          response.InquireResponse.InvoiceNumber = responseInvoice.invoice.InvoiceNumber.HasValue ? responseInvoice.invoice.InvoiceNumber.Value : 0;
          response.InquireResponse.Protocol = responseInvoice.protocol;
          response.InquireResponse.SentXml = responseInvoice.file?.request?.xml;
          response.InquireResponse.ProtocolXml = responseInvoice.file?.response?.xml;

          this.ServiceResponse.InvoiceID = responseInvoice.invoice.InvoiceID;
          this.ServiceResponse.InvoiceJson = JsonConvert.SerializeObject(responseInvoice.invoice);
          this.ServiceResponse.Html = responseInvoice.danfe;
          this.ServiceResponse.success = true;
          this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);

          bw.ReportProgress(100, "Finalizado");
          OnLog(MethodBase.GetCurrentMethod(), "Send [response]", this.ServiceResponse.OmegaNFSendResponse);
          e.Result = this.ServiceResponse;
          return;
        }
        #endregion

        // Other models go on to an inquiry: the returned invoice replaces the request's invoice
        // and receives the sent XML, QR code and protocol, and the next line needs file.request to
        // be present.
        requestInvoice.invoice = responseInvoice.invoice;
        requestInvoice.invoice.Xml = responseInvoice.file.request.xml;
        requestInvoice.invoice.QRCode = responseInvoice.qrcode;
        requestInvoice.invoice.Protocol = responseInvoice.protocol;

        // The inquiry result supplies the final protocol XML and the danfe HTML.
        consultaResponse = zenvoVoInvoiceService.Inquire(requestInvoice).GetAwaiter().GetResult();

        response.InquireResponse = new OmegaNFHelper.InquireResponse();
        if (consultaResponse.certificateInformation != null)
        {
          response.InquireResponse.CertificateInformation = new OmegaNFHelper.CertificateInformation
          {
            Issuer = consultaResponse.certificateInformation.issuer,
            Subject = consultaResponse.certificateInformation.subject,
            Type = consultaResponse.certificateInformation.type,
            ValidityDate = consultaResponse.certificateInformation.validityDate,
            UsedDesktop = true
          };
        }

        response.InquireResponse.Success = consultaResponse.success;
        response.InquireResponse.Message = consultaResponse.description;
        response.InquireResponse.Code = int.TryParse(consultaResponse.code, out int code3) ? code3 : 666;

        // A failed inquiry fails the whole result even though the send step itself succeeded.
        if (consultaResponse.success == false)
        {
          this.ServiceResponse.success = false;
          this.ServiceResponse.errorMessage = this.ServiceResponse.message = consultaResponse.description;
          if (consultaResponse?.errors?.Count > 0)
            this.ServiceResponse.errorMessage = this.ServiceResponse.message = consultaResponse?.errors.Select(error => error.message).Aggregate((errorMessage, message) => (message + "\r\n" + errorMessage));
          
          this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);

          e.Result = this.ServiceResponse;
          bw.ReportProgress(100, "Finalizado");
          return;
        }

        // When the inquiry returns a number and an invoice, the number is cast to int and stored
        // on that invoice.
        if (consultaResponse.invoiceNumber.HasValue && consultaResponse.invoice != null)
          consultaResponse.invoice.InvoiceNumber = (int)consultaResponse.invoiceNumber.Value;

        response.InquireResponse.Protocol = consultaResponse.protocol;
        response.InquireResponse.SentXml = consultaResponse.file?.request?.xml;
        response.InquireResponse.ProtocolXml = consultaResponse.file?.response?.xml;

        // The invoice id and JSON come from the send step's invoice, while the danfe HTML comes
        // from the inquiry.
        this.ServiceResponse.InvoiceID = responseInvoice.invoice.InvoiceID;
        this.ServiceResponse.InvoiceJson = JsonConvert.SerializeObject(responseInvoice.invoice);
        this.ServiceResponse.Html = consultaResponse.danfe;
        this.ServiceResponse.success = true;
        this.ServiceResponse.OmegaNFSendResponse = JsonConvert.SerializeObject(response);
      }

      // Common exit after a successful CF-e or inquired send; it logs the serialized response and
      // returns the shared ServiceResponse as the worker result.
      bw.ReportProgress(100, "Finalizado");
      OnLog(MethodBase.GetCurrentMethod(), "Send [response]", this.ServiceResponse.OmegaNFSendResponse);
      e.Result = this.ServiceResponse;
      #endregion
    }

    /// <summary>
    /// Runs on the UI thread; a report without user state clears the status text.
    /// </summary>
    private void workerSend_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
    {
      pBarStatus.Value = e.ProgressPercentage;
      lblStatus.Text = e.UserState != null ? e.UserState.ToString() : null;
    }

    /// <summary>
    /// An exception from DoWork shows an error and re-enables the form so the user can retry or
    /// cancel. Otherwise the dialog closes with OK whatever result.success says, so the caller must
    /// read success from the response.
    /// </summary>
    private void workerSend_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      if (e.Error != null)
      {
        UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro no processo de envio: {0}", e.Error.Message), e.Error, MethodBase.GetCurrentMethod(), null);
        AfterAction(false);
      }
      else
      {
        CyraRel.Models.SendResponse result = (CyraRel.Models.SendResponse)e.Result;
        AfterAction(result.success);
        this.ServiceResponse = result;
        DialogResult = DialogResult.OK;
        Close();        
      }
    }

    /// <summary>
    /// Writes an information log entry that names the given method as its source.
    /// </summary>
    private void OnLog(MethodBase method, string message, string details)
    {
      Log.WriteInformation(message, method, details);
    }

    private void OnLogEvent(string message, string details, long elapsedTime)
    {
      Log.WriteInformation(message, MethodBase.GetCurrentMethod(), details);
    }

    private void WebserviceCommunicationProblemEvent(string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
    {
      string certificateCA = RalsaZo.Library.IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);
    }

    /// <summary>
    /// Overwrites any stored response with the cancel failure and closes the dialog with Cancel.
    /// </summary>
    private void Cancel()
    {
      this.ServiceResponse = new CyraRel.Models.SendResponse(new CyraRel.Models.BaseResponse(false, "Processo cancelado"));
      DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// When the box is ticked, the current selection is saved under the request's install id and
    /// domain before the send starts.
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
  }
}
