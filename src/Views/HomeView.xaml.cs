using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LibVLCSharp.Shared;
using CalmeLio.Models;
using CalmeLio.Services;

namespace CalmeLio.Views;

/// <summary>
/// The signed-in screen: the sidebar's sections, the chosen section's categories and items, and the
/// player. Each catalogue loads through one CatalogService the first time its section shows.
/// </summary>
public partial class HomeView : UserControl
{
    private readonly ApiClient _api;
    private readonly LibVLC _libVlc;
    private readonly Session _session;
    private readonly CatalogService _catalog;
    private readonly PosterLookup _posters = new(ApiClient.Setting("OmdbUrl"), ApiClient.Setting("OmdbApiKey"));
    private readonly MediaPlayer _player;
    /// <summary>Cancelled on log-out and shutdown, so no catalogue load outlives the view.</summary>
    private readonly CancellationTokenSource _loads = new();
    private string _section = "";
    private LiveCatalog? _live;
    private MovieCatalog? _movies;
    private SeriesCatalog? _series;
    private bool _theater;
    /// <summary>
    /// Each Play takes the next number and Playing records the current one, so a startup timeout
    /// acts only on the playback it was started for.
    /// </summary>
    private int _playback;
    private int _playing;
    private Task? _shutdown;

    public event EventHandler? LoggedOut;
    public event EventHandler<bool>? TheaterModeChanged;

    public HomeView(ApiClient api, LibVLC libVlc, Branding branding, Session session)
    {
        _api = api;
        _libVlc = libVlc;
        _session = session;
        _catalog = new CatalogService(api, session);
        InitializeComponent();

        // LibVLC draws into the WinForms panel's window and raises its events on its own threads.
        _player = new MediaPlayer(libVlc) { Hwnd = VideoPanel.Handle };
        _player.Playing += (_, _) => Dispatcher.InvokeAsync(() =>
        {
            _playing = _playback;
            Buffering.Visibility = Visibility.Collapsed;
            VideoHost.Visibility = Visibility.Visible;
        });
        _player.EncounteredError += (_, _) => Dispatcher.InvokeAsync(() => ShowPlayerMessage("No se pudo reproducir este contenido."));

        _ = ShowSectionAsync("live", "TV en vivo");
    }

    private async void OnSectionClick(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        await ShowSectionAsync((string)button.Tag, (string)button.Content);
    }

    /// <summary>
    /// CatalogService keeps a loaded catalogue and nothing from a failed load, so choosing the
    /// section again after a failure tries again.
    /// </summary>
    private async Task ShowSectionAsync(string section, string title)
    {
        _section = section;
        SectionTitle.Text = title;
        SearchPanel.Visibility = section == "live" ? Visibility.Visible : Visibility.Collapsed;
        Details.Visibility = Visibility.Collapsed;
        CategoryList.ItemsSource = null;
        ItemList.ItemsSource = null;
        Status.Text = "Cargando catálogo…";
        try
        {
            var token = _loads.Token;
            List<LiveCategory> categories = section switch
            {
                "live" => (_live = await _catalog.LoadLiveAsync(cancellationToken: token)).Categories,
                "movies" => (_movies = await _catalog.LoadMoviesAsync(cancellationToken: token)).Categories,
                _ => (_series = await _catalog.LoadSeriesAsync(cancellationToken: token)).Categories,
            };
            // Another section may have been chosen while this one loaded.
            if (_section != section) return;
            Status.Text = "";
            CategoryList.ItemsSource = categories;
        }
        catch (OperationCanceledException) when (_loads.IsCancellationRequested) { }
        catch
        {
            if (_section == section) Status.Text = "No se pudo cargar el catálogo. Elige la sección de nuevo para reintentar.";
        }
    }

    private void OnCategoryChanged(object sender, SelectionChangedEventArgs e) => ShowItems();

    private void OnSearchChanged(object sender, TextChangedEventArgs e) => ShowItems();

