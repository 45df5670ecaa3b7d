using System.Windows.Controls;
using System.Windows.Input;
using LibVLCSharp.Shared;
using CalmeLio.Models;
using CalmeLio.Services;

namespace CalmeLio.Views;

public partial class HomeView : UserControl
{
    public event EventHandler? LoggedOut;
    public event EventHandler<bool>? TheaterModeChanged;

    public HomeView(ApiClient api, LibVLC libVlc, Branding branding, Session session)
    {
        InitializeComponent();
    }

    public void HandlePlayerKey(KeyEventArgs e) { }

    public Task ShutdownAsync() => Task.CompletedTask;
}
