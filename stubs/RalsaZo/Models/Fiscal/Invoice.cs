using System;
using System.Collections.Generic;

namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// The ERP's invoice. Its property names are those of the issuer's invoice
    /// (RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice), because callers copy one onto the other through JSON.
    /// </summary>
    public partial class Invoice
    {
        public int InvoiceID { get; set; }
        public int InstallID { get; set; }
        public int InvoiceModel { get; set; }
        public int InvoiceOrigin { get; set; }
        public int GenerationMode { get; set; }
        public string InvoiceSerie { get; set; }
        public long? InvoiceNumber { get; set; }
        public DateTime? IssueDate { get; set; }
        public DateTime? InputOutputDate { get; set; }
        /// <summary>tpEmis: 1 normal, 9 NFC-e offline contingency.</summary>
        public int EmissionType { get; set; }
        public DateTime? ContingencyDate { get; set; }
        public string ContingencyReason { get; set; }
        public string AdditionalInformation { get; set; }

        public InvoiceCompany Company { get; set; }
        /// <summary>CRT: 1 Simples Nacional, 2 Simples excess, 3 normal.</summary>
        public int CompanyCrt { get; set; }
        public InvoiceCompanyAddress CompanyFatAddress { get; set; }
        public InvoicePerson PersonInvoice { get; set; }
        public InvoicePersonAddress BillingAddress { get; set; }
        public InvoicePersonAddress DeliveryAddress { get; set; }

        public int OperationTypeID { get; set; }
        public InvoiceTransactionNature TransactionNature { get; set; }
        public int PaymentType { get; set; }
        /// <summary>idDest: 1 inside the state.</summary>
        public string TargetIssueCode { get; set; }

        public double Total { get; set; }
        public double ProductTotal { get; set; }
        public double ServiceTotal { get; set; }
        public double Discount { get; set; }
        public double Shipping { get; set; }
        public double Insurance { get; set; }
        public double GeneralTaxes { get; set; }
        public double Change { get; set; }
        public double? FederalTax { get; set; }
        public double? ImportTax { get; set; }
        public double? StateTax { get; set; }
        public double? MunicipalTax { get; set; }
        public string IbptSource { get; set; }

        public List<InvoiceItem> Items { get; set; }
        public List<InvoicePaymentInfo> Payments { get; set; }

        public string QRCodeTokenID { get; set; }
        public string QRCodeTokenCsc { get; set; }
        public string Danfe { get; set; }
        public string QRCode { get; set; }
        public string Xml { get; set; }
        public string Protocol { get; set; }
        public string ProtocolXml { get; set; }
        public string CancelXml { get; set; }
        public string CancelProtocol { get; set; }
        public string CancelProtocolXml { get; set; }
        public bool Issued { get; set; }
    }

    public class InvoiceCompany
    {
        public string Cnpj { get; set; }
        public string OfficialName { get; set; }
        public string FantasyName { get; set; }
        public string Ie { get; set; }
        public string Im { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }

    public class InvoiceCompanyAddress
    {
        public string StreetName { get; set; }
        public string StreetNumber { get; set; }
        public string AddressComplement { get; set; }
        public string Quarter { get; set; }
        public int CityIbgeCode { get; set; }
        public string City { get; set; }
        public string StateUF { get; set; }
        public int StateIbgeCode { get; set; }
        public string ZipCode { get; set; }
        public int CountryBacenCode { get; set; }
    }

    public class InvoicePerson
    {
        public string OfficialName { get; set; }
        public string CnpjCpf { get; set; }
        public string Ie { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public PersonType PersonEntityType { get; set; }
        /// <summary>indIEDest: 1 contributor, 2 exempt, 9 not a contributor.</summary>
        public int IcmsContributorTypeID { get; set; }
    }

    public class InvoicePersonAddress
    {
        public string Address { get; set; }
        public string Number { get; set; }
        public string Complement { get; set; }
        public string District { get; set; }
        public int CityIbgeCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public int CountryBacenCode { get; set; }
    }

    public class InvoiceTransactionNature
    {
        public long TransactionNatureID { get; set; }
        public string Name { get; set; }
    }

    public partial class InvoiceItem
    {
        public long InvoiceItemID { get; set; }
        public long ItemID { get; set; }
        public InvoiceItemProduct Item { get; set; }
        public InvoiceItemUnit ItemUnit { get; set; }
        public string InternalCode { get; set; }
        public string GTIN { get; set; }
        public string NcmCode { get; set; }
        public string CestCode { get; set; }
        public string TaxCfopCode { get; set; }
        /// <summary>orig: the goods' origin (0 national).</summary>
        public int? CstDigit { get; set; }
        public double Amount { get; set; }
        public double Value { get; set; }
        public double Total { get; set; }
        public double Discount { get; set; }
        public double GeneralTaxes { get; set; }
        public double TotalTax { get; set; }
        public double? FederalTax { get; set; }
        public double? ImportTax { get; set; }
        public double? StateTax { get; set; }
        public double? MunicipalTax { get; set; }
        public List<InvoiceItemTaxInfo> InvoiceItemTaxList { get; set; }
    }

    public class InvoiceItemProduct
    {
        public string Name { get; set; }
        public string BarCode { get; set; }
    }

    public class InvoiceItemUnit
    {
        public string Code { get; set; }
    }

    /// <summary>
    /// One tax of an item. TaxTributeID: 1 ICMS, 2 IPI, 3 PIS, 4 COFINS.
    /// </summary>
    public class InvoiceItemTaxInfo
    {
        public int TaxTributeID { get; set; }
        public string Name { get; set; }
        public string Cst { get; set; }
        public double? Bc { get; set; }
        public double? Aliq { get; set; }
        public double? Tax { get; set; }
        public double? ReductionPercentual { get; set; }
    }

    public class InvoicePaymentInfo
    {
        public int PaymentTypeID { get; set; }
        public string PaymentTypeCode { get; set; }
        public double Value { get; set; }
        public string CardCnpj { get; set; }
        public string CardBrandCode { get; set; }
        public string AuthorizationCode { get; set; }
    }
}
