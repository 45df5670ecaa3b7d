/*
 * Builds a Windows appearance from branding: a ready WindowsAppearance is normalized and returned,
 * otherwise one is assembled from loosely typed legacy JSON fields and normalized the same way.
 * The local readers treat a missing field set, a missing field or a value of the wrong JSON kind
 * as absent, so bad legacy data leaves that setting unset.
 */
using System.Text.Json;
using CalmeLio.Models;

namespace CalmeLio.Services;

/// <summary>
/// Maps legacy branding fields onto the Windows appearance. Missing or invalid
/// legacy values are ignored.
/// </summary>
public static class LegacyAppearanceAdapter
{
    public static WindowsAppearance Resolve(Branding branding)
    {
        if (branding.WindowsAppearance is not null)
            return AppearanceService.Normalize(branding.WindowsAppearance);

        var fields = branding.LegacyFields;
        var appearance = new WindowsAppearance { AppName = branding.ResolvedAppName };
        // A blank LogoLogin falls back to Logo, then to an empty string; the icon reuses the same
        // URL.
        appearance.LogoUrl = string.IsNullOrWhiteSpace(branding.LogoLogin) ? branding.Logo ?? "" : branding.LogoLogin;
        appearance.LogoIconUrl = appearance.LogoUrl;

        MapColor("panel", "sidebarBgColor");
        MapColor("muted", "sidebarTextColor");
        MapColor("text", "contentTextColor");
        MapColor("focus", "sidebarFocusColor");
        MapColor("focusText", "sidebarFocusTextColor");
        // One legacy source can feed several targets, as tvHeaderColor does for accent and
        // guideTitle.
        MapColor("accent", "tvHeaderColor");
        MapColor("guideTitle", "tvHeaderColor");
        MapColor("guideCategory", "sidebarTextColor");
        MapColor("guideChannel", "tvTextColor");
        MapColor("guideChannelSelected", "tvFocusTextColor");

        if (ReadInt("sidebarBgOpacity") is { } panelOpacity)
            appearance.Opacity["panel"] = panelOpacity;
        if (ReadInt("loginLogoH") is { } legacyHeight && legacyHeight > 0)
            appearance.LogoHeight = Math.Clamp(legacyHeight / 2, 40, 160);

        return AppearanceService.Normalize(appearance);

        string ReadString(string name)
        {
            if (fields is null || !fields.TryGetValue(name, out var value) || value.ValueKind != JsonValueKind.String) return "";
            return value.GetString() ?? "";
        }
        int? ReadInt(string name)
        {
            // TryGetInt32 rejects fractions and out-of-range numbers such as 12.5, which then
            // count as missing.
            if (fields is null || !fields.TryGetValue(name, out var value) || value.ValueKind != JsonValueKind.Number || !value.TryGetInt32(out var parsed)) return null;
            return parsed;
        }
        void MapColor(string target, string source)
        {
            var value = ReadString(source);
            if (!string.IsNullOrWhiteSpace(value)) appearance.Colors[target] = value;
        }
    }
}
