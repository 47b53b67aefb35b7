// Stand-in for the maker's ERP web API (UtilsDesktop.GetWebApiUrl(): https://api.erp.example/v1 and its
// dev/homolog/test variants). The desktop program calls three operations (UtilsApiErp.cs); every request
// is a BaseRequest whose `Item` carries the RalsaZo.Models.CyraRel parameter, and every answer is a
// BaseResponse ({success, message, errorMessage}) with `Item` where the program reads one.
//
// State under dataFolder/ErpApi:
//   DesktopLog.jsonl             one line per SaveDesktopLog received
//   ServerConfig/<installId>.json the local-server IP/port the ERP knows for an installation
//   ErrorReport/<n>/             request.json and the uploaded file of each error report
// The ERP learns the local-server IP/port from its own web page, which receives them from the desktop's
// ConfigureLocalServer operation and saves them: SaveServerConfig below plays that page's call.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ErpApi
{
    static readonly JsonSerializerOptions WireNames = new JsonSerializerOptions { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly object FileLock = new object();

    public static void Map(WebApplication app, string dataFolder)
    {
        string folder = Path.Combine(dataFolder, "ErpApi");
        Directory.CreateDirectory(folder);

        app.MapPost("/v1/CyraRel/SaveDesktopLog", async (HttpRequest request) =>
        {
            JsonNode item = Item(await ReadJson(request));
            string error = CheckInstallation(item);
            if (error != null)
                return Answer(false, error);

            item["ReceivedAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            lock (FileLock)
                File.AppendAllText(Path.Combine(folder, "DesktopLog.jsonl"), item.ToJsonString(WireNames) + "\n");
            return Answer(true, "OK");
        });

        app.MapPost("/v1/CyraRel/GetServerConfig", async (HttpRequest request) =>
        {
            JsonNode item = Item(await ReadJson(request));
            int installId = Int(Get(item, "InstallID"));
            if (installId <= 0)
                return Answer(false, "Instalação não informada");

            // Nothing saved yet for the installation: no configuration (the program reads it as "different").
            string path = Path.Combine(folder, "ServerConfig", installId + ".json");
            JsonNode config = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
            return Results.Json(new { success = true, message = "OK", errorMessage = (string)null, Item = config }, WireNames);
        });

        // The ERP page's own save of what ConfigureLocalServer answered (tests call it as the page would).
        app.MapPost("/v1/CyraRel/SaveServerConfig", async (HttpRequest request) =>
        {
            JsonNode item = Item(await ReadJson(request));
            int installId = Int(Get(item, "InstallID"));
            string ip = Get(item, "LocalServerIp")?.GetValue<string>();
            int port = Int(Get(item, "LocalServerPort"));
            if (installId <= 0)
                return Answer(false, "Instalação não informada");

            Directory.CreateDirectory(Path.Combine(folder, "ServerConfig"));
            var config = new JsonObject { ["LocalServerIp"] = ip, ["LocalServerPort"] = port };
            File.WriteAllText(Path.Combine(folder, "ServerConfig", installId + ".json"), config.ToJsonString(WireNames));
            return Answer(true, "OK");
        });

        // POST ?request=<url-encoded BaseRequest JSON>, body: multipart upload of the zipped logs (WebClient.UploadFile),
        // or an empty form when there were no logs.
        app.MapPost("/v1/CyraRel/ErrorReport", async (HttpRequest request) =>
        {
            string json = request.Query["request"];
            // WebClient may encode the already encoded value once more
            if (json != null && !json.TrimStart().StartsWith("{"))
                json = Uri.UnescapeDataString(json);

            JsonNode item;
            try
            {
                item = Item(string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json));
            }
            catch (JsonException)
            {
                return Answer(false, "Requisição inválida");
            }
            string error = CheckInstallation(item);
            if (error != null)
                return Answer(false, error);

            IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            string reportFolder;
            lock (FileLock)
            {
                string root = Path.Combine(folder, "ErrorReport");
                Directory.CreateDirectory(root);
                int number = Directory.GetDirectories(root).Length + 1;
                reportFolder = Path.Combine(root, number.ToString("0000"));
                Directory.CreateDirectory(reportFolder);
            }

            File.WriteAllText(Path.Combine(reportFolder, "request.json"), item.ToJsonString(WireNames));
            if (form != null)
            {
                foreach (IFormFile file in form.Files)
                {
                    using var target = File.Create(Path.Combine(reportFolder, Path.GetFileName(file.FileName)));
                    await file.CopyToAsync(target);
                }
            }
            return Answer(true, "Relatório recebido: " + Path.GetFileName(reportFolder));
        });
    }

    static IResult Answer(bool success, string message) =>
        Results.Json(new { success, message, errorMessage = success ? null : message }, WireNames);

    /// <summary>The installation fields every operation that identifies itself must carry.</summary>
    static string CheckInstallation(JsonNode item)
    {
        if (item == null)
            return "Parâmetros não informados";
        if (Int(Get(item, "InstallID")) <= 0)
            return "Instalação não informada";
        if (string.IsNullOrEmpty(Get(item, "Authorization")?.GetValue<string>()))
            return "Autorização não informada";
        return null;
    }

    static async Task<JsonNode> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        string body = await reader.ReadToEndAsync();
        try
        {
            return string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static JsonNode Item(JsonNode request) => Get(request, "Item");

    /// <summary>Property by name, any case (the program's serializers differ in casing).</summary>
    static JsonNode Get(JsonNode node, string name)
    {
        if (node is not JsonObject obj)
            return null;
        foreach (var pair in obj)
            if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                return pair.Value;
        return null;
    }

    static int Int(JsonNode node)
    {
        if (node is not JsonValue value)
            return 0;
        if (value.TryGetValue(out int i))
            return i;
        return value.TryGetValue(out string s) && int.TryParse(s, out i) ? i : 0;
    }
}
