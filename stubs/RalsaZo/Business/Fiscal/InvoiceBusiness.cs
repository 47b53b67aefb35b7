using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalsaZo.DataAccess.Location;
using RalsaZo.Interfaces.Logging;
using RalsaZo.Models.Fiscal;
using RalsaZo.Models.Sync;
using Newtonsoft.Json;

namespace RalsaZo.Business.Fiscal
{
    /// <summary>
    /// Builds the ERP's invoices from PDV coupons: items with CFOP and taxes (ICMS, PIS, COFINS), the
    /// approximate tax burden (IBPT), totals and payments.
    /// </summary>
    public class InvoiceBusiness
    {
        private const int TRIBUTE_ICMS = 1;
        private const int TRIBUTE_PIS = 3;
        private const int TRIBUTE_COFINS = 4;
        private const string DEFAULT_CFOP = "5102";

        private readonly ILoggerMup loggerMup;
        private readonly IConfigurationMup configurationMup;
        private readonly LocationDataAccess locationDataAccess;
        private readonly bool isOffline;

        public InvoiceBusiness(ILoggerMup loggerMup, IConfigurationMup configurationMup, LocationDataAccess locationDataAccess, bool isOffline)
        {
            this.loggerMup = loggerMup;
            this.configurationMup = configurationMup;
            this.locationDataAccess = locationDataAccess ?? new LocationDataAccess();
            this.isOffline = isOffline;
        }

        /// <summary>
        /// The tax rules in the issuer's tax-matrix terms: the CSOSN stands in for the CST of a rule that has
        /// none, missing aliquots are zero.
        /// </summary>
        public Task<List<TaxCalculationInvoice>> CastITaxCalculationInvoiceAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, List<TaxCalculation> list)
        {
            return Task.FromResult((list ?? new List<TaxCalculation>()).Select(t => new TaxCalculationInvoice
            {
                TaxCalculationID = t.ID,
                NcmCode = Digits(t.Ncm),
                TaxCfopCode = Digits(t.Cfop),
                IcmsCst = FirstNotEmpty(t.CstIcms, t.Csosn),
                Csosn = t.Csosn,
                IcmsAliquot = t.IcmsAliquot ?? 0,
                IcmsReduction = t.IcmsBaseReduction ?? 0,
                PisCst = t.CstPis,
                PisAliquot = t.PisAliquot ?? 0,
                CofinsCst = t.CstCofins,
                CofinsAliquot = t.CofinsAliquot ?? 0,
                State = t.State,
            }).ToList());
        }

