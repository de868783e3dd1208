using System;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using BindingMetadata;
using GTA5ModInstaller.Avalonia;
using GTA5ModInstaller.Avalonia.Views.Overlays;
using GTA5ModInstaller.Models;
using Microsoft.Extensions.DependencyInjection;
using ProgramApp = GTA5ModInstaller.Avalonia.App;

// One App, and so one container, for the whole run. The headless default builds a new App for each
// test, and work a test leaves running (a log line from a pool thread) could meet the reset dispatcher.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace GTA5ModInstaller.Tests;

/// <summary>
/// The App's own container, as the headless App built it, and the resets of its shared singletons
/// that tests start from. Tests using it run in the non-parallel PageViewsTests collection.
/// </summary>
public static class AppServices
{
    public static T Get<T>() where T : notnull => ProgramApp.GetServiceProvider.GetRequiredService<T>();

    /// <summary>The shared LicenseManager signed out to a Free session with today's 5 tokens and no claims made.</summary>
    public static IAuthService FreeSession()
    {
        var auth = Get<IAuthService>();
        auth.ClearCachedCredentials();
        var session = auth.GetCurrentSession();
        // Tokens are reset only when the last reset is before today.
        session.LastResetDate = null;
        session.ClaimedReferralCodes = string.Empty;
        session.LastFeedbackClaimDate = string.Empty;
        auth.ReloadLicense();
        return auth;
    }

    /// <summary>
    /// The Free sessions the tests sign in are saved to the user's session file; it is removed when the
    /// collection ends, so that the next run of the program or the tests starts signed out.
    /// </summary>
    public sealed class SessionRemovedAtTheEnd : IDisposable
    {
        public void Dispose() => Get<Bindings.AuthService>().DeleteSession();
    }

    /// <summary>Makes the made game the shared IGameLocator's selected install.</summary>
    public static GameInstallInfo Select(TestGame game)
    {
        var locator = Get<IGameLocator>();
        return locator.SelectedInstall = locator.GetInstallInfo(game.Path);
    }

    /// <summary>
    /// Runs a command whose messages wait on the main window's confirm overlay, pressing the
    /// overlay's confirm button each time it shows, as the user does.
    /// </summary>
    public static async Task Confirming(Func<Task> command)
    {
        var overlay = Get<MainWindow>().FindControl<WorkstationConfirmOverlay>(Messages.lfx())!;
        var task = command();
        while (!task.IsCompleted)
        {
            if (overlay.IsVisible) overlay.FindControl<Button>("BtnConfirm")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await Task.Delay(5);
        }
        await task;
    }
}
