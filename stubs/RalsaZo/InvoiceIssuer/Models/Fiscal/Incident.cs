using System;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;

namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// An event on an issued invoice (e.g. carta de correção, tpEvento 110110).
    /// </summary>
    public class Incident
    {
        public int InvoiceID { get; set; }
        public EnumInvoiceModel? InvoiceModel { get; set; }
        public EnumEnvironment Environment { get; set; }
        /// <summary>Chave de acesso (44 dígitos).</summary>
        public string AccessKey { get; set; }
        public string Cnpj { get; set; }
        public int StateCode { get; set; }
        /// <summary>tpEvento; 0 means the correction letter (110110).</summary>
        public int EventType { get; set; }
        /// <summary>nSeqEvento; 0 means 1.</summary>
        public int Sequence { get; set; }
        /// <summary>Texto da correção (xCorrecao) or justificativa.</summary>
        public string Description { get; set; }
        public DateTime? IncidentDate { get; set; }
        public string Protocol { get; set; }
        public string Xml { get; set; }
    }
}
