/*
 * Checks CatalogService against a Loopback player API that answers each action with one fixed
 * entry. It covers the parsing of all three catalogues, the stream addresses ApiClient builds from
 * them, caching until a forced reload, and that a failed fetch caches nothing.
 */
using CalmeLio.Models;
using CalmeLio.Services;
using Xunit;

namespace CalmeLio.Tests;

public class CatalogServiceTests
{
    private static readonly Session Account = new("ana", "secreto");

    /// <summary>
    /// Every category action gets the same list, so the categories of all three sections are
    /// "7"/"Noticias"; an unknown action gets 404, which makes GetListAsync throw.
    /// </summary>
    private static (int, string) PlayerApi(System.Net.HttpListenerRequest request) => request.QueryString["action"] switch
    {
        "get_live_categories" or "get_vod_categories" or "get_series_categories" => (200, """[{"category_id":"7","category_name":"Noticias"}]"""),
        "get_live_streams" => (200, """[{"stream_id":41,"name":"Canal 24","stream_icon":"https://x/41.png","category_id":"7"}]"""),
        "get_vod_streams" => (200, """[{"stream_id":9,"name":"El Faro","stream_icon":"","category_id":"7","container_extension":"mkv"}]"""),
        "get_series" => (200, """[{"series_id":3,"name":"Casa Azul","cover":"https://x/3.jpg","plot":"Tres hermanas.","category_id":"7"}]"""),
        _ => (404, ""),
    };

    [Fact]
    public async Task LiveCatalog_IsParsed_AndFetchedOnceUntilForced()
    {
        using var service = new Loopback(PlayerApi);
        var api = new ApiClient(service.Url);
        var catalog = new CatalogService(api, Account);

        var live = await catalog.LoadLiveAsync();
        Assert.Equal(("7", "Noticias"), (live.Categories[0].CategoryId, live.Categories[0].Name));
        var channel = Assert.Single(live.Channels);
        Assert.Equal((41, "Canal 24", "https://x/41.png", "7"), (channel.StreamId, channel.Name, channel.StreamIcon, channel.CategoryId));
        Assert.Equal($"{service.Url}live/ana/secreto/41.ts", api.LiveStreamUrl(Account, channel));
        // Both live requests carry the account and an action starting get_live_, that is, the
        // categories and the streams.
        Assert.All(service.Requests, r => Assert.Contains("username=ana&password=secreto&action=get_live_", r));

        // A second load returns the same object without a request; force: true fetches both lists
        // again, taking the count from 2 to 4.
        Assert.Same(live, await catalog.LoadLiveAsync());
        Assert.Equal(2, service.Requests.Count);
        Assert.NotSame(live, await catalog.LoadLiveAsync(force: true));
        Assert.Equal(4, service.Requests.Count);
    }

    [Fact]
    public async Task MovieAndSeriesCatalogues_AreParsed_AndAMovieHasItsAddress()
    {
        using var service = new Loopback(PlayerApi);
        var api = new ApiClient(service.Url);
        var catalog = new CatalogService(api, Account);

        var movie = Assert.Single((await catalog.LoadMoviesAsync()).Movies);
        Assert.Equal((9, "El Faro", "7", "mkv"), (movie.StreamId, movie.Name, movie.CategoryId, movie.ContainerExtension));
        // The address ends in the movie's container_extension, mkv here, not a fixed .ts.
        Assert.Equal($"{service.Url}movie/ana/secreto/9.mkv", api.MovieStreamUrl(Account, movie));

        var series = await catalog.LoadSeriesAsync();
        Assert.Equal("Noticias", Assert.Single(series.Categories).Name);
        var item = Assert.Single(series.Series);
        Assert.Equal((3, "Casa Azul", "https://x/3.jpg", "Tres hermanas.", "7"), (item.SeriesId, item.Name, item.Cover, item.Plot, item.CategoryId));
    }

    [Fact]
    public async Task FailingFetch_Throws_AndALaterLoadFetchesAgain()
    {
        var failing = true;
        // The handler reads failing on each request, so setting it to false switches the service
        // from 500 to the normal answers.
        using var service = new Loopback(request => failing ? (500, "") : PlayerApi(request));
        var catalog = new CatalogService(new ApiClient(service.Url), Account);

        // A 500 makes the fetch throw, and the load passes the exception on.
        await Assert.ThrowsAsync<HttpRequestException>(() => catalog.LoadLiveAsync());

        failing = false;
        // Nothing was cached from the failed load, so this load fetches again and succeeds.
        Assert.Single((await catalog.LoadLiveAsync()).Channels);
    }
}
