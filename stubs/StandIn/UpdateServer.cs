// Stand-in for the update server (AppGlobalConfiguration.URL_SERVER_UPDATE, https://desktop.retaildesk.example).
// The program GETs URL_SERVER_UPDATE/<file>: the version file (version.txt), and when that differs from its own
// version the setup package, updater.exe and updater.exe.config (UtilsDesktop.CheckHasUpdate/DownloadUpdate),
// and the .NET installer (DOTNET_UPDATE_URL). Every file is served as it lies in dataFolder/update; with no
// version file there is no update to offer (404, which the program reads as "no update"). A test publishes a
// newer version by writing version.txt and the update files into that folder.
public static class UpdateServer
{
    public static void Map(WebApplication app, string dataFolder)
    {
        string folder = Path.Combine(dataFolder, "update");
        Directory.CreateDirectory(folder);

        app.MapGet("/{file}", (string file) =>
        {
            string path = Path.Combine(folder, Path.GetFileName(file));
            if (!File.Exists(path))
                return Results.NotFound();
            return Results.File(File.ReadAllBytes(path), "application/octet-stream");
        });
    }
}
