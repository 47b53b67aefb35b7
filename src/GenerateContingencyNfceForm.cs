/*
 * Issues an offline contingency NFC-e through a modal dialog and hands the result back to the
 * caller. The static ShowDialog seeds a "cancelled" response and shows the form; Load validates
 * and unpacks the JSON request, checks the offline number and series settings, and starts
 * generation at once when a configured A1 file exists, otherwise waiting for the user to pick a
 * certificate. DoAction runs the work on a BackgroundWorker: DoWork builds the coupon and invoice,
 * calls the issuer's GenerateContingency and produces a response, which RunWorkerCompleted stores
 * in ServiceResponse before closing the form.
 */
using CyraRel.Service;
using RalsaZo.Business.Fiscal;
using RalsaZo.Common.Models;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;
using RalsaZo.Models.Fiscal;
using RalsaZo.Models.Sync;
using CyraRel.Models;
using CyraRel.Models.Security.Certificates;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CyraRel
{
	public partial class GenerateContingencyNfceForm : Form
	{
		/// <summary>
		/// Outer request from the caller until Load replaces it with the request deserialized from
		/// its RequestString.
		/// </summary>
		private GenerateContingencyNfceRequest ServiceRequest { get; set; }
		/// <summary>
		/// Read by the static ShowDialog after the form closes; every exit path assigns it first.
		/// </summary>
		private GenerateContingencyNfceResponse ServiceResponse { get; set; }

		AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

		/// <summary>
		/// Stays null until Load opens the configured A1 file or SelectCertificate succeeds; DoWork
		/// throws if it is still null.
		/// </summary>
		private RalsaZo.Interfaces.Security.Certificates.ICertificate selectedCertificate = null;

		public GenerateContingencyNfceForm()
		{
			InitializeComponent();

			Text = appGlobalConfiguration.APPLICATION_TITLE;
			Icon = appGlobalConfiguration.APP_ICO;
			pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;
			StartPosition = FormStartPosition.CenterScreen;

			// The progress bar runs 0 to 100 and stays hidden until BeforeAction shows it.
			lblStatus.Text = string.Empty;
			pBarStatus.Visible = false;
			pBarStatus.Minimum = 0;
			pBarStatus.Maximum = 100;
		}

		/// <summary>
		/// The response starts as a failed "Processo cancelado" result, so any close that does not
		/// assign ServiceResponse still returns that result through the out parameter.
		/// </summary>
		public static DialogResult ShowDialog(IWin32Window owner, GenerateContingencyNfceRequest serviceRequest, out GenerateContingencyNfceResponse serviceResponse)
		{
			var formInstance = new GenerateContingencyNfceForm();
			formInstance.ServiceRequest = serviceRequest;
			formInstance.ServiceResponse = new GenerateContingencyNfceResponse(new BaseResponse(false, "Processo cancelado"));
			formInstance.Focus();
			var dialogResult = formInstance.ShowDialog(owner);
			serviceResponse = formInstance.ServiceResponse;

			return dialogResult;
		}

		private void GenerateContingencyNfceForm_Load(object sender, EventArgs e)
		{
			var sr = this.ServiceRequest;

			btnAction.Visible = false;
			pnlSelectedCertificate.Visible = false;

			// Only the outer request's RequestString is checked here; the deserialized inner
			// request is not checked for null.
			if (string.IsNullOrEmpty(sr.RequestString))
			{
				ServiceResponse = new GenerateContingencyNfceResponse(new BaseResponse(false, "RequestString não informado"));
				UtilsDesktop.ShowCriticalError(this, "RequestString não informado.", null, MethodBase.GetCurrentMethod());
				this.DialogResult = DialogResult.Cancel;
				this.Close();
				return;
			}

			// Dates in the payload must use this format, for example "05/03/2024 14:30:00"; other
			// formats make deserialization throw inside Load.
			var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings
			{
				Converters = { new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" } }
			};
			var request = JsonConvert.DeserializeObject<GenerateContingencyNfceRequest>(sr.RequestString, jsonSettings);
			// From here on every read of ServiceRequest, including in DoWork, uses the inner
			// request.
			this.ServiceRequest = request;
			this.lblNfeType.Text = "NFC-e (Nota Fiscal Consumidor)";
			// verifica se já foi configurada a emissão no modo off-line, o número e a série da nota
			if (!UtilsConfiguration.NFceOfflineEnabled)
			{
				// After the configuration dialog closes, the settings are checked again below, so
				// a user who declines or leaves the feature off still reaches the cancel path.
				if (UtilsDesktop.ShowQuestionOKCancel(this, "A emissão de NFC-e no modo offline não está habilitada, deseja configura-la?"))
					ConfigForm.ShowDialog(this, ConfigForm.Modes.Normal);
			}

			// A number or series of zero counts as unconfigured, as does the feature being
			// switched off.
			if (!UtilsConfiguration.NFceOfflineEnabled || UtilsConfiguration.NfceOfflineNumber == 0 || UtilsConfiguration.NfceOfflineSerie == 0)
			{
				ServiceResponse = new GenerateContingencyNfceResponse(new BaseResponse(false, "A emissão de NFC-e não está configurada no " + appGlobalConfiguration.APPLICATION_TITLE + ", o processo foi cancelado"));
				UtilsDesktop.ShowMessageBoxError(this, "A emissão de NFC-e não está configurada corretamente, o processo será cancelado", null, MethodBase.GetCurrentMethod());
				this.DialogResult = DialogResult.Cancel;
				this.Close();
				return;
			}

			// verifica se a configuração está apontando para um certificado no modo A1 se estiver cria o certificado na memória
			var pkcs12Path = UtilsConfiguration.NfceOfflineCertificatePath;
			var pkcs12Password = UtilsConfiguration.NfceOfflineCertificatePassword;
			if (pkcs12Path != null)
			{
				// When the configured file is missing, Load stops here and the user must choose a
				// certificate manually, because the action button is still hidden.
				if (!File.Exists(pkcs12Path))
					return;

				// A wrong password or unreadable file makes this constructor throw out of Load,
				// before any control is updated.
				selectedCertificate = new PKCS12Certificate(new System.Security.Cryptography.X509Certificates.X509Certificate2(pkcs12Path, pkcs12Password), pkcs12Password, pkcs12Path);

				radTypeA1.Checked = true;
				btnCancel.Visible = true;
				btnAction.Visible = true;
				pnlSelectedCertificate.Visible = true;
				lblStatus.Text = string.Empty;
				var certificateInfo = new CertificateInfo(this.selectedCertificate.X509Certificate);
				this.lblName.Text = certificateInfo.ShortName;
				// Generation starts without a click when the A1 configuration is usable.
				this.DoAction();
			}
		}

		/// <summary>
		/// Clears the previous selection and hides the action controls before asking, so a
		/// cancelled or failed selection never leaves an older certificate in use.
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
				// The radio buttons choose the store: A3 for a token, A1 for a file.
				this.selectedCertificate = UtilsDesktop.SelectCertificate(this, radTypeA3.Checked ? CertificateTypeEnum.A3 : CertificateTypeEnum.A1, false);

				if (this.selectedCertificate == null)
				{
					btnCancel.Visible = true;
					btnAction.Visible = false;
					pnlSelectedCertificate.Visible = false;
					this.lblStatus.Text = string.Empty;
					UtilsDesktop.ShowMessageBoxError(this, "Certificado não selecionado", null, MethodBase.GetCurrentMethod());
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
				this.selectedCertificate = null;
				this.btnCancel.Visible = true;
				this.btnAction.Visible = false;
				this.pnlSelectedCertificate.Visible = false;
				this.lblStatus.Text = string.Empty;
				UtilsDesktop.ShowCustomErrorOrMessageBoxError(this, ex.Message, ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// The try block only covers setting up and starting the worker; exceptions thrown inside
		/// DoWork are passed to RunWorkerCompleted as e.Error instead.
		/// </summary>
		private void DoAction()
		{
			BeforeAction();

			try
			{
				using (var backgroundWorker = new BackgroundWorker())
				{
					backgroundWorker.WorkerReportsProgress = true;
					backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.workerGenerateContingencyNfce_ProgressChanged);
					backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.workerGenerateContingencyNfce_RunWorkerCompleted);
					backgroundWorker.DoWork += new DoWorkEventHandler(this.workerGenerateContingencyNfce_DoWork);
					backgroundWorker.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao iniciar o processo de envio -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
				this.AfterAction(false);
			}
		}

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
		/// Only failure restores the controls; on success the form closes, so nothing is reset.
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
		/// Runs on a worker thread and blocks on each async call with GetResult; any exception
		/// thrown here ends up in RunWorkerCompleted as e.Error.
		/// </summary>
		private void workerGenerateContingencyNfce_DoWork(object sender, DoWorkEventArgs e)
		{
			var backgroundWorker = (BackgroundWorker)sender;
			if (selectedCertificate == null)
				throw new InvalidOperationException("Certificado não selecionado");

			var operation = ServiceRequest.Operation;
			var pdv = ServiceRequest.Pdv;
			var requestInfo = ErpFactory.CreateRequestInfo(ServiceRequest.OmegaID);
			var invoiceBusiness = ErpFactory.CreateInvoiceBusiness();
			var client = operation.Client;
			var company = ServiceRequest.Company;
			var addressCompany = company.BillingAddressInvoice;
			var coupon = ErpFactory.CreateSyncBusiness(invoiceBusiness).ConvertOperationToCouponAsync(requestInfo, operation, pdv, addressCompany).GetAwaiter().GetResult();

			// número da próxima nota a partir da última emitida
			var invoiceNumber = UtilsConfiguration.NfceOfflineNumber + 1;
			var invoiceSerie = UtilsConfiguration.NfceOfflineSerie;
			var emissionType = ServiceRequest.EmissionCode;
			var additionalInformation = ServiceRequest.AdditionalInformation;
			var contingencyDate = ServiceRequest.ContigencyDate;
			var contingencyReason = ServiceRequest.ContigencyReason;
			var isProduction = ServiceRequest.IsProduction;
			var modelId = RalsaZo.Models.Fiscal.InvoiceModelEnum.NFCe;
			var listTaxCalc = invoiceBusiness.CastITaxCalculationInvoiceAsync(requestInfo, ServiceRequest.ListTaxCalc).GetAwaiter().GetResult();
			var listTaxIBPT = invoiceBusiness.CastITaxIBPTInvoiceAsync(requestInfo, ServiceRequest.ListTaxIBPT).GetAwaiter().GetResult();
			var listTransactionNature = invoiceBusiness.CastITransactionNatureInvoiceAsync(requestInfo, ServiceRequest.ListTransactionNature).GetAwaiter().GetResult();
			var listTransactionNatureTax = invoiceBusiness.CastITransactionNatureTaxCfopInvoiceAsync(requestInfo, ServiceRequest.ListTransactionNatureTaxCFOP).GetAwaiter().GetResult();
			var listTransactionNatureTaxItem = invoiceBusiness.CastITransactionNatureTaxCfopItemInvoiceAsync(requestInfo, ServiceRequest.ListTransactionNatureTaxCFOPItem).GetAwaiter().GetResult();

			var soapClient = ErpFactory.CreateSoapClient();
			var providerService = ErpFactory.CreateProviderService(soapClient);
			var invoiceIssuerClient = ErpFactory.CreateInvoiceIssuer(providerService);


			var invoice = invoiceBusiness.BuildInvoiceAutonomusAsync(requestInfo, InvoiceGenerationModeEnum.Offline, modelId, RalsaZo.Models.Fiscal.InvoiceOriginEnum.PDV, coupon, invoiceNumber, invoiceSerie.ToString(), client, company, listTaxCalc, listTransactionNatureTax, listTransactionNature, listTransactionNatureTaxItem, listTaxIBPT, emissionType, null, additionalInformation, contingencyDate, contingencyReason).GetAwaiter().GetResult();
			// The issue date is overwritten with the contingency date.
			invoice.IssueDate = invoice.ContingencyDate;
			// atualiza o número da nota para a próxima
			UtilsConfiguration.NfceOfflineNumber = invoiceNumber;

			// add token to invoice
			invoice.QRCodeTokenID = company.QRCodeNfceTokenID;
			invoice.QRCodeTokenCsc = company.QRCodeNfceTokenCsc;

			var request = new RequestInvoice();
			// Serializing and deserializing converts the invoice into the issuer's model type;
			// with null values skipped, properties missing from the source keep the target type's
			// defaults.
			request.invoice = JsonConvert.DeserializeObject<RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice>(JsonConvert.SerializeObject(invoice), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			// The tax matrix comes from the cast tax calculation list, not from the invoice.
			request.invoice.taxMatrix = JsonConvert.DeserializeObject<List<RalsaZo.InvoiceIssuer.Models.Fiscal.TaxMatrix>>(JsonConvert.SerializeObject(listTaxCalc));
			request.invoice.Environment = isProduction ? EnumEnvironment.Production : EnumEnvironment.Homologation;
			request.certificate = selectedCertificate;

			var response = invoiceIssuerClient.GenerateContingency(request).GetAwaiter().GetResult();
			var serviceResponse = new GenerateContingencyNfceResponse();
			serviceResponse.success = response.success;
			// No local invoice record exists for an offline note, so the ID stays 0.
			serviceResponse.InvoiceID = 0;
			serviceResponse.InvoiceModelID = (int)modelId;
			// A null number from the issuer becomes 0.
			serviceResponse.InvoiceNumber = response.invoiceNumber.GetValueOrDefault();
			serviceResponse.InvoiceSerie = invoice.InvoiceSerie;
			// The issued invoice carries the signed XML, access key and QR code the later transmission needs.
			serviceResponse.InvoiceJson = JsonConvert.SerializeObject(response.invoice ?? request.invoice);
			serviceResponse.Html = response.danfe;
			if (response.success)
				serviceResponse.message = string.Format("NFCe gerada em contingência no modo offline -- Invoice: (número={0}, série={1})", invoiceNumber, invoiceSerie);
			else
			{
				serviceResponse.message = string.Format("NFCe não gerada em contingência no modo offline -- {0}", response.description);
				// A null error list gives an empty errorMessage.
				serviceResponse.errorMessage = string.Join(", ", (response.errors ?? new List<ErrorMessage>()).Select(error => error.message));
			}
			// The ProgressChanged handler receives this and sets the bar to 100 with the
			// "Finalizado" label.
			backgroundWorker.ReportProgress(100, "Finalizado");
			e.Result = serviceResponse;
		}

		private void workerGenerateContingencyNfce_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			pBarStatus.Value = e.ProgressPercentage;
			lblStatus.Text = e.UserState?.ToString();
		}

		/// <summary>
		/// A response with success false still closes the dialog with OK, so callers must check the
		/// response's success rather than the DialogResult.
		/// </summary>
		private void workerGenerateContingencyNfce_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				UtilsDesktop.ShowCustomErrorOrCriticalError(this, string.Format("Erro de geração da nota em modo offline: {0}", e.Error.Message), e.Error, MethodBase.GetCurrentMethod());
				this.AfterAction(false);
			}
			else
			{
				var response = (GenerateContingencyNfceResponse)e.Result;
				this.AfterAction(response.success);
				ServiceResponse = response;
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		/// <summary>
		/// Forwards to Log.WriteInformation, which takes message, method and details in that order.
		/// </summary>
		private void OnLog(MethodBase method, string message, string details)
		{
			Log.WriteInformation(message, method, details);
		}

		/// <summary>
		/// Replaces any earlier response with the cancelled result before closing.
		/// </summary>
		private void Cancel()
		{
			ServiceResponse = new GenerateContingencyNfceResponse(new BaseResponse(false, "Processo cancelado"));
			DialogResult = DialogResult.Cancel;
			this.Close();
		}

		#region Events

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

		#endregion
	}
}
