/*
 * Binds one entry of get_series by its snake_case names; HomeView filters by CategoryId and shows
 * Name, Cover and Plot in its details panel.
 */
using System.Text.Json.Serialization;

namespace CalmeLio.Models;

/// <summary>A series of the series catalogue.</summary>
public sealed class SeriesItem
{
    [JsonPropertyName("series_id")]
    public int SeriesId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("cover")]
    public string Cover { get; set; } = "";

    [JsonPropertyName("plot")]
    public string Plot { get; set; } = "";

    [JsonPropertyName("category_id")]
    public string CategoryId { get; set; } = "";
}
