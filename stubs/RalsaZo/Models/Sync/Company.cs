namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// The installation's company (table Company), also the issuer of fiscal documents. OmegaID is
    /// the installation id. The int flags read 1 for "on".
    /// </summary>
    public class Company
    {
        public string ID { get; set; }
        public int OmegaID { get; set; }
        public string Name { get; set; }
        public string TradeName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public int TaxRegimeID { get; set; }
        public string Domain { get; set; }
        public int DesktopEnabled { get; set; }
        public string DesktopVersion { get; set; }
        public int DesktopPort { get; set; }
        public int A1Enabled { get; set; }
        public string DesktopLocalServerIp { get; set; }
        public int DesktopLocalServerPort { get; set; }
        public int UseBarTab { get; set; }
        public int UseBarTabServer { get; set; }
        public int UseKitchenPrinter { get; set; }
        public int UseButtonGroupPrinter { get; set; }
        public int UseServiceWaiterTip { get; set; }
        public double TipPercentage { get; set; }
        public double ConsumptionLimit { get; set; }
        public string QRCodeNfceTokenID { get; set; }
        public string QRCodeNfceTokenCsc { get; set; }
        public string CfeSignature { get; set; }

        public AddressInfo BillingAddressInvoice { get; set; }
    }
}
