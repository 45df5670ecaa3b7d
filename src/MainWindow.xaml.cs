/*
 * Hosts the login and home views in one window and owns the single LibVLC instance that the home
 * view plays through. After a successful login the home view replaces the login view, and logging
 * out clears the stored session and shows the login view again. Closing while the home view is
 * shown is held back until its playback has shut down. Branding is re-fetched on activation and
 * every five minutes, no more than once per 30 seconds. The home view's theater mode switches the
 * window to borderless fullscreen on its current monitor.
 */
using System.Windows;
using System.Windows.Media;
using LibVLCSharp.Shared;
using CalmeLio.Models;
using CalmeLio.Services;
using CalmeLio.Views;

namespace CalmeLio;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // LibVLC's native libraries are initialized before the instance is created. The one
        // instance is passed to each HomeView and disposed when the window closes.
        Core.Initialize();
        LibVlc = new LibVLC(enableDebugLogs: false);

        InitializeComponent();

        Closed += (_, _) => LibVlc.Dispose();

        // Forward keyboard shortcuts to the player in the home view.
        PreviewKeyDown += (_, e) =>
        {
            if (Host.Content is HomeView home)
                home.HandlePlayerKey(e);
        };

        // The first close request while the home view is shown is cancelled, and playback shutdown
        // is awaited. Close is then called again, and this time the handler returns at once.
        // _closingPlayback stops repeated close clicks from starting a second shutdown during the
        // await.
        Closing += async (_, e) =>
        {
            if (_closingAfterPlayback)
                return;

            if (Host.Content is not HomeView home)
                return;

            e.Cancel = true;

            if (_closingPlayback)
                return;

            _closingPlayback = true;
            await home.ShutdownAsync();
            _closingAfterPlayback = true;
            Close();
        };

        var brandingTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(5),
        };

        brandingTimer.Tick += async (_, _) => await RefreshBrandingAsync();
        brandingTimer.Start();

        Activated += async (_, _) => await RefreshBrandingAsync();

        Closed += (_, _) =>
        {
            brandingTimer.Stop();
        };

        ShowLogin();
    }

    private async Task RefreshBrandingAsync()
    {
        if (_refreshingBranding)
            return;

        // Activated can fire often, so requests are throttled. The field starts at construction
        // time, so the Activated event at startup is skipped by this check.
        if ((DateTime.UtcNow - _lastBrandingRefresh) < TimeSpan.FromSeconds(30))
            return;

        _refreshingBranding = true;
        // The timestamp is set before the request, so a failed fetch also waits 30 seconds before
        // the next try.
        _lastBrandingRefresh = DateTime.UtcNow;

        try
        {
            Branding? branding = await _api.GetBrandingAsync();

            if (branding?.WindowsAppearance != null)
                await AppearanceService.ApplyAsync(branding.WindowsAppearance);
        }
        catch
        {
            // Keep current theme if refresh fails
        }
        finally
        {
            _refreshingBranding = false;
        }
    }

    public LibVLC LibVlc { get; }
    private readonly ApiClient _api = new();
    private DateTime _lastBrandingRefresh = DateTime.UtcNow;
    private bool _refreshingBranding;

    private void ShowLogin()
    {
        var login = new LoginView(_api);
        login.LoginSucceeded += (_, args) => ShowHome(args.Branding, args.Session);
        Host.Content = login;
    }

    private void ShowHome(Branding branding, Session session)
    {
        Title = branding.ResolvedAppName;
        var home = new HomeView(_api, LibVlc, branding, session);
        home.LoggedOut += (_, _) =>
        {
            SessionStore.Clear();
            ShowLogin();
        };

        home.TheaterModeChanged += (_, on) => SetOsFullscreen(on);
        Host.Content = home;
    }

    private bool _closingPlayback;
    private bool _closingAfterPlayback;

    private bool _isOsFullscreen;
    private WindowState _preFullscreenState;
    private WindowStyle _preFullscreenStyle;
    private ResizeMode _preFullscreenResizeMode;
    private Rect _preFullscreenBounds;

    /// <summary>
    /// Theater mode on (true) or off. Entering borderless fullscreen covers the
    /// desktop taskbar; leaving restores the exact window position/size/state that
    /// we stashed when going fullscreen.
    /// </summary>
    private void SetOsFullscreen(bool on)
    {
        // A repeated "on" would otherwise save the fullscreen bounds over the saved normal bounds.
        if (on == _isOsFullscreen)
            return;

        _isOsFullscreen = on;

        if (on)
        {
            // Remember where we were so leaving theater mode puts the window back
            // exactly as the user had it.
            _preFullscreenState  = WindowState;
            _preFullscreenStyle  = WindowStyle;
            _preFullscreenResizeMode = ResizeMode;
            _preFullscreenBounds = new Rect(Left, Top, Width, Height);

            // Cover the monitor the window currently occupies.
            var source = PresentationSource.FromVisual(this);
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(
                new System.Windows.Interop.WindowInteropHelper(this).Handle);

            // System.Windows.Forms supplies the screen's pixel bounds; TransformFromDevice
            // converts the pixels to this window's device-independent units.
            var matrix = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            // The screen bounds are in pixels and are scaled to device-independent units. For
            // example, at 150% scaling a 1920x1080 screen becomes 1280x720.
            Point leftTop = matrix.Transform(new Point(screen.Bounds.Left, screen.Bounds.Top));
            Point size    = matrix.Transform(new Point(screen.Bounds.Width, screen.Bounds.Height));

            WindowState = WindowState.Normal; // reset a maximized state so Left/Top/Size stick
            WindowStyle = WindowStyle.None;
            ResizeMode  = ResizeMode.NoResize;
            Topmost     = true;

            Left   = leftTop.X;
            Top    = leftTop.Y;
            Width  = size.X;
            Height = size.Y;
        }
        else
        {
            Topmost     = false;
            WindowStyle = _preFullscreenStyle;
            ResizeMode  = _preFullscreenResizeMode;

            Left   = _preFullscreenBounds.Left;
            Top    = _preFullscreenBounds.Top;
            Width  = _preFullscreenBounds.Width;
            Height = _preFullscreenBounds.Height;

            // The state is restored last, so the saved bounds apply to the normal window before it
            // is maximized again, if it was maximized before.
            WindowState = _preFullscreenState;
        }
    }
}
