/*
 * Input for a SAT send: the raw request string, environment and emission code, operation, point of
 * sale and company. It also holds the tax calculation, transaction nature, CFOP and IBPT tables
 * and additional information. It has the same fields as the contingency request, minus the
 * contingency flag, reason and date.
 */
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.Models.Sync;
using System.Collections.Generic;

namespace CyraRel.Models
{
    public class SendSatRequest : BaseRequest
    {
        public string RequestString { get; set; }
        public bool IsProduction { get; set; }
        public int EmissionCode { get; set; }
        public Operation Operation { get; set; }
        public Pdv Pdv { get; set; }
        public Company Company { get; set; }
        public int OmegaID { get; set; }
        public List<TaxCalculation> ListTaxCalc { get; set; }
        public List<TransactionNature> ListTransactionNature { get; set; }
        public List<TransactionNatureTaxCfop> ListTransactionNatureTaxCFOP { get; set; }
        public List<TransactionNatureTaxCfopItem> ListTransactionNatureTaxCFOPItem { get; set; }
        public List<TaxIBPT> ListTaxIBPT { get; set; }
        public string AdditionalInformation { get; set; }
    }
}
