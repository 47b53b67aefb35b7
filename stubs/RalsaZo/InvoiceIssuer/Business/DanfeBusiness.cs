/*
 * Builds the invoice's HTML page in one StringBuilder, choosing the title from the model and
 * adding notices for homologation and for EmissionType 9. Every text passes through E, which
 * HTML-encodes it and turns null into an empty string, and numbers use pt-BR format. When an
 * item's Total is not positive, its total is shown as Amount times Value, and the tax line appears
 * only when the items' TotalTax sum is above zero.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// The DANFE (NF-e), DANFE NFC-e or extrato (CF-e) of an invoice, as one HTML page.
    /// </summary>
    public class DanfeBusiness
    {
        private static readonly CultureInfo PtBr = new CultureInfo("pt-BR");
        private readonly IConfiguration configuration;

        public DanfeBusiness(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public string Generate(Invoice invoice)
        {
            string title;
            switch (invoice.InvoiceModel)
            {
                case EnumInvoiceModel.NFCe: title = "DANFE NFC-e - Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica"; break;
                case EnumInvoiceModel.CFe: title = "Extrato do CF-e SAT"; break;
                default: title = "DANFE - Documento Auxiliar da Nota Fiscal Eletrônica"; break;
            }

            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(E(title)).Append("</title>");
            html.Append("<style>body{font-family:monospace;font-size:12px}table{border-collapse:collapse;width:100%}td,th{border:1px solid #000;padding:2px 4px}.r{text-align:right}</style></head><body>");
            html.Append("<h3>").Append(E(title)).Append("</h3>");
            if (invoice.Environment == EnumEnvironment.Homologation)
                html.Append("<p><b>EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL</b></p>");
            if (invoice.EmissionType == 9)
                html.Append("<p><b>EMITIDA EM CONTINGÊNCIA</b></p>");

            var company = invoice.Company;
            var address = invoice.CompanyFatAddress;
            html.Append("<p>").Append(E(company?.OfficialName)).Append("<br>CNPJ: ").Append(E(company?.Cnpj)).Append(" IE: ").Append(E(company?.Ie));
            if (address != null)
                html.Append("<br>").Append(E(address.StreetName)).Append(", ").Append(E(address.StreetNumber)).Append(" - ").Append(E(address.Quarter)).Append(" - ").Append(E(address.City)).Append("/").Append(E(address.StateUF));
            html.Append("</p>");

            html.Append("<p>Número: ").Append(invoice.InvoiceNumber).Append(" Série: ").Append(E(invoice.InvoiceSerie));
            if (invoice.IssueDate.HasValue) html.Append(" Emissão: ").Append(invoice.IssueDate.Value.ToString("dd/MM/yyyy HH:mm:ss", PtBr));
            html.Append("<br>Chave de acesso: <span class=\"key\">").Append(E(FormatKey(invoice.Danfe))).Append("</span>");
            if (!string.IsNullOrEmpty(invoice.Protocol)) html.Append("<br>Protocolo de autorização: ").Append(E(invoice.Protocol));
            html.Append("</p>");

            if (invoice.PersonInvoice != null && !string.IsNullOrEmpty(invoice.PersonInvoice.CnpjCpf))
                html.Append("<p>Destinatário: ").Append(E(invoice.PersonInvoice.OfficialName)).Append(" - ").Append(E(invoice.PersonInvoice.CnpjCpf)).Append("</p>");

            html.Append("<table><tr><th>#</th><th>Código</th><th>Descrição</th><th>NCM</th><th>CFOP</th><th>Un</th><th>Qtde</th><th>Vl. unit.</th><th>Vl. total</th></tr>");
            int n = 0;
            foreach (InvoiceItem item in invoice.Items ?? Enumerable.Empty<InvoiceItem>())
            {
                n++;
                html.Append("<tr><td>").Append(n).Append("</td><td>").Append(E(item.InternalCode)).Append("</td><td>").Append(E(item.Item?.Name))
                    .Append("</td><td>").Append(E(item.NcmCode)).Append("</td><td>").Append(E(item.TaxCfopCode)).Append("</td><td>").Append(E(item.ItemUnit?.Code))
                    .Append("</td><td class=\"r\">").Append(item.Amount.ToString("N4", PtBr)).Append("</td><td class=\"r\">").Append(item.Value.ToString("N2", PtBr))
                    .Append("</td><td class=\"r\">").Append((item.Total > 0 ? item.Total : item.Amount * item.Value).ToString("N2", PtBr)).Append("</td></tr>");
            }
            html.Append("</table>");

            decimal taxes = (invoice.Items ?? Enumerable.Empty<InvoiceItem>()).Sum(i => i.TotalTax);
            html.Append("<p>Valor dos produtos: ").Append(invoice.ProductTotal.ToString("N2", PtBr))
                .Append("<br>Desconto: ").Append(invoice.Discount.ToString("N2", PtBr))
                .Append("<br><b>Valor total: ").Append(invoice.Total.ToString("N2", PtBr)).Append("</b>");
            if (taxes > 0) html.Append("<br>Tributos totais incidentes: ").Append(taxes.ToString("N2", PtBr));
            html.Append("</p>");

            foreach (InvoicePayment payment in invoice.Payments ?? Enumerable.Empty<InvoicePayment>())
                html.Append("<p>Pagamento ").Append(payment.PaymentTypeID.ToString("00")).Append(": ").Append(payment.Value.ToString("N2", PtBr)).Append("</p>");

            if (!string.IsNullOrEmpty(invoice.QRCode))
                html.Append("<p>Consulte pelo QR Code: <span class=\"qrcode\">").Append(E(invoice.QRCode)).Append("</span></p>");
            if (!string.IsNullOrWhiteSpace(invoice.AdditionalInformation))
                html.Append("<p>Informações complementares: ").Append(E(invoice.AdditionalInformation)).Append("</p>");

            html.Append("</body></html>");
            return html.ToString();
        }

        private static string FormatKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            // Splits the key into groups of four, with a shorter last group: for "1234567890",
            // (10+3)/4 gives 3 groups, so the result is "1234 5678 90".
            var groups = Enumerable.Range(0, (key.Length + 3) / 4).Select(i => key.Substring(i * 4, Math.Min(4, key.Length - i * 4)));
            return string.Join(" ", groups);
        }

        private static string E(string text) => WebUtility.HtmlEncode(text ?? string.Empty);
    }
}
