using RalsaZo.Models.Fiscal;

namespace CyraRel.Models
{
    /// <summary>
    /// Answer of the SignAnd* operations. SendResponse holds the JSON of the invoice-issuer API's
    /// last Process* answer; invoiceData is the API's document as it stands after the job.
    /// </summary>
    public class SignAndSendResponse : BaseResponse
    {
        public string invoiceData { get; set; }
        public int invoiceID { get; set; }
        public InvoiceBasicInfo Invoice { get; set; }
        public string SendResponse { get; set; }

        public SignAndSendResponse()
        {
        }

        public SignAndSendResponse(BaseResponse baseResponse)
        {
            this.success = baseResponse.success;
            this.message = baseResponse.message;
            this.errorMessage = baseResponse.errorMessage;
            this.app_version = baseResponse.app_version;
            this.invoiceResponse = baseResponse.invoiceResponse;
            this.SyncRequired = baseResponse.SyncRequired;
            this.InvalidInput = baseResponse.InvalidInput;
            this.HttpStatusCode = baseResponse.HttpStatusCode;
        }
    }
}