        public Task<List<TaxIBPTInvoice>> CastITaxIBPTInvoiceAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, List<TaxIBPT> list) => Task.FromResult(Cast<TaxIBPTInvoice>(list));
        public Task<List<TransactionNatureInvoice>> CastITransactionNatureInvoiceAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, List<TransactionNature> list) => Task.FromResult(Cast<TransactionNatureInvoice>(list));
        public Task<List<TransactionNatureTaxCfopInvoice>> CastITransactionNatureTaxCfopInvoiceAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, List<TransactionNatureTaxCfop> list) => Task.FromResult(Cast<TransactionNatureTaxCfopInvoice>(list));
        public Task<List<TransactionNatureTaxCfopItemInvoice>> CastITransactionNatureTaxCfopItemInvoiceAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, List<TransactionNatureTaxCfopItem> list) => Task.FromResult(Cast<TransactionNatureTaxCfopItemInvoice>(list));

        /// <summary>
        /// Copies the PDV's rows onto the invoice-side types by property name; a missing list gives an empty one.
        /// </summary>
        private static List<T> Cast<T>(object list)
        {
            if (list == null) return new List<T>();
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(list));
        }

        /// <summary>
        /// The invoice of a coupon, issued by the PDV itself (not by the ERP): number and series as given,
        /// issuer from the company, receiver from the client, one item per coupon item with its CFOP (item
        /// rule, then the transaction nature's, then the tax rule's, then 5102) and taxes (the item's tax
        /// rule, else the rule of its NCM, else the rule without NCM), the IBPT burden by NCM, and the payments.
        /// </summary>
        public Task<Invoice> BuildInvoiceAutonomusAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, InvoiceGenerationModeEnum generationMode, InvoiceModelEnum invoiceModel, InvoiceOriginEnum invoiceOrigin,
            Order order, long invoiceNumber, string invoiceSerie, Client client, Company company,
            List<TaxCalculationInvoice> listTaxCalculation, List<TransactionNatureTaxCfopInvoice> listTransactionNatureTaxCfop, List<TransactionNatureInvoice> listTransactionNature,
            List<TransactionNatureTaxCfopItemInvoice> listTransactionNatureTaxCfopItem, List<TaxIBPTInvoice> listTaxIBPT, int emissionType, AddressInfo deliveryAddress,
            string additionalInformation, DateTime? contingencyDate = null, string contingencyReason = null)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            if (company == null) throw new ArgumentNullException(nameof(company));
            if (order.Items == null || order.Items.Count == 0) throw new InvalidOperationException("O cupom não possui itens");

            listTaxCalculation = listTaxCalculation ?? new List<TaxCalculationInvoice>();
            listTransactionNatureTaxCfop = listTransactionNatureTaxCfop ?? new List<TransactionNatureTaxCfopInvoice>();
            listTransactionNature = listTransactionNature ?? new List<TransactionNatureInvoice>();
            listTransactionNatureTaxCfopItem = listTransactionNatureTaxCfopItem ?? new List<TransactionNatureTaxCfopItemInvoice>();
            listTaxIBPT = listTaxIBPT ?? new List<TaxIBPTInvoice>();

            var companyAddress = order.CompanyAddress ?? company.BillingAddressInvoice ?? new AddressInfo();
            var stateUF = companyAddress.State ?? locationDataAccess.GetStateUF(companyAddress.CityIbgeCode);
            var crt = company.TaxRegimeID > 0 ? company.TaxRegimeID : 1;

            var invoice = new Invoice
            {
                InstallID = company.OmegaID,
                InvoiceModel = (int)invoiceModel,
                InvoiceOrigin = (int)invoiceOrigin,
                GenerationMode = (int)generationMode,
                InvoiceNumber = invoiceNumber,
                InvoiceSerie = invoiceSerie,
                IssueDate = order.Date,
                InputOutputDate = order.Date,
                EmissionType = emissionType,
                ContingencyDate = contingencyDate,
                ContingencyReason = contingencyReason,
                AdditionalInformation = additionalInformation,
                QRCodeTokenID = company.QRCodeNfceTokenID,
                QRCodeTokenCsc = company.QRCodeNfceTokenCsc,
                Company = new InvoiceCompany
                {
                    Cnpj = Digits(company.CNPJ),
                    OfficialName = company.Name,
                    FantasyName = company.TradeName,
                    Ie = Digits(company.IE),
                    Im = company.IM,
                    Phone = Digits(company.Phone),
                    Email = company.Email,
                },
                CompanyCrt = crt,
                CompanyFatAddress = new InvoiceCompanyAddress
                {
                    StreetName = companyAddress.Address,
                    StreetNumber = companyAddress.Number,
                    AddressComplement = companyAddress.Complement,
                    Quarter = companyAddress.Quarter,
                    CityIbgeCode = companyAddress.CityIbgeCode,
                    City = companyAddress.City,
                    StateUF = stateUF,
                    StateIbgeCode = locationDataAccess.GetStateIbgeCode(stateUF),
                    ZipCode = Digits(companyAddress.ZipCode),
                    CountryBacenCode = companyAddress.CountryCode > 0 ? companyAddress.CountryCode : 1058,
                },
                // A consumer invoice goes to the final consumer, inside the state.
                TargetIssueCode = "1",
                PaymentType = 0,
                Items = new List<InvoiceItem>(),
                Payments = new List<InvoicePaymentInfo>(),
            };

            client = client ?? order.Client;
            var document = client != null ? Digits(!string.IsNullOrEmpty(client.CNPJ) ? client.CNPJ : client.CPF) : null;
            if (!string.IsNullOrEmpty(document))
            {
                invoice.PersonInvoice = new InvoicePerson
                {
                    OfficialName = client.Name,
                    CnpjCpf = document,
                    Ie = Digits(client.IE),
                    Email = client.Email,
                    Phone = Digits(client.Phone),
                    PersonEntityType = document.Length == 14 ? PersonType.Legal : PersonType.Physic,
                    IcmsContributorTypeID = 9,
                };
                if (client.Address != null)
                    invoice.BillingAddress = ToPersonAddress(client.Address);
            }
            if (deliveryAddress != null)
                invoice.DeliveryAddress = ToPersonAddress(deliveryAddress);

            long? transactionNatureID = null;
            foreach (var orderItem in order.Items)
            {
                var item = BuildItem(orderItem, stateUF, crt, listTaxCalculation, listTransactionNatureTaxCfop, listTransactionNatureTaxCfopItem, listTaxIBPT);
                item.InvoiceItemID = invoice.Items.Count + 1;
                invoice.Items.Add(item);
                transactionNatureID = transactionNatureID ?? orderItem.TransactionNatureID;
            }

            var transactionNature = listTransactionNature.FirstOrDefault(t => t.ID == transactionNatureID) ?? listTransactionNature.FirstOrDefault();
            invoice.TransactionNature = new InvoiceTransactionNature
            {
                TransactionNatureID = transactionNature?.ID ?? 0,
                Name = transactionNature?.Name ?? "VENDA AO CONSUMIDOR",
            };
            invoice.OperationTypeID = transactionNature?.OperationTypeID ?? 1;

            // The coupon's own discount and increase are shared out over the items, in proportion to their value.
            Apportion(invoice.Items, order.DiscountValue ?? 0, (i, v) => i.Discount += v);
            Apportion(invoice.Items, order.IncreaseValue ?? 0, (i, v) => i.GeneralTaxes += v);

            invoice.ProductTotal = Round(invoice.Items.Sum(i => i.Total));
            invoice.Discount = Round(invoice.Items.Sum(i => i.Discount));
            invoice.GeneralTaxes = Round(invoice.Items.Sum(i => i.GeneralTaxes));
            invoice.Total = Round(invoice.ProductTotal - invoice.Discount + invoice.GeneralTaxes);
            invoice.FederalTax = Round(invoice.Items.Sum(i => i.FederalTax ?? 0));
            invoice.ImportTax = Round(invoice.Items.Sum(i => i.ImportTax ?? 0));
            invoice.StateTax = Round(invoice.Items.Sum(i => i.StateTax ?? 0));
            invoice.MunicipalTax = Round(invoice.Items.Sum(i => i.MunicipalTax ?? 0));
            invoice.IbptSource = listTaxIBPT.Select(t => t.Source).FirstOrDefault(s => !string.IsNullOrEmpty(s));

            foreach (var payment in order.Payments ?? new List<OperationPayment>())
            {
                invoice.Payments.Add(new InvoicePaymentInfo
                {
                    PaymentTypeID = payment.PaymentTypeID,
                    PaymentTypeCode = payment.PaymentTypeCode,
                    Value = payment.Value,
                    CardCnpj = payment.CardCnpj,
                    CardBrandCode = payment.CardBrandCode,
                    AuthorizationCode = payment.AuthorizationCode,
                });
            }
            var paid = Round(invoice.Payments.Sum(p => p.Value));
            if (invoice.Payments.Count == 0)
                invoice.Payments.Add(new InvoicePaymentInfo { PaymentTypeID = 1, PaymentTypeCode = "01", Value = invoice.Total });
            else if (paid > invoice.Total)
                invoice.Change = Round(paid - invoice.Total);

            loggerMup?.Information(null, string.Format("Nota {0} série {1} montada: {2} itens, total {3:0.00}", invoiceNumber, invoiceSerie, invoice.Items.Count, invoice.Total));
            return Task.FromResult(invoice);
        }

        private InvoiceItem BuildItem(OperationItem orderItem, string stateUF, int crt, List<TaxCalculationInvoice> listTaxCalculation, List<TransactionNatureTaxCfopInvoice> listTransactionNatureTaxCfop,
            List<TransactionNatureTaxCfopItemInvoice> listTransactionNatureTaxCfopItem, List<TaxIBPTInvoice> listTaxIBPT)
        {
            var ncm = Digits(orderItem.Ncm);
            var value = orderItem.SaleValue ?? 0;
            var total = orderItem.TotalValue ?? Round(orderItem.Amount * value);

            var taxCalculation = listTaxCalculation.FirstOrDefault(t => orderItem.TaxCalculationID.HasValue && t.TaxCalculationID == orderItem.TaxCalculationID.Value)
                ?? listTaxCalculation.FirstOrDefault(t => !string.IsNullOrEmpty(ncm) && t.NcmCode == ncm && (string.IsNullOrEmpty(t.State) || t.State == stateUF))
                ?? listTaxCalculation.FirstOrDefault(t => string.IsNullOrEmpty(t.NcmCode) && (string.IsNullOrEmpty(t.State) || t.State == stateUF));

            var natureCfops = listTransactionNatureTaxCfop.Where(t => orderItem.TransactionNatureID.HasValue && t.TransactionNatureID == orderItem.TransactionNatureID.Value).ToList();
            var natureCfop = natureCfops.FirstOrDefault(t => t.State == stateUF) ?? natureCfops.FirstOrDefault(t => string.IsNullOrEmpty(t.State));
            var itemCfop = listTransactionNatureTaxCfopItem.FirstOrDefault(t => t.ItemID == orderItem.ItemID && (natureCfop == null || t.TransactionNatureTaxCfopID == natureCfop.ID));
            var cfop = FirstNotEmpty(itemCfop?.Cfop, natureCfop?.Cfop, taxCalculation?.TaxCfopCode, DEFAULT_CFOP);

            var item = new InvoiceItem
            {
                ItemID = orderItem.ItemID,
                Item = new InvoiceItemProduct { Name = orderItem.Name, BarCode = orderItem.Barcode },
                ItemUnit = new InvoiceItemUnit { Code = string.IsNullOrEmpty(orderItem.Unit) ? "UN" : orderItem.Unit },
                InternalCode = orderItem.ItemID.ToString(),
                GTIN = IsGtin(orderItem.Barcode) ? orderItem.Barcode : "SEM GTIN",
                NcmCode = ncm,
                CestCode = Digits(orderItem.Cest),
                TaxCfopCode = Digits(cfop),
                CstDigit = orderItem.Origin ?? 0,
                Amount = orderItem.Amount,
                Value = value,
                Total = total,
                Discount = orderItem.DiscountValue ?? 0,
                GeneralTaxes = orderItem.IncreaseValue ?? 0,
                InvoiceItemTaxList = new List<InvoiceItemTaxInfo>(),
            };

            var taxBase = Round(item.Total - item.Discount + item.GeneralTaxes);
            // Simples Nacional (CRT 1/2) uses the CSOSN, the normal regime the ICMS CST.
            // Simples Nacional (CRT 1/2) has a CSOSN and no ICMS highlighted; the normal regime a CST and the aliquot.
            var icmsCst = crt == 3 ? FirstNotEmpty(taxCalculation?.IcmsCst, "00") : FirstNotEmpty(taxCalculation?.Csosn, "102");
            var icmsAliquot = crt == 3 ? taxCalculation?.IcmsAliquot ?? 0 : 0;
            var icmsBase = crt == 3 ? Round(taxBase * (1 - (taxCalculation?.IcmsReduction ?? 0) / 100)) : 0;
            item.InvoiceItemTaxList.Add(Tax(TRIBUTE_ICMS, "ICMS", icmsCst, icmsBase, icmsAliquot, taxCalculation?.IcmsReduction));
            item.InvoiceItemTaxList.Add(Tax(TRIBUTE_PIS, "PIS", FirstNotEmpty(taxCalculation?.PisCst, "49"), taxBase, taxCalculation?.PisAliquot ?? 0, null));
            item.InvoiceItemTaxList.Add(Tax(TRIBUTE_COFINS, "COFINS", FirstNotEmpty(taxCalculation?.CofinsCst, "49"), taxBase, taxCalculation?.CofinsAliquot ?? 0, null));

            var ibpt = listTaxIBPT.FirstOrDefault(t => !string.IsNullOrEmpty(ncm) && Digits(t.Ncm) == ncm);
            if (ibpt != null)
            {
                // Origins 1, 2, 3 and 8 are imported goods (IBPT's imported rate).
                var imported = new[] { 1, 2, 3, 8 }.Contains(item.CstDigit ?? 0);
                item.FederalTax = imported ? null : (double?)Round(taxBase * (ibpt.NationalAliquot ?? 0) / 100);
                item.ImportTax = imported ? (double?)Round(taxBase * (ibpt.ImportedAliquot ?? 0) / 100) : null;
                item.StateTax = Round(taxBase * (ibpt.StateAliquot ?? 0) / 100);
                item.MunicipalTax = Round(taxBase * (ibpt.CityAliquot ?? 0) / 100);
                item.TotalTax = Round((item.FederalTax ?? 0) + (item.ImportTax ?? 0) + (item.StateTax ?? 0) + (item.MunicipalTax ?? 0));
            }
            return item;
        }

        private static InvoiceItemTaxInfo Tax(int tributeID, string name, string cst, double bc, double aliquot, double? reduction)
        {
            return new InvoiceItemTaxInfo { TaxTributeID = tributeID, Name = name, Cst = cst, Bc = bc, Aliq = aliquot, Tax = Round(bc * aliquot / 100), ReductionPercentual = reduction };
        }

        /// <summary>
        /// Shares a value out over the items in proportion to their totals; the last item takes the rounding rest.
        /// </summary>
        private static void Apportion(List<InvoiceItem> items, double value, Action<InvoiceItem, double> add)
        {
            if (value <= 0 || items.Count == 0) return;
            var total = items.Sum(i => i.Total);
            var rest = Round(value);
            for (int i = 0; i < items.Count; i++)
            {
                var part = i == items.Count - 1 ? rest : Round(total > 0 ? value * items[i].Total / total : value / items.Count);
                add(items[i], part);
                rest = Round(rest - part);
            }
        }

        private static InvoicePersonAddress ToPersonAddress(AddressInfo address)
        {
            return new InvoicePersonAddress
            {
                Address = address.Address,
                Number = address.Number,
                Complement = address.Complement,
                District = address.Quarter,
                CityIbgeCode = address.CityIbgeCode,
                City = address.City,
                State = address.State,
                Zipcode = Digits(address.ZipCode),
                CountryBacenCode = address.CountryCode > 0 ? address.CountryCode : 1058,
            };
        }

        private static bool IsGtin(string code)
        {
            code = Digits(code);
            return !string.IsNullOrEmpty(code) && new[] { 8, 12, 13, 14 }.Contains(code.Length);
        }

        private static string FirstNotEmpty(params string[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

        private static string Digits(string value) => value == null ? null : new string(value.Where(char.IsDigit).ToArray());

        private static double Round(double value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }
}
