/*
 * Runs PosterLookup and ImageProbe against a local Loopback server whose Service handler serves
 * one image and answers OMDb-style title queries. Each test then checks the returned URLs and,
 * through the server's recorded request paths, which calls actually reached the network.
 */
using CalmeLio.Services;
using Xunit;

namespace CalmeLio.Tests;

public class PosterTests
{
    /// <summary>images/own.png exists, any other image does not; OMDb knows two titles.</summary>
    private static (int, string) Service(System.Net.HttpListenerRequest request) => request.Url!.AbsolutePath switch
    {
        "/images/own.png" => (200, "png"),
        "/omdb/" => request.QueryString["t"] switch
        {
            "La Ruta" => (200, """{"Response":"True","Poster":"https://img.example/ruta.jpg"}"""),
            "Vecinos" => (200, """{"Response":"True","Poster":"N/A"}"""),
            _ => (200, """{"Response":"False","Error":"Movie not found!"}"""),
        },
        _ => (404, ""),
    };

    [Fact]
    public async Task ReachableOwnImageIsKept_ElseTheOmdbPoster_AskedOncePerTitle()
    {
        using var service = new Loopback(Service);
        var posters = new PosterLookup(service.Url + "omdb/", "clave");

        Assert.Equal(service.Url + "images/own.png", await posters.FindAsync(service.Url + "images/own.png", "La Ruta"));
        // The own image answered 200, so PosterLookup never queried the title.
        Assert.DoesNotContain(service.Requests, r => r.StartsWith("/omdb/"));

        Assert.Equal("https://img.example/ruta.jpg", await posters.FindAsync(service.Url + "images/gone.png", "La Ruta"));
        Assert.Equal("https://img.example/ruta.jpg", await posters.FindAsync("", "La Ruta"));
        // Both fallbacks for La Ruta made a single query, so the result is kept per title; the key
        // travels as apikey and the space encodes as %20.
        Assert.Equal(["/omdb/?apikey=clave&t=La%20Ruta"], service.Requests.Where(r => r.StartsWith("/omdb/")));
    }

    [Fact]
    public async Task NoPoster_ForNA_ForAnUnknownTitle_OrWithoutAKey()
    {
        using var service = new Loopback(Service);

        Assert.Null(await new PosterLookup(service.Url + "omdb/", "clave").FindAsync(null, "Vecinos"));
        Assert.Null(await new PosterLookup(service.Url + "omdb/", "clave").FindAsync(null, "Nadie"));
        Assert.Null(await new PosterLookup(service.Url + "omdb/", "").FindAsync(null, "La Ruta"));
        // Vecinos and Nadie each query OMDb once, while the empty key yields null with no request,
        // and null image URLs are not probed.
        Assert.Equal(2, service.Requests.Count);
    }

    [Fact]
    public async Task ImageProbe_ReachesOnlyAnAbsoluteUrlThatAnswersSuccess()
    {
        using var service = new Loopback(Service);

        Assert.True(await ImageProbe.IsReachableAsync(service.Url + "images/own.png"));
        Assert.False(await ImageProbe.IsReachableAsync(service.Url + "images/gone.png"));
        // A relative URL is rejected without a request, which is why only two paths were recorded.
        Assert.False(await ImageProbe.IsReachableAsync("images/own.png"));
        Assert.Equal(["/images/own.png", "/images/gone.png"], service.Requests);
    }
}
