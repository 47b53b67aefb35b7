namespace CyraRel.Models
{
    public class CancelSatRequest : BaseRequest
    {
        public int NfseNumber { get; set; }
        public int InvoiceModel { get; set; }
        public bool UseRemoteDesktop { get; set; }
        public string SatSignature { get; set; }
        public string SatSerialNumber { get; set; }
        public string SatActivationCode { get; set; }
        /// <summary>1 = production.</summary>
        public int ServiceContext { get; set; }
        /// <summary>The ERP's invoice of the coupon; its Danfe holds the 44-digit key.</summary>
        public RalsaZo.Models.Fiscal.Invoice Invoice { get; set; }
    }
}
