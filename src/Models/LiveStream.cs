/*
 * Binds one entry of get_live_streams by its snake_case names; StreamId names the .ts address and
 * CategoryId matches a LiveCategory.
 */
using System.Text.Json.Serialization;

namespace CalmeLio.Models;

/// <summary>A live channel.</summary>
public sealed class LiveStream
{
    [JsonPropertyName("stream_id")]
    public int StreamId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("stream_icon")]
    public string StreamIcon { get; set; } = "";

    [JsonPropertyName("category_id")]
    public string CategoryId { get; set; } = "";
}
