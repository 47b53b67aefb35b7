using System;
using System.Net;
using System.Threading.Tasks;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// NFC-e issued offline (contingência off-line, tpEmis 9): the XML is made and signed here and sent to
    /// the tax authority later; so is its cancel event.
    /// </summary>
    public partial class InvoiceIssuerBusiness
    {
        public Task<ResponseInvoice> GenerateContingencyAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request)
        {
            var response = ValidateContingency(request);
            if (response != null) return Task.FromResult(response);
            throw new NotImplementedException("Geração de NFC-e em contingência: aguardando o gerador de XML do emissor.");
        }

        public Task<ResponseInvoice> GenerateContingencyCancelAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request)
        {
            var response = ValidateContingency(request);
            if (response != null) return Task.FromResult(response);
            throw new NotImplementedException("Cancelamento de NFC-e em contingência: aguardando o gerador de eventos do emissor.");
        }

        /// <summary>
        /// A contingency job needs an NFC-e and the certificate that signs it; null when both are there.
        /// </summary>
        private static ResponseInvoice ValidateContingency(RequestInvoice request)
        {
            string error = null;
            if (request == null || request.invoice == null) error = "Nota fiscal não informada";
            else if (request.invoice.InvoiceModel != EnumInvoiceModel.NFCe) error = string.Format("Modelo {0} não pode ser emitido em contingência off-line, apenas NFC-e", (int)request.invoice.InvoiceModel);
            else if (request.certificate == null) error = "Certificado não informado";
            if (error == null) return null;

            var response = new ResponseInvoice(HttpStatusCode.BadRequest, error);
            response.errors.Add(new ErrorMessage { message = error });
            response.invoice = request?.invoice;
            return response;
        }
    }
}
