using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// An invoice event (correction letter, cancel...) as the ERP sends it; the desktop passes it through to
    /// the backend, so fields it does not name travel along too.
    /// </summary>
    public class Incident
    {
        public int IncidentID { get; set; }
        public int InvoiceID { get; set; }
        public int IncidentTypeID { get; set; }
        public int Sequence { get; set; }
        public string Description { get; set; }
        public DateTime? IncidentDate { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> OtherFields { get; set; }
    }
}
