using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// CF-e-SAT: the sale data (CFe, layout of the SAT's "dados da venda") and the cancel data (CFeCanc) that
    /// the SAT device signs and authorises. The SAT itself numbers the coupon, computes the totals and builds the key.
    /// </summary>
    public partial class InvoiceIssuerBusiness
    {
        private const int SAT_TRIBUTE_ICMS = 1, SAT_TRIBUTE_PIS = 3, SAT_TRIBUTE_COFINS = 4;

        public ResponseInvoice GenerateSatXml(RequestInvoice request)
        {
            var errors = ValidateSat(request, false);
            if (errors.Count > 0) return SatError(request, errors);

            var invoice = request.invoice;
            var infCFe = new XElement("infCFe", new XAttribute("versaoDadosEnt", SatLayout(request)),
                SatIde(request),
                new XElement("emit",
                    new XElement("CNPJ", SatDigits(request.satIssuerCNPJ)),
                    new XElement("IE", SatDigits(request.satIssuerIE)),
                    string.IsNullOrEmpty(invoice.Company?.Im) ? null : new XElement("IM", SatDigits(invoice.Company.Im)),
                    string.IsNullOrEmpty(invoice.Company?.Im) ? null : new XElement("cRegTribISSQN", "1"),
                    new XElement("indRatISSQN", "N")),
                SatDest(invoice));

            int number = 0;
            foreach (var item in invoice.Items)
                infCFe.Add(SatItem(++number, item, invoice.CompanyCrt));

            decimal totalTax = invoice.Items.Sum(i => i.TotalTax);
            infCFe.Add(new XElement("total", totalTax > 0 ? new XElement("vCFeLei12741", SatMoney(totalTax)) : null));

            var payments = invoice.Payments != null && invoice.Payments.Count > 0
                ? invoice.Payments
                : new List<InvoicePayment> { new InvoicePayment { PaymentTypeID = 1, Value = invoice.Total } };
            infCFe.Add(new XElement("pgto", payments.Select(p => new XElement("MP",
                new XElement("cMP", p.PaymentTypeID > 0 && p.PaymentTypeID < 100 ? p.PaymentTypeID.ToString("00") : "99"),
                new XElement("vMP", SatMoney(p.Value))))));

            if (!string.IsNullOrEmpty(invoice.AdditionalInformation))
                infCFe.Add(new XElement("infAdic", new XElement("infCpl", SatText(invoice.AdditionalInformation, 5000))));

            return SatXmlResponse(request, new XElement("CFe", infCFe), "Dados da venda do CF-e-SAT gerados.");
        }

        public ResponseInvoice GenerateSatXmlCancel(RequestInvoice request)
        {
            var errors = ValidateSat(request, true);
            if (errors.Count > 0) return SatError(request, errors);

            string key = SatDigits(request.invoice.Danfe);
            var infCFe = new XElement("infCFe", new XAttribute("chCanc", "CFe" + key),
                SatIde(request),
                new XElement("emit"),
                SatDest(request.invoice),
                new XElement("total"),
                new XElement("infAdic"));

            return SatXmlResponse(request, new XElement("CFeCanc", infCFe), "Dados do cancelamento do CF-e-SAT gerados.");
        }

        private static List<string> ValidateSat(RequestInvoice request, bool cancel)
        {
            var errors = new List<string>();
            if (request?.invoice == null) { errors.Add("Nota fiscal não informada"); return errors; }
            if (string.IsNullOrEmpty(request.satSignature)) errors.Add("Assinatura do aplicativo comercial (signAC) do SAT não informada");
            if (string.IsNullOrEmpty(SatDigits(request.satSoftwareHouseCNPJ))) errors.Add("CNPJ da software house do SAT não informado");
            if (cancel)
            {
                if (SatDigits(request.invoice.Danfe)?.Length != 44) errors.Add("Chave do CF-e a cancelar inválida: " + request.invoice.Danfe);
            }
            else
            {
                if (string.IsNullOrEmpty(SatDigits(request.satIssuerCNPJ))) errors.Add("CNPJ do emitente do SAT não informado");
                if (request.invoice.Items == null || request.invoice.Items.Count == 0) errors.Add("O cupom não possui itens");
            }
            return errors;
        }

        private static XElement SatIde(RequestInvoice request)
        {
            return new XElement("ide",
                new XElement("CNPJ", SatDigits(request.satSoftwareHouseCNPJ)),
                new XElement("signAC", request.satSignature),
                new XElement("numeroCaixa", request.satCashierNumber.ToString("000")));
        }

        private static XElement SatDest(Invoice invoice)
        {
            string document = SatDigits(invoice.PersonInvoice?.CnpjCpf);
            if (string.IsNullOrEmpty(document)) return new XElement("dest");
            return new XElement("dest",
                new XElement(document.Length == 14 ? "CNPJ" : "CPF", document),
                string.IsNullOrEmpty(invoice.PersonInvoice.OfficialName) ? null : new XElement("xNome", SatText(invoice.PersonInvoice.OfficialName, 60)));
        }

        private static XElement SatItem(int number, InvoiceItem item, int crt)
        {
            var taxes = item.InvoiceItemTaxList ?? new List<InvoiceItemTax>();
            var icms = taxes.FirstOrDefault(t => t.TaxTributeID == SAT_TRIBUTE_ICMS);
            var pis = taxes.FirstOrDefault(t => t.TaxTributeID == SAT_TRIBUTE_PIS);
            var cofins = taxes.FirstOrDefault(t => t.TaxTributeID == SAT_TRIBUTE_COFINS);
            string origin = (item.CstDigit ?? 0).ToString();

            XElement icmsGroup;
            if (crt != 3)
            {
                string csosn = string.IsNullOrEmpty(icms?.Cst) ? "102" : icms.Cst;
                icmsGroup = csosn == "900"
                    ? new XElement("ICMSSN900", new XElement("Orig", origin), new XElement("CSOSN", csosn), new XElement("pICMS", SatMoney(icms?.Aliq ?? 0)))
                    : new XElement("ICMSSN102", new XElement("Orig", origin), new XElement("CSOSN", csosn));
            }
            else
            {
                string cst = string.IsNullOrEmpty(icms?.Cst) ? "00" : icms.Cst;
                icmsGroup = new[] { "00", "20", "90" }.Contains(cst)
                    ? new XElement("ICMS00", new XElement("Orig", origin), new XElement("CST", cst), new XElement("pICMS", SatMoney(icms?.Aliq ?? 0)))
                    : new XElement("ICMS40", new XElement("Orig", origin), new XElement("CST", cst));
            }

            return new XElement("det", new XAttribute("nItem", number),
                new XElement("prod",
                    new XElement("cProd", SatText(string.IsNullOrEmpty(item.InternalCode) ? item.ItemID.ToString() : item.InternalCode, 60)),
                    SatGtin(item.GTIN) == null ? null : new XElement("cEAN", SatGtin(item.GTIN)),
                    new XElement("xProd", SatText(item.Item?.Name ?? item.InternalCode, 120)),
                    string.IsNullOrEmpty(item.NcmCode) ? null : new XElement("NCM", item.NcmCode),
                    string.IsNullOrEmpty(item.CestCode) ? null : new XElement("CEST", item.CestCode),
                    new XElement("CFOP", item.TaxCfopCode),
                    new XElement("uCom", SatText(item.ItemUnit?.Code ?? "UN", 6)),
                    new XElement("qCom", item.Amount.ToString("0.0000", CultureInfo.InvariantCulture)),
                    new XElement("vUnCom", SatMoney(item.Value)),
                    new XElement("indRegra", "A"),
                    item.Discount > 0 ? new XElement("vDesc", SatMoney(item.Discount)) : null,
                    item.GeneralTaxes > 0 ? new XElement("vOutro", SatMoney(item.GeneralTaxes)) : null),
                new XElement("imposto",
                    item.TotalTax > 0 ? new XElement("vItem12741", SatMoney(item.TotalTax)) : null,
                    new XElement("ICMS", icmsGroup),
                    new XElement("PIS", SatContribution("PIS", pis, crt)),
                    new XElement("COFINS", SatContribution("COFINS", cofins, crt))));
        }

        /// <summary>PIS/COFINS group: taxed by aliquot (CST 01, 02), Simples Nacional (49) or not taxed (04-09).</summary>
        private static XElement SatContribution(string name, InvoiceItemTax tax, int crt)
        {
            string cst = string.IsNullOrEmpty(tax?.Cst) ? (crt == 3 ? "07" : "49") : tax.Cst;
            if (cst == "01" || cst == "02")
                return new XElement(name + "Aliq", new XElement("CST", cst), new XElement("vBC", SatMoney(tax?.Bc ?? 0)),
                    new XElement("p" + name, ((tax?.Aliq ?? 0) / 100).ToString("0.0000", CultureInfo.InvariantCulture)));
            if (cst == "49")
                return new XElement(name + "SN", new XElement("CST", cst));
            if (new[] { "04", "05", "06", "07", "08", "09" }.Contains(cst))
                return new XElement(name + "NT", new XElement("CST", cst));
            return new XElement(name + "Outr", new XElement("CST", cst), new XElement("vBC", SatMoney(tax?.Bc ?? 0)),
                new XElement("p" + name, ((tax?.Aliq ?? 0) / 100).ToString("0.0000", CultureInfo.InvariantCulture)));
        }

        private static ResponseInvoice SatXmlResponse(RequestInvoice request, XElement root, string description)
        {
            string xml = root.ToString(SaveOptions.DisableFormatting);
            var response = new ResponseInvoice(HttpStatusCode.OK, description);
            response.success = true;
            response.invoice = request.invoice;
            response.file = new FileInvoice { request = new FileXml(xml) };
            return response;
        }

        private static ResponseInvoice SatError(RequestInvoice request, List<string> errors)
        {
            var response = new ResponseInvoice(HttpStatusCode.BadRequest, string.Join(", ", errors));
            response.success = false;
            response.invoice = request?.invoice;
            foreach (string error in errors)
                response.errors.Add(new ErrorMessage { message = error });
            return response;
        }

        private static string SatLayout(RequestInvoice request) => string.IsNullOrEmpty(request.satLayoutVersion) ? "0.08" : request.satLayoutVersion;

        private static string SatMoney(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

        private static string SatDigits(string value) => value == null ? null : new string(value.Where(char.IsDigit).ToArray());

        private static string SatGtin(string gtin)
        {
            string digits = SatDigits(gtin);
            return !string.IsNullOrEmpty(digits) && new[] { 8, 12, 13, 14 }.Contains(digits.Length) ? digits : null;
        }

        private static string SatText(string value, int max)
        {
            value = (value ?? string.Empty).Trim();
            return value.Length > max ? value.Substring(0, max) : value;
        }
    }
}
