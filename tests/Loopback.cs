using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CalmeLio.Tests;

/// <summary>
/// An HTTP server on 127.0.0.1 and a free port for one test: each request gets the handler's status
/// and body, and its path and query are kept in Requests.
/// </summary>
internal sealed class Loopback : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Url { get; } = $"http://127.0.0.1:{FreePort()}/";
    public List<string> Requests { get; } = [];

    public Loopback(Func<HttpListenerRequest, (int Status, string Body)> handler)
    {
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                lock (Requests) Requests.Add(context.Request.Url!.PathAndQuery);
                var (status, body) = handler(context.Request);
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
    }

    /// <summary>A port nothing listens on once this returns.</summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose() => _listener.Close();
}
