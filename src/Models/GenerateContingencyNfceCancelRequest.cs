namespace CyraRel.Models
{
    /// <summary>
    /// RequestString carries the JSON of the issuer invoice to cancel (dates "dd/MM/yyyy HH:mm:ss").
    /// </summary>
    public class GenerateContingencyNfceCancelRequest : BaseRequest
    {
        public string RequestString { get; set; }
    }
}
