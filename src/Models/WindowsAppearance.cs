namespace CalmeLio.Models;

/// <summary>
/// The desktop branding profile. The defaults are the built-in look: they pass
/// AppearanceService.Normalize unchanged and hold every colour and opacity key that it,
/// ApplyResources and DerivedPalette read.
/// </summary>
public sealed class WindowsAppearance
{
    public int SchemaVersion { get; set; } = 1;
    public int Revision { get; set; }
    public string AppName { get; set; } = "CalmeLio";
    public string Tagline { get; set; } = "";
    public string LogoUrl { get; set; } = "";
    public string LogoIconUrl { get; set; } = "";
    public string BackgroundUrl { get; set; } = "";
    public string FallbackBackgroundUrl { get; set; } = "";
    public bool UseTmdbBackground { get; set; }
    public List<string> BackgroundUrls { get; set; } = [];
    /// <summary>Seconds each slideshow image stays, 4 to 60.</summary>
    public int BackgroundIntervalSeconds { get; set; } = 8;
    /// <summary>Height of the login logo in device-independent pixels, 40 to 160.</summary>
    public int LogoHeight { get; set; } = 80;

    /// <summary>Colours as "#RRGGBB"; the guide colours repeat the base colours Normalize copies into them.</summary>
    public Dictionary<string, string> Colors { get; set; } = new()
    {
        ["background"] = "#0B0E13", ["panel"] = "#10141B", ["card"] = "#101620", ["accent"] = "#00A8E1",
        ["text"] = "#FFFFFF", ["muted"] = "#8A93A5", ["focus"] = "#00A8E1", ["focusText"] = "#FFFFFF",
        ["buttonText"] = "#FFFFFF", ["danger"] = "#E5484D", ["success"] = "#30A46C", ["input"] = "#182231",
        ["border"] = "#2A3344", ["player"] = "#101722", ["overlay"] = "#000000", ["live"] = "#F6D400",
        ["guideTitle"] = "#8A93A5", ["guideCategory"] = "#8A93A5", ["guideCategorySelected"] = "#FFFFFF",
        ["guideChannel"] = "#FFFFFF", ["guideChannelSelected"] = "#FFFFFF", ["guideSearch"] = "#8A93A5"
    };

    /// <summary>Opacity as a percentage, 0 to 100; 69 gives the backdrop's B0 alpha.</summary>
    public Dictionary<string, int> Opacity { get; set; } = new()
    {
        ["panel"] = 100, ["card"] = 100, ["overlay"] = 100, ["backdrop"] = 69, ["login"] = 100
    };
}
