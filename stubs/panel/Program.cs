// Stand-in for the IPTV service that CalmeLio signs in to; it is not that service. On 127.0.0.1
// only, it serves from panel.json the branding profile (/branding), the Xtream Codes player API
// (/player_api.php, checking user name and password on every call), an OMDb-like title look-up
// (/omdb/) and the files of images/ (/images/). It serves no video. Usage: panel [port]
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
var prefix = $"http://127.0.0.1:{port}/";
var folder = AppContext.BaseDirectory;
// "{base}" in the data stands for this listener's own address, so image links follow the port.
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "panel.json")).Replace("{base}", prefix))!;

using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"stubs/panel escucha en {prefix}");

while (true)
{
    var context = await listener.GetContextAsync();
    var query = context.Request.QueryString;
    var path = context.Request.Url!.AbsolutePath;
    var (status, type, body) = path switch
    {
        "/branding" => (200, "application/json", Encoding.UTF8.GetBytes(data["branding"]!.ToJsonString())),
        "/player_api.php" => (200, "application/json", Encoding.UTF8.GetBytes(PlayerApi(query["username"], query["password"], query["action"]))),
        "/omdb/" => Omdb(query["apikey"], query["t"]),
        _ when path.StartsWith("/images/") && File.Exists(Path.Combine(folder, "images", Path.GetFileName(path))) =>
            (200, "image/png", File.ReadAllBytes(Path.Combine(folder, "images", Path.GetFileName(path)))),
        _ => (404, "text/plain", Encoding.UTF8.GetBytes("no encontrado")),
    };
    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
    context.Response.StatusCode = status;
    context.Response.ContentType = type;
    await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}

// Wrong credentials get auth 0 whatever the action; with right ones an action gets its list.
string PlayerApi(string? username, string? password, string? action)
{
    var known = data["accounts"]!.AsArray().Any(a => (string?)a!["username"] == username && (string?)a!["password"] == password);
    if (!known) return """{"user_info":{"auth":0}}""";
    if (action == null) return new JsonObject { ["user_info"] = new JsonObject { ["auth"] = 1, ["username"] = username, ["status"] = "Active" } }.ToJsonString();
    return data["actions"]![action]?.ToJsonString() ?? "[]";
}

// A title maps to its poster address, or to "N/A" when it has none.
(int, string, byte[]) Omdb(string? apiKey, string? title)
{
    var omdb = data["omdb"]!;
    var (status, answer) = (string?)omdb["apiKey"] != apiKey ? (401, new JsonObject { ["Response"] = "False", ["Error"] = "Invalid API key!" })
        : omdb["titles"]![title ?? ""] is { } poster ? (200, new JsonObject { ["Response"] = "True", ["Title"] = title, ["Poster"] = (string?)poster })
        : (200, new JsonObject { ["Response"] = "False", ["Error"] = "Movie not found!" });
    return (status, "application/json", Encoding.UTF8.GetBytes(answer.ToJsonString()));
}
