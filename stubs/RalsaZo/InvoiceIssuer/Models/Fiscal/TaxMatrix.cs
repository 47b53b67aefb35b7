namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// One rule of the company's tax matrix: the taxes an item with this NCM (empty = any) and CFOP
    /// (empty = any) carries. Aliquots in percent.
    /// </summary>
    public class TaxMatrix
    {
        public int TaxCalculationID { get; set; }
        public string NcmCode { get; set; }
        public string TaxCfopCode { get; set; }
        /// <summary>CST (regime normal) or CSOSN (Simples Nacional) of the ICMS.</summary>
        public string IcmsCst { get; set; }
        public decimal IcmsAliquot { get; set; }
        public decimal IcmsReduction { get; set; }
        public string PisCst { get; set; }
        public decimal PisAliquot { get; set; }
        public string CofinsCst { get; set; }
        public decimal CofinsAliquot { get; set; }
    }
}
