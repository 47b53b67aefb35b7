using System;
using System.Collections.Generic;

namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// A sale made at a PDV, as the PDV sends it for a fiscal receipt (SAT, contingency NFC-e).
    /// </summary>
    public class Operation
    {
        public long ID { get; set; }
        public DateTime Date { get; set; }
        public int PdvID { get; set; }
        public long? UserID { get; set; }
        public long? SellerID { get; set; }
        public Client Client { get; set; }
        public List<OperationItem> Items { get; set; }
        public List<OperationPayment> Payments { get; set; }
        public double TotalValue { get; set; }
        public double? DiscountValue { get; set; }
        public double? IncreaseValue { get; set; }
        public double? ServiceValue { get; set; }
        public double? ChangeValue { get; set; }
        public string Observation { get; set; }
    }

    /// <summary>One item of an operation; also one line of the item tickets.</summary>
    public class OperationItem
    {
        public long ID { get; set; }
        public long ItemID { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string Unit { get; set; }
        public double Amount { get; set; }
        public double? SaleValue { get; set; }
        public double? TotalValue { get; set; }
        public double? DiscountValue { get; set; }
        public double? IncreaseValue { get; set; }
        public string Ncm { get; set; }
        public string Cest { get; set; }
        public int? Origin { get; set; }
        public long? TaxCalculationID { get; set; }
        public long? TransactionNatureID { get; set; }
    }

    /// <summary>One payment of an operation.</summary>
    public class OperationPayment
    {
        public long ID { get; set; }
        public int PaymentTypeID { get; set; }
        public string PaymentTypeCode { get; set; }
        public double Value { get; set; }
        public string CardCnpj { get; set; }
        public string CardBrandCode { get; set; }
        public string AuthorizationCode { get; set; }
    }

    /// <summary>The point of sale (cash register) that made an operation.</summary>
    public class Pdv
    {
        public int PdvID { get; set; }
        public string Name { get; set; }
        public int? Number { get; set; }
    }

    /// <summary>The coupon made from an operation for a fiscal document.</summary>
    public class Order
    {
        public long ID { get; set; }
        public long OperationID { get; set; }
        public int PdvID { get; set; }
        public DateTime Date { get; set; }
        public Client Client { get; set; }
        public AddressInfo CompanyAddress { get; set; }
        public List<OperationItem> Items { get; set; }
        public List<OperationPayment> Payments { get; set; }
        public double TotalValue { get; set; }
        public double? DiscountValue { get; set; }
        public double? IncreaseValue { get; set; }
        public double? ChangeValue { get; set; }
    }

    /// <summary>Tax rule applied to items (ICMS, PIS, COFINS) by NCM.</summary>
    public class TaxCalculation
    {
        public long ID { get; set; }
        public string Ncm { get; set; }
        public string Cfop { get; set; }
        public string CstIcms { get; set; }
        public string Csosn { get; set; }
        public double? IcmsAliquot { get; set; }
        public double? IcmsBaseReduction { get; set; }
        public string CstPis { get; set; }
        public double? PisAliquot { get; set; }
        public string CstCofins { get; set; }
        public double? CofinsAliquot { get; set; }
        public string State { get; set; }
    }

    /// <summary>Transaction nature ("natureza da operação").</summary>
    public class TransactionNature
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public int? OperationTypeID { get; set; }
    }

    /// <summary>CFOP of a transaction nature.</summary>
    public class TransactionNatureTaxCfop
    {
        public long ID { get; set; }
        public long TransactionNatureID { get; set; }
        public string Cfop { get; set; }
        public string State { get; set; }
    }

    /// <summary>CFOP of a transaction nature for one item.</summary>
    public class TransactionNatureTaxCfopItem
    {
        public long ID { get; set; }
        public long TransactionNatureTaxCfopID { get; set; }
        public long ItemID { get; set; }
        public string Cfop { get; set; }
    }

    /// <summary>Approximate tax burden (IBPT table) by NCM.</summary>
    public class TaxIBPT
    {
        public long ID { get; set; }
        public string Ncm { get; set; }
        public string Ex { get; set; }
        public double? NationalAliquot { get; set; }
        public double? ImportedAliquot { get; set; }
        public double? StateAliquot { get; set; }
        public double? CityAliquot { get; set; }
        public string Source { get; set; }
        public string Version { get; set; }
    }

    /// <summary>A delivery order whose kitchen changes are printed.</summary>
    public class DeliveryConsumption
    {
        public long ID { get; set; }
        public int Sequence { get; set; }
        public bool IsTakeOut { get; set; }
        public DateTime Date { get; set; }
        public short Status { get; set; }
        public string Phone { get; set; }
        public Client Client { get; set; }
        public DeliveryAttendant Attendant { get; set; }
    }

    /// <summary>Who took a delivery order.</summary>
    public class DeliveryAttendant
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }
}
