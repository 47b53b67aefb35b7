namespace RalsaZo.Library.Peripherals
{
    /// <summary>The setting stores the member name, so the names stay as spelled.</summary>
    public enum ScaleModelsEnum
    {
        Empty = 0,
        UranoPOP = 1,
        ToledoPrix = 2
    }
}
