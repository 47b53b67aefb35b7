using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal.Base
{
    public abstract class BaseFiscal
    {
        public EnumInvoiceModel InvoiceModel { get; set; }
    }
}
