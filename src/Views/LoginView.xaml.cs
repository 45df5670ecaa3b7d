/*
 * Signs the user in. The constructor replays a session that SessionStore kept, and both that
 * replay and the button run SignInAsync. SignInAsync checks the account, saves the session, then
 * fetches and applies the branding and raises LoginSucceeded with both. A connection failure or a
 * rejected account only sets Message, and a branding failure falls back to the current appearance.
 */
using System.Windows;
using System.Windows.Controls;
using CalmeLio.Models;
using CalmeLio.Services;

namespace CalmeLio.Views;

/// <summary>
/// Carries the branding that was applied and the accepted session to whoever builds the signed-in
/// screen.
/// </summary>
public sealed class LoginSucceededEventArgs(Branding branding, Session session) : EventArgs
{
    public Branding Branding { get; } = branding;
    public Session Session { get; } = session;
}

public partial class LoginView : UserControl
{
    private readonly ApiClient _api;

    public event EventHandler<LoginSucceededEventArgs>? LoginSucceeded;

    public LoginView(ApiClient api)
    {
        _api = api;
        InitializeComponent();

        // A session stored by an earlier sign-in signs in again without typing; log-out clears it.
        // MainWindow subscribes to LoginSucceeded before the sign-in's first await returns.
        if (SessionStore.Load() is { } stored)
        {
            UserField.Text = stored.Username;
            PasswordField.Password = stored.Password;
            // The task is not awaited, because SignInAsync shows its own errors in Message.
            _ = SignInAsync();
        }
    }

    private async void OnSignInClick(object sender, RoutedEventArgs e) => await SignInAsync();

    private async Task SignInAsync()
    {
        var username = UserField.Text.Trim();
        var password = PasswordField.Password;
        if (username.Length == 0 || password.Length == 0)
        {
            Message.Text = "Escribe tu usuario y tu contraseña.";
            return;
        }

        // Stays disabled for the whole attempt so a second click cannot start a parallel sign-in;
        // the finally re-enables it on every return path.
        SignInButton.IsEnabled = false;
        Message.Text = "";
        try
        {
            Session? session;
            try { session = await _api.LoginAsync(username, password); }
            catch
            {
                Message.Text = "No se pudo conectar con el servidor. Inténtalo de nuevo.";
                return;
            }
            if (session == null)
            {
                Message.Text = "Usuario o contraseña incorrectos.";
                return;
            }

            // Saved before the branding is fetched, so a branding failure still leaves automatic
            // sign-in for the next start.
            SessionStore.Save(session);
            // A branding that cannot be fetched or applied keeps the current look.
            var branding = new Branding { WindowsAppearance = AppearanceService.Current };
            try
            {
                branding = await _api.GetBrandingAsync() ?? branding;
                await AppearanceService.ApplyAsync(LegacyAppearanceAdapter.Resolve(branding));
            }
            catch { }
            LoginSucceeded?.Invoke(this, new LoginSucceededEventArgs(branding, session));
        }
        finally
        {
            SignInButton.IsEnabled = true;
        }
    }
}
