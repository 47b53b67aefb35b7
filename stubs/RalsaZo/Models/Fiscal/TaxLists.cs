namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// The PDV's tax rules as the invoice builder reads them (cast from RalsaZo.Models.Sync). The issuer
    /// reads the tax rules' JSON as its tax matrix (TaxMatrix), so those keep its names.
    /// </summary>
    public class TaxCalculationInvoice
    {
        public long TaxCalculationID { get; set; }
        public string NcmCode { get; set; }
        public string TaxCfopCode { get; set; }
        /// <summary>CST (normal regime) or, for a rule without it, CSOSN (Simples Nacional) of the ICMS.</summary>
        public string IcmsCst { get; set; }
        public string Csosn { get; set; }
        public double IcmsAliquot { get; set; }
        public double IcmsReduction { get; set; }
        public string PisCst { get; set; }
        public double PisAliquot { get; set; }
        public string CofinsCst { get; set; }
        public double CofinsAliquot { get; set; }
        public string State { get; set; }
    }

    public class TransactionNatureInvoice
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public int? OperationTypeID { get; set; }
    }

    public class TransactionNatureTaxCfopInvoice
    {
        public long ID { get; set; }
        public long TransactionNatureID { get; set; }
        public string Cfop { get; set; }
        public string State { get; set; }
    }

    public class TransactionNatureTaxCfopItemInvoice
    {
        public long ID { get; set; }
        public long TransactionNatureTaxCfopID { get; set; }
        public long ItemID { get; set; }
        public string Cfop { get; set; }
    }

    public class TaxIBPTInvoice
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
}
