using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalmeLio.Models;

/// <summary>
/// The profile that the service serves at /branding. Older profiles carry their look in loose
/// fields (sidebarBgColor, loginLogoH ...), which land in LegacyFields.
/// </summary>
public sealed class Branding
{
    public string? AppName { get; set; }
    public string? Logo { get; set; }
    public string? LogoLogin { get; set; }
    public WindowsAppearance? WindowsAppearance { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? LegacyFields { get; set; }

    /// <summary>The appearance's name, else the profile's, else the default profile's.</summary>
    public string ResolvedAppName =>
        !string.IsNullOrWhiteSpace(WindowsAppearance?.AppName) ? WindowsAppearance.AppName
        : !string.IsNullOrWhiteSpace(AppName) ? AppName
        : new WindowsAppearance().AppName;
}
