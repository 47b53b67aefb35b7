namespace RalsaZo.Enums
{
    /// <summary>
    /// The environment a logged request comes from.
    /// </summary>
    public enum Environment
    {
        Web = 1,
        Desktop = 2,
        Api = 3,
    }
}
