// Stand-in: ErpApi (to be filled by its area).
public static class ErpApi
{
    public static void Map(WebApplication app, string dataFolder)
    {
    }
}
