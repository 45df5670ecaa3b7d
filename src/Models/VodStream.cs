/*
 * Holds one movie from the player API's get_vod_streams list, mapping its snake_case JSON names
 * onto properties; ApiClient.MovieStreamUrl builds the movie's address from StreamId and
 * ContainerExtension.
 */
using System.Text.Json.Serialization;

namespace CalmeLio.Models;

/// <summary>A movie; ContainerExtension is the file type its address ends with.</summary>
public sealed class VodStream
{
    [JsonPropertyName("stream_id")]
    public int StreamId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("stream_icon")]
    public string StreamIcon { get; set; } = "";

    [JsonPropertyName("category_id")]
    public string CategoryId { get; set; } = "";

    /// <summary>
    /// Appended after a dot to the movie address, so StreamId 42 with "mp4" ends in "42.mp4", and
    /// an empty value ends it in "42.".
    /// </summary>
    [JsonPropertyName("container_extension")]
    public string ContainerExtension { get; set; } = "";
}
