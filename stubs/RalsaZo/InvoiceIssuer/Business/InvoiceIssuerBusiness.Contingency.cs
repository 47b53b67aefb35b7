using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// NFC-e issued offline (contingência off-line, tpEmis 9): the XML is made and signed here and sent to
    /// the tax authority later, so there is no web-service call; so is its cancel event.
    /// </summary>
    public partial class InvoiceIssuerBusiness
    {
        private const int EMISSION_OFFLINE = 9;
        private const string CONTINGENCY_CANCEL_JUSTIFICATION = "Cancelamento de NFC-e emitida em contingencia off-line";

        /// <summary>
        /// The offline NFC-e of the request's invoice: taxes from the invoice's items or its tax matrix,
        /// XML with tpEmis 9 (dhCont and xJust from the contingency date and reason), signed with the
        /// request's certificate, the offline QR code (with the digest of the signature, from the company's
        /// CSC token) in infNFeSupl, and the DANFE. The invoice comes back with its access key (Danfe), Xml
        /// and QRCode.
        /// </summary>
        public Task<ResponseInvoice> GenerateContingencyAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "GenerateContingency", () => GenerateContingency(request));
        }

        private ResponseInvoice GenerateContingency(RequestInvoice request)
        {
            var refused = ValidateContingency(request);
            if (refused != null) return refused;

            var invoice = request.invoice;
            invoice.EmissionType = EMISSION_OFFLINE;
            invoice.IssueDate = invoice.IssueDate ?? DateTime.Now;
            invoice.ContingencyDate = invoice.ContingencyDate ?? invoice.IssueDate;

            var errors = NFeXml.Validate(invoice);
            if (errors.Count == 0) errors = NFeXml.CalculateTaxes(invoice);
            if (errors.Count > 0) return Invalid(errors, invoice);

            int cNF;
            do cNF = random.Next(10000000, 100000000); while (cNF == invoice.InvoiceNumber);
            var nfe = NFeXml.BuildNFe(invoice, invoice.IssueDate.Value, cNF);

            int stateIbgeCode = invoice.CompanyFatAddress.StateIbgeCode;
            var provider = invoiceIssuerControl.GetProvider(stateIbgeCode, EnumInvoiceModel.NFCe, invoice.Environment, InvoiceIssuerControl.AUTORIZACAO);
            var signed = XElement.Parse(providerService.Sign(provider, NFeXml.ToXml(nfe), request.certificate));

            invoiceIssuerControl.GetNfceUrls(stateIbgeCode, out string qrCodeUrl, out string queryUrl);
            invoice.QRCode = OfflineQRCode(qrCodeUrl, invoice, NFeXml.Value(signed, "DigestValue"));
            // infNFeSupl sits between infNFe and the signature, outside what is signed.
            NFeXml.Find(signed, "infNFe").AddAfterSelf(new XElement(NFeXml.Ns + "infNFeSupl",
                new XElement(NFeXml.Ns + "qrCode", invoice.QRCode), new XElement(NFeXml.Ns + "urlChave", queryUrl)));
            invoice.Xml = NFeXml.ToXml(signed);

            var response = new ResponseInvoice(HttpStatusCode.OK, "NFC-e gerada em contingência off-line");
            response.invoice = invoice;
            response.invoiceNumber = invoice.InvoiceNumber;
            response.qrcode = invoice.QRCode;
            response.XML = invoice.Xml;
            response.file = new FileInvoice { request = new FileXml(invoice.Xml) };
            response.danfe = danfeBusiness.Generate(invoice);
            return response;
        }

        /// <summary>
        /// The cancel event (110111) of an offline NFC-e, signed with the request's certificate and kept in
        /// the invoice's CancelXml, to be sent with the NFC-e. The justification is the incident's
        /// description when the request has one.
        /// </summary>
        public Task<ResponseInvoice> GenerateContingencyCancelAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "GenerateContingencyCancel", () => GenerateContingencyCancel(request));
        }

        private ResponseInvoice GenerateContingencyCancel(RequestInvoice request)
        {
            var refused = ValidateContingency(request);
            if (refused != null) return refused;

            var invoice = request.invoice;
            string key = NFeXml.Digits(invoice.Danfe);
            if (key.Length != 44) return Refuse("Chave de acesso da NFC-e não informada", invoice);

            string justification = string.IsNullOrWhiteSpace(request.incident?.Description) ? CONTINGENCY_CANCEL_JUSTIFICATION : request.incident.Description.Trim();
            var envEvento = NFeXml.EnvEvento(NewBatchID(), NFeXml.TpAmb(invoice.Environment), key, NFeXml.EVENT_CANCEL, 1, DateTime.Now, NFeXml.Digits(invoice.Protocol), justification);

            int stateIbgeCode = int.Parse(key.Substring(0, 2), CultureInfo.InvariantCulture);
            var provider = invoiceIssuerControl.GetProvider(stateIbgeCode, EnumInvoiceModel.NFCe, invoice.Environment, InvoiceIssuerControl.RECEPCAO_EVENTO);
            invoice.CancelXml = providerService.Sign(provider, NFeXml.ToXml(envEvento), request.certificate);

            var response = new ResponseInvoice(HttpStatusCode.OK, "Cancelamento de NFC-e em contingência gerado");
            response.invoice = invoice;
            response.invoiceNumber = invoice.InvoiceNumber;
            response.XML = invoice.CancelXml;
            response.file = new FileInvoice { request = new FileXml(invoice.CancelXml) };
            return response;
        }

        /// <summary>
        /// QR code of an NFC-e issued offline (version 2): chave|2|tpAmb|day of issue|vNF|digVal|idToken and
        /// the SHA-1 of that plus the CSC; digVal is the signature's DigestValue in hexadecimal.
        /// </summary>
        private static string OfflineQRCode(string baseUrl, Invoice invoice, string digestValue)
        {
            string digVal = BitConverter.ToString(Encoding.UTF8.GetBytes(digestValue)).Replace("-", string.Empty);
            string parameters = string.Format(CultureInfo.InvariantCulture, "{0}|2|{1}|{2:dd}|{3}|{4}|{5}",
                invoice.Danfe, NFeXml.TpAmb(invoice.Environment), invoice.IssueDate.Value, NFeXml.Money(invoice.Total), digVal, int.Parse(NFeXml.Digits(invoice.QRCodeTokenID), CultureInfo.InvariantCulture));
            using (var sha1 = SHA1.Create())
            {
                string hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(parameters + invoice.QRCodeTokenCsc))).Replace("-", string.Empty);
                return baseUrl + "?p=" + parameters + "|" + hash;
            }
        }

        /// <summary>
        /// A contingency job needs an NFC-e and the certificate that signs it; null when both are there.
        /// </summary>
        private static ResponseInvoice ValidateContingency(RequestInvoice request)
        {
            if (request?.invoice == null) return Refuse("Nota fiscal não informada", null);
            if (request.invoice.InvoiceModel != EnumInvoiceModel.NFCe)
                return Refuse(string.Format("Modelo {0} não pode ser emitido em contingência off-line, apenas NFC-e", (int)request.invoice.InvoiceModel), request.invoice);
            if (request.certificate == null) return Refuse("Certificado não informado", request.invoice);
            return null;
        }

        private static ResponseInvoice Refuse(string description, Invoice invoice)
        {
            return Invalid(new List<ErrorMessage> { new ErrorMessage(null, description) }, invoice);
        }
    }
}
