using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// A range of invoice numbers to void (inutilização).
    /// </summary>
    public class SkipNumber
    {
        public EnumInvoiceModel InvoiceModel { get; set; }
        public EnumEnvironment Environment { get; set; }
        public string Cnpj { get; set; }
        public int StateCode { get; set; }
        public int CityCode { get; set; }
        public string InvoiceSerie { get; set; }
        public string StartNumber { get; set; }
        public string EndNumber { get; set; }
        public string Year { get; set; }
        public string Justification { get; set; }
    }
}
