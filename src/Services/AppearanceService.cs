/*
 * Turns a WindowsAppearance profile into WPF application resources (brushes, colors, brand text,
 * logo and background images) and keeps a disk cache so the last profile and its images can be
 * shown at startup. LoadCached reads only the saved profile and previously saved image files,
 * while ApplyAsync normalizes a new profile, saves it and downloads the logos. Both pass the
 * background list to one shared BackgroundSlideshow, which fetches through ReadImageAsync and
 * presents on the UI dispatcher. Downloaded bytes are stored under a SHA-256 name of their URL,
 * and a generation counter stops late logo downloads from an older ApplyAsync overwriting newer
 * resources.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalmeLio.Models;

namespace CalmeLio.Services;

public static class AppearanceService
{
    /// <summary>
    /// One client for all image downloads; the 12-second timeout is only an outer bound, since
    /// ReadImageAsync cancels each request after 6 seconds.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(12) };
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Folder holding the cached profile and the downloaded image files, under the user's roaming
    /// application data.
    /// </summary>
    private static readonly string DirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalroVia", "appearance");
    private static readonly string CachePath = Path.Combine(DirectoryPath, "profile.json");
    /// <summary>
    /// A single slideshow serves the whole process; StartBackgrounds reconfigures it instead of
    /// creating a new one.
    /// </summary>
    private static readonly BackgroundSlideshow<ImageSource> Backgrounds = new(LoadBackgroundAsync, PresentBackgroundAsync);
    /// <summary>
    /// Incremented by each ApplyAsync; a finished logo download writes its resource only if no
    /// later ApplyAsync has started.
    /// </summary>
    private static int _generation;
    public static WindowsAppearance Current { get; private set; } = new();

    /// <summary>
    /// Restores the last saved profile without any network request: a missing file keeps the
    /// current profile, while an unreadable, invalid or wrong-version file (Normalize throws)
    /// resets to defaults. Logos come only from cached files, falling back to the bundled assets.
    /// </summary>
    public static void LoadCached()
    {
        try
        {
            if (File.Exists(CachePath))
                Current = Normalize(JsonSerializer.Deserialize<WindowsAppearance>(File.ReadAllText(CachePath), Json) ?? new());
        }
        catch { Current = new(); }
        ApplyResources(Current);
        LoadCachedImage("BrandLogo", Current.LogoUrl);
        // The icon uses the main logo URL when no separate icon URL is set.
        LoadCachedImage("BrandIcon", string.IsNullOrEmpty(Current.LogoIconUrl) ? Current.LogoUrl : Current.LogoIconUrl);
        LoadCachedImage("BrandBackground", Current.BackgroundUrl);
        StartBackgrounds(Current);
    }

    /// <summary>
    /// Builds a fresh profile from defaults and copies only validated values, so the result is
    /// usable by ApplyResources. Examples: LogoHeight 200 becomes 160, BackgroundIntervalSeconds 2
    /// becomes 4, a 70-character AppName is cut to 60. The background list keeps only URLs matching
    /// the single image host and path form in the regex, without duplicates and at most 12. Any
    /// SchemaVersion other than 1 throws before anything is built.
    /// </summary>
    public static WindowsAppearance Normalize(WindowsAppearance source)
    {
        if (source.SchemaVersion != 1) throw new InvalidDataException("Versión de diseño no compatible.");
        var defaults = new WindowsAppearance();
        var result = new WindowsAppearance
        {
            Revision = source.Revision,
            AppName = string.IsNullOrWhiteSpace(source.AppName) ? defaults.AppName : source.AppName[..Math.Min(60, source.AppName.Length)],
            Tagline = (source.Tagline ?? "")[..Math.Min(120, (source.Tagline ?? "").Length)],
            LogoUrl = SafeUrl(source.LogoUrl),
            LogoIconUrl = SafeUrl(source.LogoIconUrl),
            BackgroundUrl = SafeUrl(source.BackgroundUrl),
            UseTmdbBackground = source.UseTmdbBackground,
            BackgroundUrls = (source.BackgroundUrls ?? [])
                .Select(SafeUrl)
                .Where(u => Regex.IsMatch(u, @"^https://image\.tmdb\.org/t/p/w1280/[a-zA-Z0-9_-]+\.(jpg|png)$"))
                .Distinct()
                .Take(12)
                .ToList(),
            BackgroundIntervalSeconds = Math.Clamp(source.BackgroundIntervalSeconds, 4, 60),
            FallbackBackgroundUrl = SafeUrl(source.FallbackBackgroundUrl),
            LogoHeight = Math.Clamp(source.LogoHeight, 40, 160)
        };
        // Only keys present in the defaults are taken, and only as #RRGGBB values; anything else
        // keeps the default color, so every default key stays present for ApplyResources.
        foreach (var key in defaults.Colors.Keys)
            if (source.Colors?.TryGetValue(key, out var value) == true && Regex.IsMatch(value ?? "", @"^#[0-9A-Fa-f]{6}$"))
                result.Colors[key] = value!;
        // Guide colors that are missing or invalid copy an already resolved color: a profile with
        // muted "#AABBCC" and no guideTitle gets guideTitle "#AABBCC". This runs after the loop
        // above so the fallback reflects the source's own colors.
        foreach (var (key, fallback) in new Dictionary<string, string>{["guideTitle"]="muted",["guideCategory"]="muted",["guideCategorySelected"]="text",["guideChannel"]="text",["guideChannelSelected"]="focusText",["guideSearch"]="muted"})
            if (source.Colors?.TryGetValue(key, out var value) != true || !Regex.IsMatch(value ?? "", @"^#[0-9A-Fa-f]{6}$"))
                result.Colors[key] = result.Colors[fallback];
        // Opacities are percentages clamped to 0–100; keys absent from the defaults are dropped.
        foreach (var key in defaults.Opacity.Keys)
            if (source.Opacity?.TryGetValue(key, out var value) == true)
                result.Opacity[key] = Math.Clamp(value, 0, 100);
        return result;
    }
    /// <summary>
    /// Returns the absolute form of an HTTPS URL without user info, and "" for anything else, so
    /// null, relative, http or credential-bearing values all become empty.
    /// </summary>
    private static string SafeUrl(string value)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(uri.UserInfo)) return "";
        return uri.AbsoluteUri;
    }

    /// <summary>
    /// Resources change synchronously before any disk or network work, so colors update at once.
    /// The profile is written to a .tmp file and moved over profile.json so an interrupted write
    /// leaves the old file intact; save failures are ignored. An unsupported schema throws from
    /// Normalize before any state changes.
    /// </summary>
    public static async Task ApplyAsync(WindowsAppearance source)
    {
        var profile = Normalize(source);
        var generation = ++_generation;
        Current = profile; ApplyResources(profile);
        try
        {
            Directory.CreateDirectory(DirectoryPath);
            File.WriteAllText(CachePath + ".tmp", JsonSerializer.Serialize(profile));
            File.Move(CachePath + ".tmp", CachePath, true);
        }
        catch { }
        StartBackgrounds(profile);
        // Only the logos are awaited; background images load inside the slideshow.
        await Task.WhenAll(LoadImageAsync("BrandLogo", profile.LogoUrl, generation), LoadImageAsync("BrandIcon", string.IsNullOrEmpty(profile.LogoIconUrl) ? profile.LogoUrl : profile.LogoIconUrl, generation));
    }
    /// <summary>
    /// The file name is the uppercase hex SHA-256 of the URL's UTF-8 bytes, so one URL always maps
    /// to the same file.
    /// </summary>
    private static string ImagePath(string url) => Path.Combine(DirectoryPath, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))) + ".image");
    /// <summary>
    /// OnLoad reads the whole stream during EndInit, so disposing the MemoryStream afterward is
    /// fine. Decoding at 1920 pixels wide shrinks large images, and Freeze lets the bitmap cross
    /// from the Task.Run threads in ReadImageAsync to the UI thread.
    /// </summary>
    private static BitmapSource Decode(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.DecodePixelWidth = 1920;
        image.StreamSource = stream;
        image.EndInit(); image.Freeze(); return image;
    }
    /// <summary>
    /// The background is stored both as a UniformToFill brush and as the raw image; null clears it
    /// to a transparent brush and an empty DrawingImage, while a null logo falls back to the
    /// bundled asset.
    /// </summary>
    private static void SetImage(string resource, ImageSource? image)
    {
        var resources = Application.Current.Resources;
        if (resource == "BrandBackground")
        {
            resources[resource] = image == null ? Brushes.Transparent : new ImageBrush(image) { Stretch = Stretch.UniformToFill };
            resources["BrandBackgroundImage"] = image ?? new DrawingImage();
            return;
        }
        resources[resource] = image ?? BundledLogo(resource);
    }
    /// <summary>
    /// BrandIcon loads the icon asset and every other resource the full logo, from this assembly's
    /// Assets folder via a pack URI.
    /// </summary>
    private static ImageSource BundledLogo(string resource)
    {
        var name = resource == "BrandIcon" ? "logo-icon.png" : "logo.png";
        var assembly = typeof(AppearanceService).Assembly.GetName().Name;
        var image = new BitmapImage(new Uri($"pack://application:,,,/{assembly};component/Assets/{name}"));
        image.Freeze();
        return image;
    }
    /// <summary>
    /// A read or decode failure is treated like a missing cache file.
    /// </summary>
    private static void LoadCachedImage(string resource, string url)
    {
        try { SetImage(resource, string.IsNullOrEmpty(url) || !File.Exists(ImagePath(url)) ? null : Decode(File.ReadAllBytes(ImagePath(url)))); }
        catch { SetImage(resource, null); }
    }
    /// <summary>
    /// An empty URL resets to the bundled logo at once; a failed download (null) leaves the current
    /// image, and a result from a superseded generation is dropped.
    /// </summary>
    private static async Task LoadImageAsync(string resource, string url, int generation)
    {
        if (string.IsNullOrEmpty(url)) { SetImage(resource, null); return; }
        var image = await ReadImageAsync(url, CancellationToken.None);
        if (generation == _generation && image != null) SetImage(resource, image);
    }

    /// <summary>
    /// The URL list is used only when UseTmdbBackground is set and the list is non-empty; otherwise
    /// the single BackgroundUrl, or an empty list, which makes the slideshow clear the background.
    /// </summary>
    private static void StartBackgrounds(WindowsAppearance profile)
    {
        var urls = profile.UseTmdbBackground && profile.BackgroundUrls.Count > 0 ? profile.BackgroundUrls
            : string.IsNullOrEmpty(profile.BackgroundUrl) ? new List<string>() : new List<string> { profile.BackgroundUrl };
        Backgrounds.Configure(urls, TimeSpan.FromSeconds(profile.BackgroundIntervalSeconds), profile.FallbackBackgroundUrl);
    }

    private static async Task<ImageSource?> LoadBackgroundAsync(string url, CancellationToken token)
        => await ReadImageAsync(url, token).ConfigureAwait(false);

    /// <summary>
    /// Resources must be written on the UI thread; the token is checked again inside the dispatched
    /// call so a slideshow cancelled while queued writes nothing.
    /// </summary>
    private static Task PresentBackgroundAsync(ImageSource? image, CancellationToken token)
        => Application.Current.Dispatcher.InvokeAsync(() =>
        {
            if (!token.IsCancellationRequested) SetImage("BrandBackground", image);
        }, System.Windows.Threading.DispatcherPriority.Background, token).Task;

    /// <summary>
    /// Cancels the running slideshow; a later Configure starts it again.
    /// </summary>
    public static void StopBackgrounds() => Backgrounds.Dispose();

    /// <summary>
    /// Cache first: a cached file younger than 6 hours is returned without a request. Otherwise it
    /// downloads, and on any failure except caller cancellation returns the stale cached image or
    /// null. Example: a file written 7 hours ago is decoded, then refreshed; if the server answers
    /// 404, that 7-hour-old image is returned.
    /// </summary>
    private static async Task<BitmapSource?> ReadImageAsync(string url, CancellationToken token)
    {
        BitmapSource? cached = null;
        var path = ImagePath(url);
        try
        {
            if (File.Exists(path)) cached = await Task.Run(() => Decode(File.ReadAllBytes(path)), token).ConfigureAwait(false);
        }
        catch { }
        token.ThrowIfCancellationRequested();
        // Age comes from the file's write time, which each successful download renews.
        if (cached != null && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < TimeSpan.FromHours(6)) return cached;
        try
        {
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
            cancellation.CancelAfter(TimeSpan.FromSeconds(6));
            using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellation.Token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // The scheme is checked on the final request URI after redirects, and a declared
            // length over 8 MiB is refused before reading.
            if (response.RequestMessage?.RequestUri?.Scheme != Uri.UriSchemeHttps || response.Content.Headers.ContentLength > 8_388_608) return cached;
            await using var stream = await response.Content.ReadAsStreamAsync(cancellation.Token).ConfigureAwait(false);
            using var buffer = new MemoryStream();
            var chunk = new byte[16_384]; int read;
            while ((read = await stream.ReadAsync(chunk, cancellation.Token).ConfigureAwait(false)) > 0)
            {
                // The same 8 MiB limit is enforced while streaming, since Content-Length may be
                // absent.
                if (buffer.Length + read > 8_388_608) return cached;
                buffer.Write(chunk, 0, read);
            }
            var bytes = buffer.ToArray();
            var image = await Task.Run(() => Decode(bytes), cancellation.Token).ConfigureAwait(false);
            // Caller cancellation here skips saving the file; the 6-second timeout instead lands
            // in the catch below and returns the cached image.
            token.ThrowIfCancellationRequested();
            try { Directory.CreateDirectory(DirectoryPath); File.WriteAllBytes(path, bytes); } catch { }
            return image;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch { return cached; }
    }

    /// <summary>
    /// Expects a normalized profile: every referenced color key must exist and parse, or
    /// ColorConverter throws. Alpha is 255 × alpha × opacity/100: panel opacity 80 gives round(255
    /// × 0.8) = 204, and RowHoverBrush's .20 gives 51.
    /// </summary>
    public static void ApplyResources(WindowsAppearance profile)
    {
        var resources = Application.Current.Resources;
        Color ColorOf(string key) => (Color)ColorConverter.ConvertFromString(profile.Colors[key])!;
        SolidColorBrush BrushOf(string key, string? opacity = null, double alpha = 1)
        {
            var color = ColorOf(key); color.A = (byte)Math.Round(255 * alpha * (opacity == null ? 1 : profile.Opacity[opacity] / 100.0));
            return new SolidColorBrush(color);
        }
        var map = new Dictionary<string,(string key,string? opacity)>
        {
            ["ScreenBgBrush"]=("background",null),["PanelBrush"]=("panel","panel"),["Panel2Brush"]=("card","card"),
            ["BlueBrush"]=("accent",null),["TextBrush"]=("text",null),["DimTextBrush"]=("muted",null),["MetaTextBrush"]=("muted",null),
            ["GuideTitleBrush"]=("guideTitle",null),["GuideCategoryBrush"]=("guideCategory",null),["GuideCategorySelectedBrush"]=("guideCategorySelected",null),["GuideChannelBrush"]=("guideChannel",null),["GuideChannelSelectedBrush"]=("guideChannelSelected",null),["GuideSearchBrush"]=("guideSearch",null),
            ["FocusBrush"]=("focus",null),["FocusTextBrush"]=("focusText",null),["ButtonTextBrush"]=("buttonText",null),
            ["DangerBrush"]=("danger",null),["SuccessBrush"]=("success",null),["LogoutBrush"]=("danger",null),
            ["LogoBoxBrush"]=("input",null),["InputBrush"]=("input",null),["BorderBrush"]=("border",null),
            ["PlayerBrush"]=("player",null),["PlayerOverlayBrush"]=("overlay","overlay"),["BackdropBrush"]=("background","backdrop"),
            ["LiveBadgeBrush"]=("live",null),["LiveDotBrush"]=("danger",null),["DividerBrush"]=("border",null)
        };
        foreach (var item in map) resources[item.Key] = BrushOf(item.Value.key,item.Value.opacity);
        resources["LoginPanelBrush"] = BrushOf("card","login"); resources["RowIdleBrush"]=BrushOf("card","card"); resources["RowHoverBrush"]=BrushOf("focus",null,.20);
        ApplyDerivedResources(resources, profile);
        resources["BrandName"]=profile.AppName; resources["BrandTagline"]=profile.Tagline;
        resources["BrandLogoHeight"]=(double)profile.LogoHeight; resources["BrandEyebrow"]="AHORA EN "+profile.AppName.ToUpperInvariant(); resources["BrandPlayerLabel"]=profile.AppName.ToUpperInvariant()+" PLAYER";
        // The window title is updated only once a main window exists.
        if (Application.Current.MainWindow != null) Application.Current.MainWindow.Title = profile.AppName;
    }
    /// <summary>
    /// Applies the same alpha formula to each DerivedPalette entry, storing IsColor entries as a
    /// Color and the rest as a brush.
    /// </summary>
    private static void ApplyDerivedResources(ResourceDictionary resources, WindowsAppearance profile)
    {
        foreach (var entry in DerivedPalette.Entries)
        {
            var color = (Color)ColorConverter.ConvertFromString(profile.Colors[entry.Semantic])!;
            color.A = (byte)Math.Round(255 * entry.Alpha * (entry.Opacity == null ? 1 : profile.Opacity[entry.Opacity] / 100.0));
            resources[entry.Name] = entry.IsColor ? color : new SolidColorBrush(color);
        }
    }
}
