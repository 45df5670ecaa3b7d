using System;
using System.Collections.Generic;

namespace CalmeLio.Services;

/// <summary>
/// Shared live-TV playback settings.
/// </summary>
public static class LivePlaybackPolicy
{
    /// <summary>Startup timeout for live playback.</summary>
    public static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(12);

    /// <summary>LibVLC media options applied to live streams.</summary>
    public static IReadOnlyList<string> MediaOptions { get; } =
        Array.AsReadOnly(new[]
        {
            ":network-caching=3000",
            ":http-reconnect",
            ":http-user-agent=VLC/3.0.20 LibVLC/3.0.20",
        });
}
