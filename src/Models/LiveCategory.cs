using System.Text.Json.Serialization;

namespace CalmeLio.Models;

/// <summary>A category of the live, movie or series catalogue.</summary>
public sealed class LiveCategory
{
    [JsonPropertyName("category_id")]
    public string CategoryId { get; set; } = "";

    [JsonPropertyName("category_name")]
    public string Name { get; set; } = "";
}
