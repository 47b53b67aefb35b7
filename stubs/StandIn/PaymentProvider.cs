// Stand-in: PaymentProvider (to be filled by its area).
public static class PaymentProvider
{
    public static void Map(WebApplication app, string dataFolder)
    {
    }
}
