using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using Bindings;
using GTA5ModInstaller.Models.Enums;
using Servers;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Sign-in, licence activation and the update check against the loopback stand-in, pointed at by the env settings.</summary>
// Not from the App's container: LicenseClient and UpdateChecker read the stand-in's address from an env variable when made.
[Collection(nameof(PageViewsTests))]
public class LicenseServerTests
{
    /// <summary>Makes a client with one environment variable set, then restores it (the clients read it when made).</summary>
    private static T WithEnv<T>(string name, string value, Func<T> make)
    {
        string? old = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        try { return make(); }
        finally { Environment.SetEnvironmentVariable(name, old); }
    }

    /// <summary>The App's LicenseManager, its LicenseClient pointed at the stand-in as GTA5MI_LICENSE_URL points it.</summary>
    private static IAuthService ManagerAt(StandInServer server)
    {
        var client = (LicenseClient)AppServices.Get<AuthService>();
        client.SetBaseUrl(server.BaseUrl);
        client.SetFallbackUrl(server.BaseUrl);
        return AppServices.Get<IAuthService>();
    }

    [AvaloniaFact]
    public async Task FreeSignInIsAcceptedOnTheFreeTierWithItsDailyLimit()
    {
        using var server = StandInServer.Start(0, null);
        var auth = ManagerAt(server);

        // As the login overlay's "Free" button calls it.
        var res = await auth.RefreshSessionAsync();

        Assert.True(res.IsActive);
        Assert.Equal(LicenseTier.Free, auth.GetCurrentSession().Tier);
        Assert.Equal(5, auth.GetCurrentSession().TokensRemaining);
    }

    [AvaloniaFact]
    public async Task TheSavedFreeSessionIsRestoredAtTheNextStartWithTheActionsLeft()
    {
        using var server = StandInServer.Start(0, null);
        var auth = ManagerAt(server);
        try
        {
            Assert.True((await auth.RefreshSessionAsync()).IsActive);
            Assert.True(auth.CheckFeatureAccess(1, "install")); // as an install spends one action

            // A new run starts signed out with no actions; the start's restore reads the session file.
            var session = auth.GetCurrentSession();
            session.IsAuthenticated = false;
            session.TokensRemaining = 0;
            Assert.True(await auth.SignOutAsync());

            Assert.True(session.IsAuthenticated);
            Assert.Equal(LicenseTier.Free, session.Tier);
            Assert.Equal(4, session.TokensRemaining);
        }
        finally { auth.ClearCachedCredentials(); } // logs out: no later test or run starts with this session
    }

    [AvaloniaFact]
    public async Task KeyLoginIsRefusedWithTheServersMessage()
    {
        using var server = StandInServer.Start(0, null);

        var res = await ManagerAt(server).SignInAsync("user@example.com", "ABCD-EFGH-1234");

        Assert.False(res.IsActive);
        Assert.False(res.AllowsRenewal); // a refusal from the server, not a service error
        Assert.Equal("This stand-in server accepts no licence keys.", res.PlanName); // the login overlay's error text
        Assert.Equal(0, res.SeatCount);
    }

    [AvaloniaFact]
    public async Task UpdateCheckFindsANewerReleaseAndItsAsset()
    {
        var folder = Directory.CreateTempSubdirectory("release-").FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, StandInServer.ReleaseFileName), "{\"tag_name\":\"v999.0.0\",\"body\":\"notes\"}");
            File.WriteAllBytes(Path.Combine(folder, "GTA5ModInstaller-Setup.exe"), new byte[] { 1, 2, 3 });
            using var server = StandInServer.Start(0, folder);
            var checker = WithEnv("GTA5MI_UPDATE_URL", server.BaseUrl.TrimEnd('/'), () => new UpdateChecker(AppServices.Get<ILogger>()));

            var info = await checker.CheckForUpdatesAsync();

            Assert.Equal("v999.0.0", info!.TagName);
            Assert.Equal("GTA5ModInstaller-Setup.exe", info.FileName);
            using var http = new HttpClient();
            Assert.Equal(new byte[] { 1, 2, 3 }, await http.GetByteArrayAsync(info.DownloadUrl));
        }
        finally { Directory.Delete(folder, true); }
    }

    [AvaloniaFact]
    public async Task UpdateCheckWithNoReleaseFindsNoUpdate()
    {
        using var server = StandInServer.Start(0, null);
        var checker = WithEnv("GTA5MI_UPDATE_URL", server.BaseUrl.TrimEnd('/'), () => new UpdateChecker(AppServices.Get<ILogger>()));

        Assert.Null(await checker.CheckForUpdatesAsync());
    }
}
