namespace CyraRel.Models
{
    public class GenerateContingencyNfceCancelResponse : BaseResponse
    {
        /// <summary>
        /// Copies only success and message; the cancel fields stay empty until filled.
        /// </summary>
        public GenerateContingencyNfceCancelResponse(BaseResponse baseResponse) : this()
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
        }

        public GenerateContingencyNfceCancelResponse() : base()
        {
        }

        public string CancelXml { get; set; }
        public string InvoiceJson { get; set; }
    }
}
