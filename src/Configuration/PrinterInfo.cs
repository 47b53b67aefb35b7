namespace CyraRel.Configuration
{
    /// <summary>A printer of the machine as PrinterBusiness.ListPrinters reports it.</summary>
    public class PrinterInfo
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsDefault { get; set; }
        public bool IsNetworkPrinter { get; set; }
    }
}
