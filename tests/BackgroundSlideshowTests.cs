/*
 * Checks the order in which BackgroundSlideshow loads and shows images: the fallback, skipped
 * failures, the one-image and empty cases, and when Configure restarts.
 */
using CalmeLio.Services;
using Xunit;

namespace CalmeLio.Tests;

/// <summary>
/// Images are their own URLs; a URL starting with "bad" fails to load. The first `rounds` intervals
/// elapse at once and the next one waits until the slideshow is cancelled, so each run is synchronous.
/// </summary>
public class BackgroundSlideshowTests
{
    private readonly List<string> _loaded = [];
    private readonly List<string> _shown = [];

    /// <summary>
    /// The delegates are the loader, the display and the interval wait; _loaded and _shown record
    /// each call.
    /// </summary>
    private BackgroundSlideshow<string> Slideshow(int rounds)
    {
        var intervals = 0;
        return new BackgroundSlideshow<string>(
            (url, _) => { _loaded.Add(url); return url.StartsWith("bad") ? throw new HttpRequestException() : Task.FromResult<string?>(url); },
            (image, _) => { _shown.Add(image ?? "(ninguna)"); return Task.CompletedTask; },
            (_, token) => ++intervals <= rounds ? Task.CompletedTask : Task.Delay(Timeout.Infinite, token));
    }

    [Fact]
    public void FallbackStandsInForTheFirstImageOnly_AndAFailedImageIsSkipped()
    {
        using var slideshow = Slideshow(rounds: 3);

        slideshow.Configure(["bad-1", "b", "bad-2", "c"], TimeSpan.FromSeconds(5), fallback: "f");

        Assert.Equal(["f", "b", "c"], _shown);
        // bad-1 fails and the fallback f is loaded and shown instead. b is shown, bad-2 fails and
        // is skipped without the fallback, and c is shown. The loop then wraps to bad-1, which
        // fails again.
        Assert.Equal(["bad-1", "f", "b", "bad-2", "c", "bad-1"], _loaded);
    }

    [Fact]
    public void ASingleImageIsShownOnce_AndNoImageShowsNone()
    {
        using var slideshow = Slideshow(rounds: 10);

        slideshow.Configure(["a"], TimeSpan.FromSeconds(5));
        // One image is loaded once and the slideshow finishes without waiting on an interval.
        Assert.True(slideshow.Completion.IsCompleted);
        Assert.Equal(["a"], _loaded);

        slideshow.Configure([], TimeSpan.FromSeconds(5));
        Assert.Equal(["a", "(ninguna)"], _shown);
    }

    [Fact]
    public void AnUnchangedConfigureDoesNotRestart_AChangedOneDoes()
    {
        using var slideshow = Slideshow(rounds: 0);

        slideshow.Configure(["a", "b"], TimeSpan.FromSeconds(5));
        slideshow.Configure(["a", "b"], TimeSpan.FromSeconds(5));
        // With rounds 0 the first interval waits, so a is shown once; the identical second
        // Configure does not restart it.
        Assert.Equal(["a"], _shown);

        slideshow.Configure(["a", "b"], TimeSpan.FromSeconds(9));
        // Only the interval changed, yet it restarts from the first image.
        Assert.Equal(["a", "a"], _shown);
    }
}
