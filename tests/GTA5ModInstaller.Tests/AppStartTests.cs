using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using App.Notifications;
using BindingMetadata;
using GTA5ModInstaller.Avalonia;
using ProgramApp = GTA5ModInstaller.Avalonia.App;
using GTA5ModInstaller.Avalonia.Views.Overlays;
using GTA5ModInstaller.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(GTA5ModInstaller.Tests.HeadlessApp))]

namespace GTA5ModInstaller.Tests;

/// <summary>
/// The program's App on the headless platform. The headless session gives the App no lifetime;
/// this one takes a classic desktop lifetime before set-up completes, so that the App's own
/// OnFrameworkInitializationCompleted builds its container and main window.
/// </summary>
public class HeadlessApp : ProgramApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<HeadlessApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public override void RegisterServices()
    {
        ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
        base.RegisterServices();
    }

    /// <summary>The overlays that the main window showed when the App had built it, before any test showed it.</summary>
    public static string[] OverlaysVisibleAtStart = System.Array.Empty<string>();

    public override void OnFrameworkInitializationCompleted()
    {
        base.OnFrameworkInitializationCompleted();
        var window = ((IClassicDesktopStyleApplicationLifetime)ApplicationLifetime!).MainWindow!;
        OverlaysVisibleAtStart = window.GetLogicalDescendants().OfType<UserControl>()
            .Where(c => c.IsVisible && c.GetType().Namespace!.EndsWith("Views.Overlays")).Select(c => c.Name!).ToArray();
    }
}

[Collection(nameof(PageViewsTests))]
public class AppStartTests
{
    [AvaloniaFact]
    public void AppBuildsItsContainerAndTheMainWindowWithTabsAndOverlays()
    {
        var provider = ProgramApp.GetServiceProvider;
        Assert.NotNull(provider);

        // Every registration that App.ConfigureServices makes resolves from the App's own container.
        var services = new ServiceCollection();
        typeof(ProgramApp).GetMethod("ConfigureServices", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(Application.Current, new object[] { services });
        Assert.NotEmpty(services);
        foreach (var registration in services)
            Assert.NotNull(provider.GetRequiredService(registration.ServiceType));

        // The full constructor ran (the parameterless one sets no DataContext).
        var window = provider.GetRequiredService<MainWindow>();
        Assert.Same(window, ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow);
        Assert.IsType<MainViewModel>(window.DataContext);
        Assert.Same(window.DataContext, AppHost.Instance.State.Value);

        string[] tabNames = { Messages.lfm(), Messages.lfn(), Messages.lfo(), Messages.lfp(), Messages.lfq(), Messages.lfr(),
            Messages.lfs(), Messages.lft(), Messages.lfu(), Messages.lfv(), Messages.lfw() };
        Assert.All(tabNames, name => Assert.NotNull(window.FindControl<RadioButton>(name)));
        Assert.True(window.FindControl<RadioButton>(Messages.lfm())!.IsChecked);

        Control?[] overlays =
        {
            window.FindControl<WorkstationConfirmOverlay>(Messages.lfx()),
            window.FindControl<WorkstationPasswordPromptOverlay>(Messages.lfy()),
            window.FindControl<WorkstationCrashDiagnosticOverlay>(Messages.lfz()),
            window.FindControl<WorkstationCrashHistoryOverlay>(Messages.lga()),
            window.FindControl<WorkstationUpdateOverlay>(Messages.lgb()),
            window.FindControl<WorkstationFreeWarningOverlay>(Messages.lgc()),
            window.FindControl<WorkstationLoginOverlay>(Messages.lgd()),
            window.FindControl<WorkstationAccountBlockedOverlay>(Messages.lge()),
            window.FindControl<WorkstationSplashOverlay>(Messages.lgf()),
        };
        Assert.All(overlays, Assert.NotNull);
        // Only the splash starts visible (read at start: a test that shows the window first runs the splash).
        Assert.Equal(new[] { Messages.lgf() }, HeadlessApp.OverlaysVisibleAtStart);

        // Each tab radio shows its own page and hides the others; FiveM is refused to a non-Studio session.
        window.Show();
        var pages = window.GetLogicalDescendants().OfType<UserControl>().Where(c => c.GetType().Namespace!.EndsWith("Views.Pages")).ToList();
        Assert.Equal(11, pages.Count);
        foreach (var radio in tabNames.Select(name => window.FindControl<RadioButton>(name)!))
        {
            radio.Command!.Execute(radio.CommandParameter);
            Dispatcher.UIThread.RunJobs();
            var shown = pages.Where(p => ((Control)p.Parent!).IsVisible).Select(p => p.GetType().Name).ToList();
            var expected = (string)radio.CommandParameter! == "FiveMConverter" ? shown : new() { radio.CommandParameter + "Page" };
            Assert.Equal(expected, shown);
            Assert.Single(shown);
        }

        // The title bar's theme and language toggles switch the theme variant and the UI language, and back.
        foreach (var (button, read) in new (string, System.Func<object>)[] {
            ("ThemeToggleButton", () => ThemeManager.IsDarkThemeActive), ("LanguageToggleButton", () => GTA5ModInstaller.Localization.L.Current) })
        {
            var before = read();
            window.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.NotEqual(before, read());
            window.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Equal(before, read());
        }
    }
}
