namespace RalsaZo.Models.Enums
{
    /// <summary>Status of a delivery order.</summary>
    public enum DeliveryConsumptionStatus : short
    {
        Open = 1,
        InPreparation = 2,
        Dispatched = 3,
        Delivered = 4,
        Canceled = 5,
    }
}
