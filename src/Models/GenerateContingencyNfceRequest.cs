/*
 * Input for generating a contingency NFC-e. It holds the raw request string, the environment and
 * emission settings, and the contingency flag, reason and date. It also carries the operation,
 * point of sale and company, and the tax and transaction-nature tables.
 */
using RalsaZo.Models.Sync;
using System;
using System.Collections.Generic;

namespace CyraRel.Models
{
    public class GenerateContingencyNfceRequest : BaseRequest
    {
        public string RequestString { get; set; }
        public bool IsProduction { get; set; }
        public int EmissionCode { get; set; }
        public bool ContingencyActive { get; set; }
        public string ContigencyReason { get; set; }
        /// <summary>
        /// Nullable, so a missing contingency date stays null.
        /// </summary>
        public DateTime? ContigencyDate { get; set; }
        public string AdditionalInformation { get; set; }
        public Operation Operation { get; set; }
        public Pdv Pdv { get; set; }
        public Company Company { get; set; }
        public int OmegaID { get; set; }
        public List<TaxCalculation> ListTaxCalc { get; set; }
        public List<TransactionNature> ListTransactionNature { get; set; }
        public List<TransactionNatureTaxCfop> ListTransactionNatureTaxCFOP { get; set; }
        public List<TransactionNatureTaxCfopItem> ListTransactionNatureTaxCFOPItem { get; set; }
        public List<TaxIBPT> ListTaxIBPT { get; set; }
    }
}
