/*
 * Declares a fixed table of 26 named palette entries, each giving a semantic role, an alpha
 * fraction, an optional opacity key and whether it is a Color rather than a Brush.
 */
namespace CalmeLio.Services;
internal static class DerivedPalette
{
    /// <summary>
    /// IsColor is true exactly for the three entries whose Name ends in Color; Opacity is null
    /// except in eight entries, where it is overlay, card, backdrop or panel and need not match
    /// Semantic, as the background entry keyed backdrop shows.
    /// </summary>
    internal record Entry(string Name, string Semantic, double Alpha, string? Opacity, bool IsColor);

    /// <summary>
    /// Every Alpha here lies between 0 and 1, and no Name appears twice.
    /// </summary>
    internal static readonly Entry[] Entries =
    [
        new("Theme2A3344Brush", "border", 1d, null, false),
        new("Theme66000000Brush", "overlay", 0.4d, "overlay", false),
        new("ThemeE600B8E6Brush", "accent", 0.9019607843137255d, null, false),
        new("ThemeD9101620Brush", "card", 0.8509803921568627d, "card", false),
        new("Theme384050Brush", "border", 1d, null, false),
        new("Theme232E40Brush", "input", 1d, null, false),
        new("Theme40516BBrush", "border", 1d, null, false),
        new("Theme182231Brush", "input", 1d, null, false),
        new("Theme445064Brush", "border", 1d, null, false),
        new("Theme20FFFFFFBrush", "text", 0.12549019607843137d, null, false),
        new("Theme101722Brush", "player", 1d, null, false),
        new("Theme273548Brush", "border", 1d, null, false),
        new("ThemeCC000000Color", "overlay", 0.8d, "overlay", true),
        new("Theme990B0E13Brush", "background", 0.6d, null, false),
        new("ThemeF6D400Brush", "live", 1d, null, false),
        new("ThemeB3000000Color", "overlay", 0.7019607843137254d, "overlay", true),
        new("ThemeE6000000Color", "overlay", 0.9019607843137255d, "overlay", true),
        new("ThemeCC232B3ABrush", "input", 0.8d, null, false),
        new("ThemeCED7E5Brush", "muted", 1d, null, false),
        new("Theme8A93A5Brush", "muted", 1d, null, false),
        new("Theme00A8E1Brush", "accent", 1d, null, false),
        new("Theme233042Brush", "border", 1d, null, false),
        new("ThemeADB9CBBrush", "muted", 1d, null, false),
        new("ThemeB0000000Brush", "background", 0.6901960784313725d, "backdrop", false),
        new("ThemeCC10141BBrush", "panel", 0.8d, "panel", false),
        new("Theme60000000Brush", "overlay", 0.3764705882352941d, "overlay", false)
    ];
}
