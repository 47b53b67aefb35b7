using System;
using System.Collections.Generic;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Base;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// The invoice as the issuer sees it: what the NF-e/NFC-e XML is built from, and what the
    /// authority's answers are written back to. Danfe holds the access key (chave de acesso).
    /// </summary>
    public class Invoice : BaseFiscal
    {
        public int InstallID { get; set; }
        public int InvoiceID { get; set; }
        public EnumEnvironment Environment { get; set; }
        public long? InvoiceNumber { get; set; }
        public string InvoiceSerie { get; set; }
        public DateTime? IssueDate { get; set; }
        public DateTime? InputOutputDate { get; set; }
        /// <summary>tpEmis: 1 normal, 9 contingência off-line (NFC-e). 0 means 1.</summary>
        public int EmissionType { get; set; }
        public DateTime? ContingencyDate { get; set; }
        public string ContingencyReason { get; set; }
        public bool Issued { get; set; }

        public CompanyConfiguration Company { get; set; }
        public int CompanyCrt { get; set; }
        public CompanyAddress CompanyFatAddress { get; set; }
        public PersonInvoice PersonInvoice { get; set; }
        public PersonInvoiceAddress BillingAddress { get; set; }
        public InvoiceCarrier InvoiceCarrier { get; set; }
        public string DeliveryCnpjCpf { get; set; }
        public PersonInvoiceAddress DeliveryAddress { get; set; }

        public int PaymentType { get; set; }
        public int OperationTypeID { get; set; }
        /// <summary>tpNF: 0 entrada, 1 saída (the default).</summary>
        public int OperationTypeCode { get; set; }
        public TransactionNature TransactionNature { get; set; }
        public int PrintOrientationID { get; set; }
        public string TargetIssueCode { get; set; }
        public string BillNumber { get; set; }
        public decimal BillValue { get; set; }
        public decimal BillOriginalValue { get; set; }

        public decimal Total { get; set; }
        public decimal ProductTotal { get; set; }
        public decimal ServiceTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal Shipping { get; set; }
        public decimal Insurance { get; set; }
        public decimal GeneralTaxes { get; set; }
        public decimal Deduction { get; set; }
        public decimal? FederalTax { get; set; }
        public decimal? ImportTax { get; set; }
        public decimal? StateTax { get; set; }
        public decimal? MunicipalTax { get; set; }
        public string IbptSource { get; set; }
        public string AdditionalInformation { get; set; }

        public int OriginKey { get; set; }
        public string ReturnAccessKey { get; set; }
        public string Danfe { get; set; }
        public string QRCode { get; set; }
        public string QRCodeTokenID { get; set; }
        public string QRCodeTokenCsc { get; set; }
        public string Xml { get; set; }
        public string Protocol { get; set; }
        public string ProtocolXml { get; set; }
        /// <summary>Justificativa of the cancel event (xJust).</summary>
        public string CancelReason { get; set; }
        public string CancelXml { get; set; }
        public string CancelProtocol { get; set; }
        public string CancelProtocolXml { get; set; }

        public List<InvoiceItem> Items { get; set; }
        public List<InvoicePayment> Payments { get; set; }
        public List<InvoiceDuplicate> Duplicates { get; set; }
        public List<TaxMatrix> taxMatrix { get; set; }
    }

    public class CompanyConfiguration
    {
        public int SourceID { get; set; }
        public string Cnpj { get; set; }
        public string OfficialName { get; set; }
        public string FantasyName { get; set; }
        public string Ie { get; set; }
        public string Im { get; set; }
        public string Phone { get; set; }
    }

    public class CompanyAddress
    {
        public string StreetName { get; set; }
        public string StreetNumber { get; set; }
        public string AddressComplement { get; set; }
        public string Quarter { get; set; }
        public int CityIbgeCode { get; set; }
        public int? CitySiafiCode { get; set; }
        public string City { get; set; }
        public string StateUF { get; set; }
        public int StateIbgeCode { get; set; }
        public string ZipCode { get; set; }
        public int CountryBacenCode { get; set; }
    }

    public class PersonInvoice
    {
        public string CnpjCpf { get; set; }
        public string OfficialName { get; set; }
        public string Phone { get; set; }
        public string Ie { get; set; }
        public string Suframa { get; set; }
        public string Im { get; set; }
        public string Email { get; set; }
        public bool WithHoldingISS { get; set; }
        /// <summary>indIEDest: 1 contribuinte, 2 isento, 9 não contribuinte.</summary>
        public int IcmsContributorTypeID { get; set; }
        public EnumPersonEntityType PersonEntityType { get; set; }
    }

    public class PersonInvoiceAddress
    {
        public string Address { get; set; }
        public string Number { get; set; }
        public string Complement { get; set; }
        public string District { get; set; }
        public int CityIbgeCode { get; set; }
        public int CitySiafiCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public int CountryBacenCode { get; set; }
    }

    public class InvoiceCarrier
    {
        public string VehiclePlate { get; set; }
        public string VehicleState { get; set; }
        public string AnttCode { get; set; }
        public string VolumeType { get; set; }
        public string VolumeNumber { get; set; }
        public string VolumeMark { get; set; }
        public double? VolumeAmount { get; set; }
        public decimal? NetWeight { get; set; }
        public decimal? GrossWeight { get; set; }
        public int? ShippingTypeID { get; set; }
        /// <summary>modFrete; empty means 9 (sem frete).</summary>
        public string ShippingTypeCode { get; set; }
        public string CnpjCpf { get; set; }
        public string Name { get; set; }
        public string Ie { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }

    public class TransactionNature
    {
        public int TransactionNatureID { get; set; }
        public string Name { get; set; }
    }

    public class InvoiceItem
    {
        public int InvoiceItemID { get; set; }
        public int InvoiceID { get; set; }
        public int ItemID { get; set; }
        public Item Item { get; set; }
        public ItemUnit ItemUnit { get; set; }
        public decimal Amount { get; set; }
        public decimal Value { get; set; }
        public decimal Total { get; set; }
        public decimal Discount { get; set; }
        public decimal Shipping { get; set; }
        public decimal GeneralTaxes { get; set; }
        public decimal Insurance { get; set; }
        public string InternalCode { get; set; }
        public string GTIN { get; set; }
        public int NcmID { get; set; }
        public string NcmCode { get; set; }
        public string NcmExCode { get; set; }
        public string TaxCfopCode { get; set; }
        public decimal TotalTax { get; set; }
        /// <summary>orig (origem da mercadoria).</summary>
        public int? CstDigit { get; set; }
        public string CestCode { get; set; }
        public decimal? FederalTax { get; set; }
        public decimal? ImportTax { get; set; }
        public decimal? StateTax { get; set; }
        public decimal? MunicipalTax { get; set; }
        public string PurchaseOrderNumber { get; set; }
        public int? PurchaseOrderItemNumber { get; set; }
        public bool IsReturnCFOP { get; set; }
        public int TaxItemTypeID { get; set; }
        public string TaxItemTypeName { get; set; }
        public decimal? IPIDev { get; set; }
        public decimal? QtditemIpiDev { get; set; }
        public List<InvoiceItemTax> InvoiceItemTaxList { get; set; }
    }

    public class Item
    {
        public string Name { get; set; }
        public string BarCode { get; set; }
    }

    public class ItemUnit
    {
        public string Code { get; set; }
    }

    /// <summary>
    /// One tax of an item (Name: ICMS, PIS, COFINS ...). Filled by the issuer from the tax matrix
    /// when the item arrives without it.
    /// </summary>
    public class InvoiceItemTax
    {
        public int InvoiceItemTaxID { get; set; }
        public int InvoiceItemID { get; set; }
        public string Name { get; set; }
        public string Cst { get; set; }
        public int? IcmsSTTaxModeID { get; set; }
        public decimal? Bc { get; set; }
        public decimal? Aliq { get; set; }
        public decimal? Tax { get; set; }
        public int TaxTributeID { get; set; }
        public decimal? AliqCred { get; set; }
        public decimal? IcmsCred { get; set; }
        public string ActivityCode { get; set; }
        public string TaxationCode { get; set; }
        public decimal? StateAliquote { get; set; }
        public decimal? FcpAliquote { get; set; }
        public decimal? InterStateAliquote { get; set; }
        public decimal? InterStatePercentage { get; set; }
        public decimal? BasisDestinationCalculation { get; set; }
        public decimal? Fcp { get; set; }
        public decimal? ReductionPercentual { get; set; }
        public decimal? AliquotModality { get; set; }
        public decimal? SenderIcms { get; set; }
        public decimal? ReceiverIcms { get; set; }
    }

    public class InvoicePayment
    {
        public int InvoicePaymentID { get; set; }
        public int InvoiceID { get; set; }
        /// <summary>tPag (01 dinheiro, 03 crédito, 04 débito, ...).</summary>
        public int PaymentTypeID { get; set; }
        public decimal Value { get; set; }
    }

    public class InvoiceDuplicate
    {
        public int InvoiceDuplicateID { get; set; }
        public string Description { get; set; }
        public int InvoiceID { get; set; }
        public DateTime? ExpireDate { get; set; }
        public decimal Value { get; set; }
    }
}
