namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// The few invoice fields the ERP sends with a sign-and-send request and reads back.
    /// </summary>
    public class InvoiceBasicInfo
    {
        public int SourceID { get; set; }
        public int InvoiceModel { get; set; }
        public int InstallID { get; set; }
        public int InvoiceID { get; set; }
        public int? IsSyncEmission { get; set; }
        public bool? IsContigency { get; set; }
        public bool Issued { get; set; }
    }
}
