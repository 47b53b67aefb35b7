using System.Threading.Tasks;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Fiscal;

namespace RalsaZo.InvoiceIssuer.Interfaces.Business
{
    /// <summary>
    /// The issuer's operations on the tax authority's NF-e/NFC-e web services.
    /// </summary>
    public interface IInvoiceIssuerBusiness
    {
        Task<ResponseInvoice> SendAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request);
        Task<ResponseInvoice> CalcAndSendAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request, TRANSMITE_NFCE transmit);
        Task<ResponseInvoice> InquireAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request);
        Task<ResponseInvoice> InquireInvoiceAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request);
        Task<ResponseInvoice> CancelAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request);
        Task<ResponseInvoice> SkipNumberAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request);
        Task<ResponseInvoice> EventAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request, EnumMethodRequest methodRequest);
        Task<ResponseInvoice> GenerateDanfeAsync(RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo, RequestInvoice request);
    }
}
