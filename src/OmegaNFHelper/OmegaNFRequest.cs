using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;

namespace CyraRel.OmegaNFHelper
{
    /// <summary>
    /// Payload of Send and Cancel (the JSON inside SendRequest.OmegaNFSendRequest and
    /// CancelRequest.OmegaNFCancelRequest).
    /// </summary>
    public class SendRequest
    {
        public RequestInvoice requestInvoice { get; set; }
        public string SatSignature { get; set; }
        public int? InvoiceID { get; set; }

        /// <summary>
        /// Legacy payload read by Converter.SendRequestToRequestInvoice.
        /// </summary>
        public string OmegaNFSendRequest { get; set; }
        public RalsaZo.Models.Fiscal.Invoice Invoice { get; set; }
    }

    /// <summary>
    /// SkipNumberForm copies the caller's SkipNumberRequest into this by matching JSON names, then
    /// builds requestInvoice.skipNumber from it.
    /// </summary>
    public class SkipNumberRequest
    {
        public RequestInvoice requestInvoice { get; set; }
        public EnumInvoiceModel InvoiceModel { get; set; }
        public string Cnpj { get; set; }
        public int StateIbgeCode { get; set; }
        public int CityIbgeCode { get; set; }
        public int Serie { get; set; }
        public int StartNumber { get; set; }
        public int EndNumber { get; set; }
        public int Year { get; set; }
        public string Justification { get; set; }
    }

    /// <summary>
    /// Payload of Correction and Inquire (the JSON inside BaseRequest.OmegaNFRequest).
    /// </summary>
    public class NFRequest
    {
        public RequestInvoice requestInvoice { get; set; }
    }

    /// <summary>
    /// Payload of InquireForm: the invoice, the XML of the inquiry and the web service it goes to.
    /// </summary>
    public class InquireSendRequest
    {
        public RalsaZo.Models.Fiscal.Invoice invoice { get; set; }
        public int? InvoiceID { get; set; }
        public string Xml { get; set; }
        public RalsaZo.InvoiceIssuer.Models.Configuration.Provider Provider { get; set; }
    }
}
