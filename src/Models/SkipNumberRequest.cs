/*
 * Request to skip a range of invoice numbers. It gives the model, environment, CNPJ, state and
 * city IBGE codes, series, start and end numbers, year, justification and a payload string.
 */
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;

namespace CyraRel.Models
{
    public class SkipNumberRequest : BaseRequest
    {
        public EnumInvoiceModel InvoiceModel { get; set; }
        public EnumEnvironment Environment { get; set; }
        public string Cnpj { get; set; }
        public int StateIbgeCode { get; set; }
        public int CityIbgeCode { get; set; }
        public int Serie { get; set; }
        public int StartNumber { get; set; }
        public int EndNumber { get; set; }
        public int Year { get; set; }
        public string Justification { get; set; }
        public string OmegaNFSkipNumberRequest { get; set; }
    }
}
