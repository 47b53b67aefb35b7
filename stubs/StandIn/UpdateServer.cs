// Stand-in: UpdateServer (to be filled by its area).
public static class UpdateServer
{
    public static void Map(WebApplication app, string dataFolder)
    {
    }
}
