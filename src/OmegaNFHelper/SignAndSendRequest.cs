using System.Collections.Generic;
using RalsaZo.Models.Fiscal;

namespace CyraRel.OmegaNFHelper
{
    /// <summary>
    /// What the ERP page sends as SignAndSendRequest.OmegaNFSendRequest (JSON): the invoice-issuer
    /// API's document (opaque here), its basic data, the control data of each document to inquire
    /// and, for events, the incident.
    /// </summary>
    public class SignAndSendRequest
    {
        public string InvoiceData { get; set; }
        public InvoiceBasicInfo InvoiceBasicInfo { get; set; }
        public List<string> InvoiceControlDataList { get; set; }
        public Incident Incident { get; set; }
    }
}
