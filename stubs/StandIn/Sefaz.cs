// Stand-in: Sefaz (to be filled by its area).
public static class Sefaz
{
    public static void Map(WebApplication app, string dataFolder)
    {
    }
}
