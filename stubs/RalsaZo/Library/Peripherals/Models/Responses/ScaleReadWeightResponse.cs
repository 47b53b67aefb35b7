namespace RalsaZo.Library.Peripherals.Models.Responses
{
    public class ScaleReadWeightResponse
    {
        /// <summary>Weight in kilograms.</summary>
        public decimal Weight { get; set; }
        public string Unit { get; set; } = "kg";
        public bool Stable { get; set; }
    }
}
