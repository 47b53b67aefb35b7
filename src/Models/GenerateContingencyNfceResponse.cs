/*
 * Contingency NFC-e result with invoice ID, model, number, series, JSON and HTML.
 */
namespace CyraRel.Models
{
    public class GenerateContingencyNfceResponse : BaseResponse
    {
        /// <summary>
        /// Chains to the parameterless constructor and then copies only success and message from
        /// the given response.
        /// </summary>
        public GenerateContingencyNfceResponse(BaseResponse baseResponse) : this()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }

        public GenerateContingencyNfceResponse() : base()
        {
        }

        
        public int InvoiceID { get; set; }
        public int InvoiceModelID { get; set; }
        public long InvoiceNumber { get; set; }
        public string InvoiceSerie { get; set; }
        public string InvoiceJson { get; set; }
        public string Html { get; set; }
    }
}