    /// <summary>The chosen category's items; live channels are also narrowed by the search box.</summary>
    private void ShowItems()
    {
        var category = (CategoryList.SelectedItem as LiveCategory)?.CategoryId;
        var search = SearchBox.Text.Trim();
        ItemList.ItemsSource = _section switch
        {
            "live" => _live?.Channels.Where(c => c.CategoryId == category && c.Name.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList(),
            "movies" => _movies?.Movies.Where(m => m.CategoryId == category).ToList(),
            _ => _series?.Series.Where(s => s.CategoryId == category).ToList(),
        };
    }

    private async void OnItemChanged(object sender, SelectionChangedEventArgs e)
    {
        switch (ItemList.SelectedItem)
        {
            case LiveStream channel:
                Play(_api.LiveStreamUrl(_session, channel), live: true);
                break;
            case VodStream movie:
                await ShowDetailsAsync(movie, movie.Name, movie.StreamIcon, "", canPlay: true);
                break;
            case SeriesItem series:
                await ShowDetailsAsync(series, series.Name, series.Cover, series.Plot, canPlay: false);
                break;
        }
    }

    /// <summary>The text shows at once; a poster found after another item was chosen is dropped.</summary>
    private async Task ShowDetailsAsync(object item, string name, string image, string plot, bool canPlay)
    {
        DetailName.Text = name;
        DetailPlot.Text = plot;
        PlayButton.Visibility = canPlay ? Visibility.Visible : Visibility.Collapsed;
        Poster.Source = null;
        Details.Visibility = Visibility.Visible;
        var poster = await _posters.FindAsync(image, name);
        if (ItemList.SelectedItem == item && Uri.TryCreate(poster, UriKind.Absolute, out var uri))
            Poster.Source = new BitmapImage(uri);
    }

    private void OnPlayClick(object sender, RoutedEventArgs e)
    {
        if (ItemList.SelectedItem is VodStream movie)
            Play(_api.MovieStreamUrl(_session, movie), live: false);
    }

    /// <summary>
    /// The buffering overlay shows until LibVLC reports Playing. A live channel that is not playing
    /// after LivePlaybackPolicy.StartupTimeout is stopped and a message says so.
    /// </summary>
    private void Play(string url, bool live)
    {
        // The player is disposed once shutdown has begun.
        if (_shutdown != null) return;
        var playback = ++_playback;
        PlayerMessage.Text = "";
        VideoHost.Visibility = Visibility.Hidden;
        Buffering.Visibility = Visibility.Visible;
        using var media = new Media(_libVlc, new Uri(url), live ? LivePlaybackPolicy.MediaOptions.ToArray() : []);
        _player.Play(media);
        if (live) _ = StopIfNotPlayingAsync(playback);
    }

    private async Task StopIfNotPlayingAsync(int playback)
    {
        await Task.Delay(LivePlaybackPolicy.StartupTimeout);
        if (playback != _playback || _playing == playback || _shutdown != null) return;
        _player.Stop();
        ShowPlayerMessage("El canal no se está reproduciendo. Inténtalo de nuevo o elige otro.");
    }

    private void ShowPlayerMessage(string message)
    {
        Buffering.Visibility = Visibility.Collapsed;
        VideoHost.Visibility = Visibility.Hidden;
        PlayerMessage.Text = message;
    }

    private void OnTheaterClick(object sender, RoutedEventArgs e) => SetTheater(!_theater);

    /// <summary>Theater mode hides the sidebar and lists, and MainWindow covers the screen.</summary>
    private void SetTheater(bool on)
    {
        _theater = on;
        Sidebar.Visibility = Lists.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        TheaterModeChanged?.Invoke(this, on);
    }

    /// <summary>
    /// Space pauses or resumes, F toggles theater mode and Escape leaves it. Keys used here are
    /// handled; other keys, and anything typed into the search box, are left alone.
    /// </summary>
    public void HandlePlayerKey(KeyEventArgs e)
    {
        if (e.OriginalSource is TextBox) return;
        switch (e.Key)
        {
            case Key.Space when _shutdown == null:
                _player.Pause();
                break;
            case Key.F:
                SetTheater(!_theater);
                break;
            case Key.Escape when _theater:
                SetTheater(false);
                break;
            default:
                return;
        }
        e.Handled = true;
    }

    private async void OnLogoutClick(object sender, RoutedEventArgs e)
    {
        await ShutdownAsync();
        LoggedOut?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Cancels catalogue loads, then stops and disposes the player off the UI thread, where a stop
    /// can block. Later calls get the same shutdown, so playback is not stopped twice.
    /// </summary>
    public Task ShutdownAsync() => _shutdown ??= StopPlaybackAsync();

    private async Task StopPlaybackAsync()
    {
        _loads.Cancel();
        await Task.Run(() =>
        {
            _player.Stop();
            _player.Dispose();
        });
    }
}
