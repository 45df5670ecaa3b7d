/*
 * Runs at most one background loop at a time. Configure reduces its input to a signature and, when
 * that differs or the previous loop has ended, cancels the old loop and starts RunAsync with a
 * fresh token. RunAsync loads through the load delegate and hands results to present; the delay
 * delegate can be replaced and defaults to Task.Delay. Dispose cancels the loop and clears the
 * signature so the next Configure always restarts.
 */
namespace CalmeLio.Services;

/// <summary>
/// Cycles through background images on a fixed interval, loading the next
/// image while waiting for the interval to elapse.
/// </summary>
public sealed class BackgroundSlideshow<T> : IDisposable where T : class
{
    private readonly Func<string, CancellationToken, Task<T?>> _load;
    private readonly Func<T?, CancellationToken, Task> _present;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private CancellationTokenSource? _cancellation;
    private string? _signature;

    public Task Completion { get; private set; } = Task.CompletedTask;

    public BackgroundSlideshow(
        Func<string, CancellationToken, Task<T?>> load,
        Func<T?, CancellationToken, Task> present,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        _load = load;
        _present = present;
        _delay = delay ?? ((duration, token) => Task.Delay(duration, token));
    }

    /// <summary>
    /// Blank entries and duplicates are dropped, at most 12 kept, and the interval clamped to 4–60
    /// seconds (90 becomes 60). A call matching the running loop's signature does nothing.
    /// </summary>
    public void Configure(IReadOnlyList<string> urls, TimeSpan interval, string fallback = "")
    {
        var valid = urls.Where(u => !string.IsNullOrWhiteSpace(u)).Distinct().Take(12).ToArray();
        interval = TimeSpan.FromSeconds(Math.Clamp(interval.TotalSeconds, 4, 60));
        var signature = string.Join('\n', valid) + "\n" + fallback + "\n" + interval.TotalSeconds;
        if (signature == _signature && !Completion.IsCompleted) return;

        _cancellation?.Cancel();
        _cancellation?.Dispose();
        _cancellation = new CancellationTokenSource();
        _signature = signature;
        Completion = RunAsync(valid, interval, fallback, _cancellation.Token);
    }
    private async Task<T?> TryLoadAsync(string url, CancellationToken token)
    {
        if (string.IsNullOrEmpty(url)) return null;
        try { return await _load(url, token).ConfigureAwait(false); }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch { return null; }
    }

    /// <summary>
    /// An empty list presents null once, and a single image is presented without looping. The
    /// fallback is tried only for the first image. For longer lists the next load starts before the
    /// delay so the wait overlaps the download, and failed loads are skipped, leaving the previous
    /// image; with three URLs the index runs 1, 2, 0, 1…
    /// </summary>
    private async Task RunAsync(string[] urls, TimeSpan interval, string fallback, CancellationToken token)
    {
        try
        {
            if (urls.Length == 0)
            {
                await _present(null, token).ConfigureAwait(false);
                return;
            }
            var image = await TryLoadAsync(urls[0], token).ConfigureAwait(false);
            if (image == null && !string.Equals(fallback, urls[0], StringComparison.Ordinal))
                image = await TryLoadAsync(fallback, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            if (image != null) await _present(image, token).ConfigureAwait(false);
            if (urls.Length == 1) return;

            var index = 0;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                index = (index + 1) % urls.Length;
                var pending = TryLoadAsync(urls[index], token);
                await _delay(interval, token).ConfigureAwait(false);
                var next = await pending.ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                if (next != null) await _present(next, token).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch { }
    }

    public void Dispose()
    {
        _signature = null;
        _cancellation?.Cancel();
        _cancellation?.Dispose();
        _cancellation = null;
    }
}
