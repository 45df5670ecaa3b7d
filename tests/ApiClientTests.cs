/*
 * Runs ApiClient against a Loopback service whose handler answers each request with a status and a
 * body. The checks cover the sign-in outcomes for each kind of credential and how the branding
 * profile binds older loose fields and a windowsAppearance block.
 */
using CalmeLio.Services;
using Xunit;

namespace CalmeLio.Tests;

public class ApiClientTests
{
    [Fact]
    public async Task SignIn_GivesTheSessionForAnAcceptedAccount_NullForAuthZero_AndThrowsWhenUnreachable()
    {
        using var service = new Loopback(request =>
            (200, request.QueryString["username"] == "ana" && request.QueryString["password"] == "p&ss"
                ? """{"user_info":{"auth":1,"status":"Active"}}""" : """{"user_info":{"auth":0}}"""));
        var api = new ApiClient(service.Url);

        var session = await api.LoginAsync("ana", "p&ss");
        Assert.Equal(("ana", "p&ss"), (session!.Username, session.Password));
        Assert.Null(await api.LoginAsync("ana", "wrong"));

        // With nothing listening on that port the request fails with HttpRequestException rather
        // than returning null.
        var unreachable = new ApiClient($"http://127.0.0.1:{Loopback.FreePort()}/");
        await Assert.ThrowsAsync<HttpRequestException>(() => unreachable.LoginAsync("ana", "p&ss"));
    }

    [Fact]
    public async Task Branding_OlderFieldsLandInLegacyFields_AndTheAppNameResolves()
    {
        using var service = new Loopback(_ => (200, """
            {"appName":"Canal Sur","logo":"https://x/logo.png","logoLogin":"",
             "sidebarBgColor":"#112233","loginLogoH":240}
            """));

        var branding = await new ApiClient(service.Url).GetBrandingAsync();

        // With no windowsAppearance key the property stays null; appName, logo and logoLogin bind
        // to properties, so only the two unmapped keys land in LegacyFields.
        Assert.Null(branding!.WindowsAppearance);
        Assert.Equal(["loginLogoH", "sidebarBgColor"], branding.LegacyFields!.Keys.Order());
        Assert.Equal("#112233", branding.LegacyFields["sidebarBgColor"].GetString());
        Assert.Equal(240, branding.LegacyFields["loginLogoH"].GetInt32());
        // ResolvedAppName skips the null appearance and takes the profile's appName.
        Assert.Equal("Canal Sur", branding.ResolvedAppName);
    }

    [Fact]
    public async Task Branding_WindowsAppearanceIsReadAndItsAppNameWins()
    {
        using var service = new Loopback(_ => (200, """
            {"appName":"Canal Sur","windowsAppearance":{"schemaVersion":1,"appName":"Sur Play",
             "logoHeight":120,"colors":{"accent":"#FF0000"},"opacity":{"panel":50}}}
            """));

        var branding = await new ApiClient(service.Url).GetBrandingAsync();

        // The appearance's appName beats the profile's "Canal Sur".
        Assert.Equal("Sur Play", branding!.ResolvedAppName);
        Assert.Equal(120, branding.WindowsAppearance!.LogoHeight);
        Assert.Equal("#FF0000", branding.WindowsAppearance.Colors["accent"]);
        Assert.Equal(50, branding.WindowsAppearance.Opacity["panel"]);
    }
}
