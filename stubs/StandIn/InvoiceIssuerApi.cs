// Stand-in: InvoiceIssuerApi (to be filled by its area).
public static class InvoiceIssuerApi
{
    public static void Map(WebApplication app, string dataFolder)
    {
    }
}
