using System;

namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// An invoice event (correction letter, cancel...) as the ERP sends it; passed through to the backend.
    /// </summary>
    public class Incident
    {
        public int IncidentID { get; set; }
        public int InvoiceID { get; set; }
        public int IncidentTypeID { get; set; }
        public int Sequence { get; set; }
        public string Description { get; set; }
        public DateTime? IncidentDate { get; set; }
    }
}
