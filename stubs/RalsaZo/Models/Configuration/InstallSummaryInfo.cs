namespace RalsaZo.Models.Configuration
{
    /// <summary>What a logged-in device needs to know about the installation.</summary>
    public class InstallSummaryInfo
    {
        public int InstallID { get; set; }
        public string Domain { get; set; }
        public bool DesktopEnabled { get; set; }
        public string DesktopVersion { get; set; }
        public int DesktopPort { get; set; }
        public bool A1Enabled { get; set; }
        public string DesktopLocalServerIp { get; set; }
        public int DesktopLocalServerPort { get; set; }
        public bool UseBarTab { get; set; }
        public bool UseBarTabServer { get; set; }
        public bool UseKitchenPrinter { get; set; }
        public bool UseButtonGroupPrinter { get; set; }
        public decimal ConsumptionLimit { get; set; }
    }
}
