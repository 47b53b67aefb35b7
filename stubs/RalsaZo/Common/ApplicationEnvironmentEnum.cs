namespace RalsaZo.Common
{
    /// <summary>
    /// Which application makes a request to the business libraries.
    /// </summary>
    public enum ApplicationEnvironmentEnum
    {
        Web = 1,
        Desktop = 2,
        Api = 3,
    }
}
