using CalmeLio.Services;
using System.Windows;

namespace CalmeLio;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        // Apply the last-known desktop backdrop synchronously, before the window
        // is shown, so the very first frame is already the right color instead of
        // flashing the XAML default. Then refresh from /branding in the background.
        AppearanceService.LoadCached();
        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Background work is stopped before base.OnExit so it does not outlive the application's
        // shutdown.
        AppearanceService.StopBackgrounds();
        base.OnExit(e);
    }
}
