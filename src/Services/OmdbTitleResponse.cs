using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalmeLio.Services;

/// <summary>
/// Only the Poster and Response fields are bound; other fields are ignored on deserialising.
/// </summary>
public class OmdbTitleResponse
{
    [JsonPropertyName("Poster")]
    public string Poster { get; set; }

    [JsonPropertyName("Response")]
    public string Response { get; set; }
}

/// <summary>
/// Finds the picture of a movie or series: its own image when ImageProbe reaches it, else the OMDb
/// poster for its title, else none. OMDb answers are cached per title, and with no API key OMDb is
/// not asked.
/// </summary>
public sealed class PosterLookup(string omdbUrl, string apiKey)
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };
    private readonly ConcurrentDictionary<string, Task<string?>> _posters = new(StringComparer.OrdinalIgnoreCase);

    public async Task<string?> FindAsync(string? ownImage, string title)
    {
        if (await ImageProbe.IsReachableAsync(ownImage)) return ownImage;
        if (string.IsNullOrEmpty(apiKey) || string.IsNullOrWhiteSpace(title)) return null;
        return await _posters.GetOrAdd(title, AskOmdbAsync);
    }

    /// <summary>"N/A" is OMDb's poster for a title it knows without one.</summary>
    private async Task<string?> AskOmdbAsync(string title)
    {
        try
        {
            var json = await Http.GetStringAsync($"{omdbUrl}?apikey={Uri.EscapeDataString(apiKey)}&t={Uri.EscapeDataString(title)}");
            var answer = JsonSerializer.Deserialize<OmdbTitleResponse>(json);
            return answer?.Response == "True" && !string.IsNullOrEmpty(answer.Poster) && answer.Poster != "N/A" ? answer.Poster : null;
        }
        catch { return null; }
    }
}
