using RalsaZo.Models.Fiscal;

namespace CyraRel.Models
{
    /// <summary>
    /// Body of the invoice-issuer API's /GenerateXml, /GenerateEventXml and /GenerateSkipNumberXml.
    /// methodRequest: 1 send, 11 send synchronously, 2 inquiry, 4 skip number, 5 event, 6 cancel.
    /// </summary>
    public class GenerateXmlRequest
    {
        public string invoiceData { get; set; }
        public bool signXml { get; set; }
        public int methodRequest { get; set; }
        public string invoiceControlData { get; set; }
        public Incident incident { get; set; }
    }
}
