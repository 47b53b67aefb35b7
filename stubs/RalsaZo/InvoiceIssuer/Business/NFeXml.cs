/*
 * Builds NF-e and NFC-e 4.00 XML as LINQ to XML elements in the portal fiscal namespace, along
 * with the batch, receipt query, status query, event and inutilização envelopes, none of them
 * signed. CalculateTaxes has to run before BuildNFe: it creates each item's tax list, adds ICMS,
 * PIS and COFINS from the most specific matching tax matrix rule wherever the item lacks them, and
 * sets TotalTax. BuildNFe reads that list and throws on a null one. It also parses the series and
 * reads InvoiceNumber.Value unchecked, so Validate should pass first. BuildNFe writes the access
 * key and the totals back onto the invoice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Validation;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// The NF-e 4.00 documents: the NF-e/NFC-e itself (from the invoice, its items and the tax
    /// matrix), the events (cancelamento 110111, carta de correção 110110), the inutilização and
    /// the queries, plus the access key and the NFC-e QR code.
    /// </summary>
    internal static class NFeXml
    {
        public static readonly XNamespace Ns = "http://www.portalfiscal.inf.br/nfe";
        public const string VERSION = "4.00";
        public const string EVENT_VERSION = "1.00";
        public const int EVENT_CANCEL = 110111;
        public const int EVENT_CORRECTION = 110110;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Digits(string text) => new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        public static string Money(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("0.00", Inv);
        public static string Quantity(decimal value) => value.ToString("0.0000", Inv);
        public static string Rate(decimal value) => value.ToString("0.00##", Inv);
        public static decimal Round(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
        public static string Date(DateTime date) => new DateTimeOffset(date).ToString("yyyy-MM-dd'T'HH:mm:sszzz", Inv);
        public static int TpAmb(EnumEnvironment environment) => environment == EnumEnvironment.Homologation ? 2 : 1;
        public static string Mod(EnumInvoiceModel model) => model == EnumInvoiceModel.NFCe ? "65" : "55";

        public static string ToXml(XElement element) => element.ToString(SaveOptions.DisableFormatting);

        /// <summary>
        /// Chave de acesso: cUF AAMM CNPJ mod serie nNF tpEmis cNF and the modulo-11 check digit.
        /// </summary>
        public static string AccessKey(int cUF, DateTime issueDate, string cnpj, string mod, int serie, long number, int tpEmis, int cNF)
        {
            string key = cUF.ToString("00") + issueDate.ToString("yyMM", Inv) + Digits(cnpj).PadLeft(14, '0') + mod + serie.ToString("000") + number.ToString("000000000") + tpEmis + cNF.ToString("00000000");
            return key + CheckDigit(key);
        }

        public static int CheckDigit(string key)
        {
            int sum = 0, weight = 2;
            for (int i = key.Length - 1; i >= 0; i--)
            {
                sum += (key[i] - '0') * weight;
                weight = weight == 9 ? 2 : weight + 1;
            }
            int rest = sum % 11;
            return rest < 2 ? 0 : 11 - rest;
        }

        /// <summary>
        /// The invoice's taxes per item: an item tax the invoice already carries wins; otherwise
        /// the most specific rule of the tax matrix for the item's NCM and CFOP gives CST and
        /// aliquot, over the item's net value. Items without a rule are reported.
        /// </summary>
        public static List<ErrorMessage> CalculateTaxes(Invoice invoice)
        {
            var errors = new List<ErrorMessage>();
            int index = 0;
            foreach (InvoiceItem item in invoice.Items)
            {
                index++;
                if (item.InvoiceItemTaxList == null) item.InvoiceItemTaxList = new List<InvoiceItemTax>();
                decimal gross = Round(item.Amount * item.Value);
                if (item.Total <= 0) item.Total = gross - item.Discount;
                decimal baseValue = item.Total;

                TaxMatrix rule = FindRule(invoice.taxMatrix, item);
                foreach (string name in new[] { "ICMS", "PIS", "COFINS" })
                {
                    if (item.InvoiceItemTaxList.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))) continue;
                    if (rule == null)
                    {
                        errors.Add(new ErrorMessage("E160", string.Format("Item {0} ({1}): nenhuma regra da matriz fiscal para o NCM {2} e CFOP {3} ({4})", index, item.Item?.Name, item.NcmCode, item.TaxCfopCode, name)));
                        continue;
                    }
                    string cst = name == "ICMS" ? rule.IcmsCst : name == "PIS" ? rule.PisCst : rule.CofinsCst;
                    decimal aliquot = name == "ICMS" ? rule.IcmsAliquot : name == "PIS" ? rule.PisAliquot : rule.CofinsAliquot;
                    decimal bc = name == "ICMS" && rule.IcmsReduction > 0 ? Round(baseValue * (100 - rule.IcmsReduction) / 100) : baseValue;
                    if (aliquot == 0) bc = 0;
                    item.InvoiceItemTaxList.Add(new InvoiceItemTax
                    {
                        InvoiceItemID = item.InvoiceItemID,
                        Name = name,
                        Cst = cst,
                        Bc = bc,
                        Aliq = aliquot,
                        Tax = Round(bc * aliquot / 100),
                        ReductionPercentual = name == "ICMS" ? rule.IcmsReduction : (decimal?)null,
                    });
                }
                item.TotalTax = item.InvoiceItemTaxList.Sum(t => t.Tax ?? 0);
            }
            return errors;
        }

        private static TaxMatrix FindRule(List<TaxMatrix> matrix, InvoiceItem item)
        {
            if (matrix == null) return null;
            string ncm = Digits(item.NcmCode), cfop = Digits(item.TaxCfopCode);
            return matrix
                .Where(r => (string.IsNullOrEmpty(r.NcmCode) || Digits(r.NcmCode) == ncm) && (string.IsNullOrEmpty(r.TaxCfopCode) || Digits(r.TaxCfopCode) == cfop))
                .OrderByDescending(r => (string.IsNullOrEmpty(r.NcmCode) ? 0 : 2) + (string.IsNullOrEmpty(r.TaxCfopCode) ? 0 : 1))
                .FirstOrDefault();
        }

        /// <summary>
        /// What the NF-e needs and the invoice lacks.
        /// </summary>
        public static List<ErrorMessage> Validate(Invoice invoice)
        {
            var errors = new List<ErrorMessage>();
            void Add(string code, string message) => errors.Add(new ErrorMessage(code, message));

            if (invoice.InvoiceModel != EnumInvoiceModel.NFe && invoice.InvoiceModel != EnumInvoiceModel.NFCe) Add("E100", string.Format("Modelo de nota {0} não emitido por este emissor", invoice.InvoiceModel));
            if (Digits(invoice.Company?.Cnpj).Length != 14) Add("E101", "CNPJ do emitente inválido");
            if (string.IsNullOrWhiteSpace(invoice.Company?.OfficialName)) Add("E102", "Razão social do emitente não informada");
            if (string.IsNullOrWhiteSpace(invoice.Company?.Ie)) Add("E103", "Inscrição estadual do emitente não informada");
            var address = invoice.CompanyFatAddress;
            if (address == null || address.StateIbgeCode < 11 || address.StateIbgeCode > 53 || string.IsNullOrEmpty(address.StateUF)) Add("E104", "UF do emitente não informada");
            if (address == null || address.CityIbgeCode < 1000000) Add("E105", "Município do emitente não informado");
            if (invoice.CompanyCrt < 1 || invoice.CompanyCrt > 4) Add("E106", "Regime tributário (CRT) do emitente não informado");
            if (!invoice.InvoiceNumber.HasValue || invoice.InvoiceNumber < 1 || invoice.InvoiceNumber > 999999999) Add("E107", "Número da nota inválido");
            if (!int.TryParse(invoice.InvoiceSerie, out int serie) || serie < 0 || serie > 999) Add("E108", "Série da nota inválida");
            if (invoice.InvoiceModel == EnumInvoiceModel.NFCe && (string.IsNullOrEmpty(invoice.QRCodeTokenID) || string.IsNullOrEmpty(invoice.QRCodeTokenCsc))) Add("E109", "Token (CSC) do QR Code da NFC-e não informado");
            if (invoice.Items == null || invoice.Items.Count == 0)
            {
                Add("E110", "A nota não possui itens");
                return errors;
            }

            int index = 0;
            foreach (InvoiceItem item in invoice.Items)
            {
                index++;
                if (string.IsNullOrWhiteSpace(item.Item?.Name)) Add("E111", string.Format("Item {0}: descrição não informada", index));
                if (Digits(item.NcmCode).Length != 8) Add("E112", string.Format("Item {0}: NCM inválido", index));
                if (Digits(item.TaxCfopCode).Length != 4) Add("E113", string.Format("Item {0}: CFOP inválido", index));
                if (item.Amount <= 0) Add("E114", string.Format("Item {0}: quantidade inválida", index));
                if (item.Value <= 0) Add("E115", string.Format("Item {0}: valor unitário inválido", index));
            }
            return errors;
        }

        /// <summary>
        /// The NFe element (not signed) of the invoice; fills the invoice's access key (Danfe) and
        /// totals. tpEmis comes from EmissionType (0 = 1, normal).
        /// </summary>
        public static XElement BuildNFe(Invoice invoice, DateTime issueDate, int cNF)
        {
            var company = invoice.Company;
            var address = invoice.CompanyFatAddress;
            string mod = Mod(invoice.InvoiceModel);
            bool nfce = invoice.InvoiceModel == EnumInvoiceModel.NFCe;
            int serie = int.Parse(invoice.InvoiceSerie, Inv);
            int tpEmis = invoice.EmissionType > 0 ? invoice.EmissionType : 1;
            int tpAmb = TpAmb(invoice.Environment);
            string key = AccessKey(address.StateIbgeCode, issueDate, company.Cnpj, mod, serie, invoice.InvoiceNumber.Value, tpEmis, cNF);
            invoice.Danfe = key;

            var person = invoice.PersonInvoice;
            string destDocument = Digits(person?.CnpjCpf);
            var billing = invoice.BillingAddress;
            bool interstate = billing != null && !string.IsNullOrEmpty(billing.State) && !string.Equals(billing.State, address.StateUF, StringComparison.OrdinalIgnoreCase);
            int indIEDest = person?.IcmsContributorTypeID > 0 ? person.IcmsContributorTypeID : 9;

            var ide = new XElement(Ns + "ide",
                new XElement(Ns + "cUF", address.StateIbgeCode),
                new XElement(Ns + "cNF", cNF.ToString("00000000")),
                new XElement(Ns + "natOp", Text(invoice.TransactionNature?.Name, "VENDA")),
                new XElement(Ns + "mod", mod),
                new XElement(Ns + "serie", serie),
                new XElement(Ns + "nNF", invoice.InvoiceNumber.Value),
                new XElement(Ns + "dhEmi", Date(issueDate)),
                // tpNF: saída (1) unless the invoice's operation type says entrada (code 0).
                new XElement(Ns + "tpNF", nfce || invoice.OperationTypeID == 0 || invoice.OperationTypeCode != 0 ? 1 : 0),
                new XElement(Ns + "idDest", interstate && !nfce ? 2 : 1),
                new XElement(Ns + "cMunFG", address.CityIbgeCode),
                new XElement(Ns + "tpImp", nfce ? 4 : 1),
                new XElement(Ns + "tpEmis", tpEmis),
                new XElement(Ns + "cDV", key.Substring(43)),
                new XElement(Ns + "tpAmb", tpAmb),
                new XElement(Ns + "finNFe", 1),
                new XElement(Ns + "indFinal", nfce || indIEDest == 9 ? 1 : 0),
                new XElement(Ns + "indPres", 1),
                new XElement(Ns + "procEmi", 0),
                new XElement(Ns + "verProc", "RalsaZo.InvoiceIssuer 4.00"),
                tpEmis == 1 ? null : new XElement(Ns + "dhCont", Date(invoice.ContingencyDate ?? issueDate)),
                tpEmis == 1 ? null : new XElement(Ns + "xJust", Text(invoice.ContingencyReason, "SEM COMUNICACAO COM A SEFAZ")));

            var emit = new XElement(Ns + "emit",
                new XElement(Ns + "CNPJ", Digits(company.Cnpj)),
                new XElement(Ns + "xNome", company.OfficialName),
                string.IsNullOrWhiteSpace(company.FantasyName) ? null : new XElement(Ns + "xFant", company.FantasyName),
                new XElement(Ns + "enderEmit",
                    new XElement(Ns + "xLgr", Text(address.StreetName, "NAO INFORMADO")),
                    new XElement(Ns + "nro", Text(address.StreetNumber, "SN")),
                    string.IsNullOrWhiteSpace(address.AddressComplement) ? null : new XElement(Ns + "xCpl", address.AddressComplement),
                    new XElement(Ns + "xBairro", Text(address.Quarter, "NAO INFORMADO")),
                    new XElement(Ns + "cMun", address.CityIbgeCode),
                    new XElement(Ns + "xMun", Text(address.City, "NAO INFORMADO")),
                    new XElement(Ns + "UF", address.StateUF),
                    Digits(address.ZipCode).Length == 8 ? new XElement(Ns + "CEP", Digits(address.ZipCode)) : null,
                    new XElement(Ns + "cPais", 1058),
                    new XElement(Ns + "xPais", "Brasil"),
                    Digits(company.Phone).Length >= 6 ? new XElement(Ns + "fone", Digits(company.Phone)) : null),
                new XElement(Ns + "IE", Digits(company.Ie).Length > 0 ? Digits(company.Ie) : "ISENTO"),
                new XElement(Ns + "CRT", invoice.CompanyCrt));

            XElement dest = null;
            if (destDocument.Length == 11 || destDocument.Length == 14)
            {
                dest = new XElement(Ns + "dest",
                    new XElement(Ns + (destDocument.Length == 14 ? "CNPJ" : "CPF"), destDocument),
                    string.IsNullOrWhiteSpace(person.OfficialName) ? null : new XElement(Ns + "xNome", tpAmb == 2 ? "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : person.OfficialName),
                    billing == null || nfce ? null : new XElement(Ns + "enderDest",
                        new XElement(Ns + "xLgr", Text(billing.Address, "NAO INFORMADO")),
                        new XElement(Ns + "nro", Text(billing.Number, "SN")),
                        string.IsNullOrWhiteSpace(billing.Complement) ? null : new XElement(Ns + "xCpl", billing.Complement),
                        new XElement(Ns + "xBairro", Text(billing.District, "NAO INFORMADO")),
                        new XElement(Ns + "cMun", billing.CityIbgeCode),
                        new XElement(Ns + "xMun", Text(billing.City, "NAO INFORMADO")),
                        new XElement(Ns + "UF", Text(billing.State, address.StateUF)),
                        Digits(billing.Zipcode).Length == 8 ? new XElement(Ns + "CEP", Digits(billing.Zipcode)) : null,
                        new XElement(Ns + "cPais", 1058),
                        new XElement(Ns + "xPais", "Brasil")),
                    new XElement(Ns + "indIEDest", nfce ? 9 : indIEDest),
                    indIEDest == 1 && !nfce && !string.IsNullOrWhiteSpace(person.Ie) ? new XElement(Ns + "IE", Digits(person.Ie)) : null,
                    string.IsNullOrWhiteSpace(person.Email) || nfce ? null : new XElement(Ns + "email", person.Email));
            }

            var infNFe = new XElement(Ns + "infNFe", new XAttribute("versao", VERSION), new XAttribute("Id", "NFe" + key), ide, emit, dest);

            decimal vBC = 0, vICMS = 0, vProd = 0, vDesc = 0, vFrete = 0, vSeg = 0, vOutro = 0, vPIS = 0, vCOFINS = 0, vTotTrib = 0;
            int nItem = 0;
            foreach (InvoiceItem item in invoice.Items)
            {
                nItem++;
                decimal gross = Round(item.Amount * item.Value);
                vProd += gross; vDesc += item.Discount; vFrete += item.Shipping; vSeg += item.Insurance; vOutro += item.GeneralTaxes;
                string gtin = Digits(item.GTIN ?? item.Item?.BarCode);
                if (!(gtin.Length == 8 || gtin.Length == 12 || gtin.Length == 13 || gtin.Length == 14)) gtin = "SEM GTIN";
                string unit = Text(item.ItemUnit?.Code, "UN");

                var prod = new XElement(Ns + "prod",
                    new XElement(Ns + "cProd", Text(item.InternalCode, item.ItemID.ToString(Inv))),
                    new XElement(Ns + "cEAN", gtin),
                    new XElement(Ns + "xProd", nItem == 1 && tpAmb == 2 && nfce ? "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : item.Item.Name),
                    new XElement(Ns + "NCM", Digits(item.NcmCode)),
                    string.IsNullOrWhiteSpace(item.CestCode) ? null : new XElement(Ns + "CEST", Digits(item.CestCode)),
                    new XElement(Ns + "CFOP", Digits(item.TaxCfopCode)),
                    new XElement(Ns + "uCom", unit),
                    new XElement(Ns + "qCom", Quantity(item.Amount)),
                    new XElement(Ns + "vUnCom", item.Value.ToString("0.00########", Inv)),
                    new XElement(Ns + "vProd", Money(gross)),
                    new XElement(Ns + "cEANTrib", gtin),
                    new XElement(Ns + "uTrib", unit),
                    new XElement(Ns + "qTrib", Quantity(item.Amount)),
                    new XElement(Ns + "vUnTrib", item.Value.ToString("0.00########", Inv)),
                    item.Shipping > 0 ? new XElement(Ns + "vFrete", Money(item.Shipping)) : null,
                    item.Insurance > 0 ? new XElement(Ns + "vSeg", Money(item.Insurance)) : null,
                    item.Discount > 0 ? new XElement(Ns + "vDesc", Money(item.Discount)) : null,
                    item.GeneralTaxes > 0 ? new XElement(Ns + "vOutro", Money(item.GeneralTaxes)) : null,
                    new XElement(Ns + "indTot", 1));

                InvoiceItemTax icms = Tax(item, "ICMS"), pis = Tax(item, "PIS"), cofins = Tax(item, "COFINS");
                int orig = item.CstDigit ?? 0;
                XElement icmsGroup;
                string icmsCst = Digits(icms.Cst);
                if (invoice.CompanyCrt == 1 || invoice.CompanyCrt == 2 || invoice.CompanyCrt == 4)
                {
                    icmsGroup = new XElement(Ns + "ICMSSN102", new XElement(Ns + "orig", orig), new XElement(Ns + "CSOSN", icmsCst.Length == 3 ? icmsCst : "102"));
                }
                else if (icmsCst == "40" || icmsCst == "41" || icmsCst == "50")
                {
                    icmsGroup = new XElement(Ns + "ICMS40", new XElement(Ns + "orig", orig), new XElement(Ns + "CST", icmsCst));
                }
                else
                {
                    icmsGroup = new XElement(Ns + "ICMS00", new XElement(Ns + "orig", orig), new XElement(Ns + "CST", "00"), new XElement(Ns + "modBC", 3),
                        new XElement(Ns + "vBC", Money(icms.Bc ?? 0)), new XElement(Ns + "pICMS", Rate(icms.Aliq ?? 0)), new XElement(Ns + "vICMS", Money(icms.Tax ?? 0)));
                    vBC += icms.Bc ?? 0; vICMS += icms.Tax ?? 0;
                }

                decimal itemTaxes = item.TotalTax;
                vTotTrib += itemTaxes;
                vPIS += pis.Tax ?? 0; vCOFINS += cofins.Tax ?? 0;

                var det = new XElement(Ns + "det", new XAttribute("nItem", nItem), prod,
                    new XElement(Ns + "imposto",
                        itemTaxes > 0 ? new XElement(Ns + "vTotTrib", Money(itemTaxes)) : null,
                        new XElement(Ns + "ICMS", icmsGroup),
                        new XElement(Ns + "PIS", Contribution("PIS", pis)),
                        new XElement(Ns + "COFINS", Contribution("COFINS", cofins))));
                infNFe.Add(det);
            }

            decimal vNF = vProd - vDesc + vFrete + vSeg + vOutro;
            invoice.ProductTotal = vProd;
            invoice.Discount = vDesc;
            invoice.Total = vNF;

            infNFe.Add(new XElement(Ns + "total", new XElement(Ns + "ICMSTot",
                new XElement(Ns + "vBC", Money(vBC)), new XElement(Ns + "vICMS", Money(vICMS)), new XElement(Ns + "vICMSDeson", "0.00"),
                new XElement(Ns + "vFCP", "0.00"), new XElement(Ns + "vBCST", "0.00"), new XElement(Ns + "vST", "0.00"),
                new XElement(Ns + "vFCPST", "0.00"), new XElement(Ns + "vFCPSTRet", "0.00"), new XElement(Ns + "vProd", Money(vProd)),
                new XElement(Ns + "vFrete", Money(vFrete)), new XElement(Ns + "vSeg", Money(vSeg)), new XElement(Ns + "vDesc", Money(vDesc)),
                new XElement(Ns + "vII", "0.00"), new XElement(Ns + "vIPI", "0.00"), new XElement(Ns + "vIPIDevol", "0.00"),
                new XElement(Ns + "vPIS", Money(vPIS)), new XElement(Ns + "vCOFINS", Money(vCOFINS)), new XElement(Ns + "vOutro", Money(vOutro)),
                new XElement(Ns + "vNF", Money(vNF)),
                vTotTrib > 0 ? new XElement(Ns + "vTotTrib", Money(vTotTrib)) : null)));

            string modFrete = Digits(invoice.InvoiceCarrier?.ShippingTypeCode);
            infNFe.Add(new XElement(Ns + "transp", new XElement(Ns + "modFrete", nfce || modFrete.Length != 1 ? "9" : modFrete)));

            var pag = new XElement(Ns + "pag");
            if (invoice.Payments == null || invoice.Payments.Count == 0)
                pag.Add(new XElement(Ns + "detPag", new XElement(Ns + "tPag", nfce ? "01" : "90"), new XElement(Ns + "vPag", Money(nfce ? vNF : 0))));
            else
                foreach (InvoicePayment payment in invoice.Payments)
                    pag.Add(new XElement(Ns + "detPag", new XElement(Ns + "tPag", payment.PaymentTypeID.ToString("00")), new XElement(Ns + "vPag", Money(payment.Value))));
            decimal paid = invoice.Payments?.Sum(p => p.Value) ?? 0;
            if (paid > vNF) pag.Add(new XElement(Ns + "vTroco", Money(paid - vNF)));
            infNFe.Add(pag);

            if (!string.IsNullOrWhiteSpace(invoice.AdditionalInformation))
                infNFe.Add(new XElement(Ns + "infAdic", new XElement(Ns + "infCpl", invoice.AdditionalInformation)));

            return new XElement(Ns + "NFe", infNFe);
        }

        private static InvoiceItemTax Tax(InvoiceItem item, string name)
        {
            return item.InvoiceItemTaxList.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new InvoiceItemTax { Name = name, Cst = "99" };
        }

        /// <summary>
        /// PIS/COFINS group by CST: 01/02 taxed by aliquot, 04-09 not taxed, anything else "outras".
        /// </summary>
        private static XElement Contribution(string name, InvoiceItemTax tax)
        {
            string cst = Digits(tax.Cst).PadLeft(2, '0');
            if (cst == "01" || cst == "02")
                return new XElement(Ns + (name + "Aliq"), new XElement(Ns + "CST", cst), new XElement(Ns + "vBC", Money(tax.Bc ?? 0)),
                    new XElement(Ns + ("p" + name), Rate(tax.Aliq ?? 0)), new XElement(Ns + ("v" + name), Money(tax.Tax ?? 0)));
            if (string.CompareOrdinal(cst, "04") >= 0 && string.CompareOrdinal(cst, "09") <= 0)
                return new XElement(Ns + (name + "NT"), new XElement(Ns + "CST", cst));
            return new XElement(Ns + (name + "Outr"), new XElement(Ns + "CST", cst), new XElement(Ns + "vBC", Money(tax.Bc ?? 0)),
                new XElement(Ns + ("p" + name), Rate(tax.Aliq ?? 0)), new XElement(Ns + ("v" + name), Money(tax.Tax ?? 0)));
        }

        /// <summary>
        /// NFC-e QR code, version 2 on-line: chave|2|tpAmb|idToken|SHA-1(chave|2|tpAmb|idToken + CSC).
        /// </summary>
        public static string QRCode(string baseUrl, string key, int tpAmb, string tokenId, string csc)
        {
            string parameters = string.Format("{0}|2|{1}|{2}", key, tpAmb, int.Parse(Digits(tokenId), Inv));
            using (var sha1 = SHA1.Create())
            {
                string hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(parameters + csc))).Replace("-", string.Empty);
                return baseUrl + "?p=" + parameters + "|" + hash;
            }
        }

        public static XElement EnviNFe(long idLote, bool sync, XElement nfe)
        {
            return new XElement(Ns + "enviNFe", new XAttribute("versao", VERSION), new XElement(Ns + "idLote", idLote), new XElement(Ns + "indSinc", sync ? 1 : 0), nfe);
        }

        public static XElement ConsReciNFe(int tpAmb, string receipt)
        {
            return new XElement(Ns + "consReciNFe", new XAttribute("versao", VERSION), new XElement(Ns + "tpAmb", tpAmb), new XElement(Ns + "nRec", receipt));
        }

        public static XElement ConsSitNFe(int tpAmb, string key)
        {
            return new XElement(Ns + "consSitNFe", new XAttribute("versao", VERSION), new XElement(Ns + "tpAmb", tpAmb), new XElement(Ns + "xServ", "CONSULTAR"), new XElement(Ns + "chNFe", key));
        }

        /// <summary>
        /// envEvento with one event on the access key: 110111 (detail: nProt, xJust) or 110110
        /// (detail: xCorrecao, xCondUso).
        /// </summary>
        public static XElement EnvEvento(long idLote, int tpAmb, string key, int eventType, int sequence, DateTime date, string protocol, string text)
        {
            string cnpj = key.Substring(6, 14);
            XElement detail;
            if (eventType == EVENT_CANCEL)
                detail = new XElement(Ns + "detEvento", new XAttribute("versao", EVENT_VERSION),
                    new XElement(Ns + "descEvento", "Cancelamento"), new XElement(Ns + "nProt", protocol), new XElement(Ns + "xJust", text));
            else
                detail = new XElement(Ns + "detEvento", new XAttribute("versao", EVENT_VERSION),
                    new XElement(Ns + "descEvento", "Carta de Correcao"), new XElement(Ns + "xCorrecao", text),
                    new XElement(Ns + "xCondUso", "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida."));

            var infEvento = new XElement(Ns + "infEvento", new XAttribute("Id", "ID" + eventType + key + sequence.ToString("00")),
                new XElement(Ns + "cOrgao", key.Substring(0, 2)),
                new XElement(Ns + "tpAmb", tpAmb),
                new XElement(Ns + "CNPJ", cnpj),
                new XElement(Ns + "chNFe", key),
                new XElement(Ns + "dhEvento", Date(date)),
                new XElement(Ns + "tpEvento", eventType),
                new XElement(Ns + "nSeqEvento", sequence),
                new XElement(Ns + "verEvento", EVENT_VERSION),
                detail);

            return new XElement(Ns + "envEvento", new XAttribute("versao", EVENT_VERSION), new XElement(Ns + "idLote", idLote),
                new XElement(Ns + "evento", new XAttribute("versao", EVENT_VERSION), infEvento));
        }

        public static XElement InutNFe(int tpAmb, int cUF, string year, string cnpj, string mod, int serie, long start, long end, string justification)
        {
            string yy = Digits(year);
            yy = yy.Length >= 2 ? yy.Substring(yy.Length - 2) : yy.PadLeft(2, '0');
            string id = "ID" + cUF.ToString("00") + yy + Digits(cnpj).PadLeft(14, '0') + mod + serie.ToString("000") + start.ToString("000000000") + end.ToString("000000000");
            return new XElement(Ns + "inutNFe", new XAttribute("versao", VERSION),
                new XElement(Ns + "infInut", new XAttribute("Id", id),
                    new XElement(Ns + "tpAmb", tpAmb),
                    new XElement(Ns + "xServ", "INUTILIZAR"),
                    new XElement(Ns + "cUF", cUF.ToString("00")),
                    new XElement(Ns + "ano", yy),
                    new XElement(Ns + "CNPJ", Digits(cnpj)),
                    new XElement(Ns + "mod", mod),
                    new XElement(Ns + "serie", serie),
                    new XElement(Ns + "nNFIni", start),
                    new XElement(Ns + "nNFFin", end),
                    new XElement(Ns + "xJust", justification)));
        }

        private static string Text(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

        /// <summary>First descendant with this local name (any namespace), or null.</summary>
        public static XElement Find(XElement root, string name) => root?.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == name);

        public static string Value(XElement root, string name) => Find(root, name)?.Value;
    }
}
