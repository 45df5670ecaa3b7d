using System.Collections.Concurrent;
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
