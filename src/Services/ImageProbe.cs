using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CalmeLio.Services;

/// <summary>
/// The single, process-wide image availability service. One shared HttpClient
/// (a client per call exhausts sockets), bounded concurrency, and a bounded timeout.
/// </summary>
public static class ImageProbe
{
    /// <summary>
    /// One shared client for every probe, so sockets are reused rather than opened per call.
    /// </summary>
    private static readonly HttpClient Http = new(new HttpClientHandler
    {
        AutomaticDecompression = DecompressionMethods.All
    });

    // Limits how many probes run at once.
    private static readonly SemaphoreSlim Gate = new(4, 4);

    /// <summary>True when the URL is absolute and answers a successful GET.</summary>
    public static async Task<bool> IsReachableAsync(string? url, int timeoutMs = 1500)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return false;
        }

        await Gate.WaitAsync();
        try
        {
            // The timeout covers only the wait for response headers; the body is never read.
            using var cts = new CancellationTokenSource(timeoutMs);
            using var req = new HttpRequestMessage(HttpMethod.Get, uri);
            using var resp = await Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            return resp.IsSuccessStatusCode;
        }
        catch
        {
            // Any failure, including timeout, DNS or TLS errors, counts as unreachable instead of
            // throwing to the caller.
            return false;
        }
        finally
        {
            Gate.Release();
        }
    }
}
