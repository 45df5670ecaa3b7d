using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using CalmeLio.Models;

namespace CalmeLio.Services;

/// <summary>
/// Talks to the IPTV service: the branding profile, the Xtream Codes player API and the stream
/// addresses. The service's address is ApiBaseUrl in appsettings.json unless the caller passes one.
/// </summary>
public sealed class ApiClient(string? baseUrl = null)
{
    /// <summary>
    /// One client shared by every instance, so sockets are reused rather than opened per call.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly JsonElement Settings = ReadSettings();
    private readonly string _baseUrl = baseUrl ?? Setting("ApiBaseUrl");

    /// <summary>A string of appsettings.json beside the program, or "" when it is not set.</summary>
    public static string Setting(string name)
        => Settings.ValueKind == JsonValueKind.Object && Settings.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : "";

    private static JsonElement ReadSettings()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        return File.Exists(path) ? JsonDocument.Parse(File.ReadAllText(path)).RootElement : default;
    }

    public Task<Branding?> GetBrandingAsync(CancellationToken token = default)
        => Http.GetFromJsonAsync<Branding>(_baseUrl + "branding", Json, token);

    /// <summary>
    /// Returns the session for an account the service accepts and null when it answers auth 0;
    /// an unreachable service throws.
    /// </summary>
    public async Task<Session?> LoginAsync(string username, string password, CancellationToken token = default)
    {
        using var answer = JsonDocument.Parse(await Http.GetStringAsync(PlayerApi(username, password), token));
        return answer.RootElement.TryGetProperty("user_info", out var info) && info.TryGetProperty("auth", out var auth)
            && auth.ValueKind == JsonValueKind.Number && auth.GetInt32() == 1 ? new Session(username, password) : null;
    }

    public Task<List<LiveCategory>> GetLiveCategoriesAsync(Session session, CancellationToken token) => GetListAsync<LiveCategory>(session, "get_live_categories", token);
    public Task<List<LiveStream>> GetLiveStreamsAsync(Session session, CancellationToken token) => GetListAsync<LiveStream>(session, "get_live_streams", token);
    public Task<List<LiveCategory>> GetVodCategoriesAsync(Session session, CancellationToken token) => GetListAsync<LiveCategory>(session, "get_vod_categories", token);
    public Task<List<VodStream>> GetVodStreamsAsync(Session session, CancellationToken token) => GetListAsync<VodStream>(session, "get_vod_streams", token);
    public Task<List<LiveCategory>> GetSeriesCategoriesAsync(Session session, CancellationToken token) => GetListAsync<LiveCategory>(session, "get_series_categories", token);
    public Task<List<SeriesItem>> GetSeriesAsync(Session session, CancellationToken token) => GetListAsync<SeriesItem>(session, "get_series", token);

    public string LiveStreamUrl(Session session, LiveStream channel) => $"{_baseUrl}live/{Account(session)}/{channel.StreamId}.ts";
    public string MovieStreamUrl(Session session, VodStream movie) => $"{_baseUrl}movie/{Account(session)}/{movie.StreamId}.{movie.ContainerExtension}";

    /// <summary>An error status or an answer that is not a list throws, so the caller keeps its catalogue.</summary>
    private async Task<List<T>> GetListAsync<T>(Session session, string action, CancellationToken token)
        => await Http.GetFromJsonAsync<List<T>>(PlayerApi(session.Username, session.Password) + "&action=" + action, Json, token) ?? [];

    private string PlayerApi(string username, string password)
        => $"{_baseUrl}player_api.php?username={Uri.EscapeDataString(username)}&password={Uri.EscapeDataString(password)}";

    private static string Account(Session session) => Uri.EscapeDataString(session.Username) + "/" + Uri.EscapeDataString(session.Password);
}
