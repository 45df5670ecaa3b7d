/*
 * Loads and caches the live, movie and series catalogs, each in its own CatalogSlot so the three
 * kinds cache and lock independently. Each load starts the category request and the item request
 * together, waits for both, and pairs them into one catalog record. A slot returns its cached
 * catalog unless force is set, and lets only one load run at a time, so callers arriving during a
 * load wait and then receive what that load stored.
 */
using CalmeLio.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace CalmeLio.Services;
public sealed record MovieCatalog(List<LiveCategory> Categories, List<VodStream> Movies);
public sealed record SeriesCatalog(List<LiveCategory> Categories, List<SeriesItem> Series);
public sealed class CatalogService(ApiClient api, Session session)
{
    private readonly CatalogSlot<LiveCatalog> _live = new();
    private readonly CatalogSlot<MovieCatalog> _movies = new();
    private readonly CatalogSlot<SeriesCatalog> _series = new();
    public Task<LiveCatalog> LoadLiveAsync(bool force = false, CancellationToken cancellationToken = default)
        => _live.LoadAsync(force, async token =>
        {
            var categories = api.GetLiveCategoriesAsync(session, token);
            var channels = api.GetLiveStreamsAsync(session, token);
            // Both requests were started above and so run at the same time; if either fails,
            // WhenAll throws and no catalog is built, and the awaits below only read finished
            // results.
            await Task.WhenAll(categories, channels).ConfigureAwait(false);
            return new LiveCatalog(await categories.ConfigureAwait(false), await channels.ConfigureAwait(false));
        }, cancellationToken);
    public Task<MovieCatalog> LoadMoviesAsync(bool force = false, CancellationToken cancellationToken = default)
        => _movies.LoadAsync(force, async token =>
        {
            var categories = api.GetVodCategoriesAsync(session, token);
            var movies = api.GetVodStreamsAsync(session, token);
            await Task.WhenAll(categories, movies).ConfigureAwait(false);
            return new MovieCatalog(await categories.ConfigureAwait(false), await movies.ConfigureAwait(false));
        }, cancellationToken);
    public Task<SeriesCatalog> LoadSeriesAsync(bool force = false, CancellationToken cancellationToken = default)
        => _series.LoadAsync(force, async token =>
        {
            var categories = api.GetSeriesCategoriesAsync(session, token);
            var series = api.GetSeriesAsync(session, token);
            await Task.WhenAll(categories, series).ConfigureAwait(false);
            return new SeriesCatalog(await categories.ConfigureAwait(false), await series.ConfigureAwait(false));
        }, cancellationToken);
    /// <summary>
    /// Holds one cached value behind a one-slot semaphore; a fetch that throws or is cancelled
    /// leaves the previous value in place.
    /// </summary>
    private sealed class CatalogSlot<T> where T : class
    {
        private readonly SemaphoreSlim _gate = new(1, 1);
        private T? _current;
        public async Task<T> LoadAsync(bool force, Func<CancellationToken, Task<T>> fetch, CancellationToken cancellationToken)
        {
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // A caller may have been cancelled while queued on the gate, so this is checked
                // again once the gate is held.
                cancellationToken.ThrowIfCancellationRequested();
                if (!force && _current is not null) return _current;
                var next = await fetch(cancellationToken).ConfigureAwait(false);
                // A result that arrives after cancellation is dropped rather than cached.
                cancellationToken.ThrowIfCancellationRequested();
                _current = next;
                return next;
            }
            finally { _gate.Release(); }
        }
    }
}
