using System.Collections.Generic;
using System.Linq;
using App.Installer;
using App.Notifications;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.LogicalTree;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Bindings;
using GTA5ModInstaller.Avalonia.Views.Pages;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.ViewModels;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(GTA5ModInstaller.Tests.HeadlessTestApp))]

namespace GTA5ModInstaller.Tests;

/// <summary>Test-only application for the headless view tests: Fluent theme, no services.</summary>
public class HeadlessTestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<HeadlessTestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// Runs after the parallel tests: once the headless UI thread exists, AppLogger posts entries
/// written on other threads to it instead of adding them at once.
/// </summary>
[CollectionDefinition(nameof(PageViewsTests), DisableParallelization = true)]
public class PageViewsCollection { }

/// <summary>The eleven page views, each shown in a window with its view model built as the App builds it.</summary>
[Collection(nameof(PageViewsTests))]
public class PageViewsTests
{
    /// <summary>Collects binding messages that name a property the data context does not have.</summary>
    private sealed class BindingErrorSink : ILogSink
    {
        public readonly List<string> Errors = new();
        public bool IsEnabled(LogEventLevel level, string area) => area == LogArea.Binding && level >= LogEventLevel.Warning;
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Log(level, area, source, messageTemplate, System.Array.Empty<object?>());
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
        {
            var text = string.Join(" | ", propertyValues.Select(v => v?.ToString()));
            if (text.Contains("Could not find a matching property accessor")) Errors.Add($"{source}: {text}");
        }
    }

    /// <summary>Puts one item in each list a page shows (and opens its panels), so the item templates are made too.</summary>
    private static void Fill(object viewModel)
    {
        switch (viewModel)
        {
            case CoreModsViewModel coreMods:
                coreMods.CoreMods.Add(new CoreModItem());
                break;
            case ReplaceModViewModel replace:
                replace.Mods.Add(new DownloadModItem());
                break;
            case OivInstallerViewModel oiv:
                oiv.Candidates.Add(new OivCandidateItem());
                oiv.InstallLogs.Add("log");
                break;
            case HistoryViewModel history:
                history.FilteredHistoryItems.Add(new ModHistoryItem());
                history.InspectedMod = history.FilteredHistoryItems[0];
                break;
            case HandlingEditorViewModel handling:
                handling.HasLoadedFile = true;
                handling.InstalledAddons.Add(new SupportInfo());
                handling.VehicleList.Add(new HandlingItemModel());
                handling.SelectedVehicle = handling.VehicleList[0];
                break;
            case AddonManagerViewModel addons:
                var vehicle = new VehicleModItem();
                var map = new MapModItem();
                foreach (var list in new[] { addons.CurrentStagedVehicles, addons.StagedAddons, addons.StagedReplaces, addons.InstalledVehicles }) list.Add(vehicle);
                foreach (var list in new[] { addons.StagedMaps, addons.StagedAddonMaps, addons.StagedMenyooMaps, addons.StagedYmapMaps, addons.InstalledMaps }) list.Add(map);
                addons.StagedPeds.Add(new PedModItem());
                addons.InstalledPeds.Add(addons.StagedPeds[0]);
                addons.StagedWeapons.Add(new WeaponModItem());
                addons.InstalledWeapons.Add(addons.StagedWeapons[0]);
                addons.FilteredInstalledScripts.Add(new ModHistoryItem());
                addons.IsBatchAddonModalOpen = addons.IsBatchReplaceModalOpen = addons.IsBatchPedModalOpen = addons.IsBatchMapModalOpen = true;
                addons.IsBatchAddonMapModalOpen = addons.IsBatchMenyooMapModalOpen = addons.IsBatchYmapMapModalOpen = addons.IsBatchWeaponModalOpen = true;
                break;
            case MainViewModel main:
                main.LogMessages.Add(new LogEntry());
                break;
        }
    }

    [AvaloniaFact]
    public void EveryPageLoadsWithItsViewModelAndBindsItsCommands()
    {
        using var game = new TestGame();
        var logger = new AppLogger();
        IAuthService auth = new LicenseManager(logger, new LicenseClient(logger));
        auth.ClearCachedCredentials();
        var locator = new InstallScanner(logger);
        locator.SelectedInstall = locator.GetInstallInfo(game.Path);
        var dlc = new DlcListManager(logger);
        var backup = new BackupManager(logger);
        var history = new ModManager(logger, backup, dlc);
        var sync = new RpfArchiveSync(logger);
        var gen9 = new Gen9ConversionService(logger);
        var dialogs = new DialogService();
        var doctor = new GameDoctor(logger);
        var launcher = new GameLauncher(logger);

        var dashboard = new DashboardViewModel(doctor, new DelayHelper(logger), locator, launcher, auth, logger, dialogs, new FileWatcher(logger));
        var coreMods = new CoreModsViewModel(new ModInstallService(logger, backup, history, sync), locator, logger);
        var gameconfig = new GameconfigViewModel(new GameConfigService(sync, backup, history, logger), locator, auth, logger, dialogs);
        var handling = new HandlingEditorViewModel(new HandlingFileService(logger), locator, logger, auth, dialogs);
        var addons = new AddonManagerViewModel(
            new VehicleModInstaller(logger, sync, dlc, history, gen9, locator),
            new PedModInstaller(logger, sync, dlc, history, gen9),
            new MapModInstaller(logger, sync, dlc, history, gen9),
            new WeaponModManager(logger, sync, dlc, history, gen9),
            new ScriptModInstaller(logger, history),
            history, locator, logger, auth);
        var replace = new ReplaceModViewModel(new FileDownloader(logger), logger);
        var fiveM = new FiveMConverterViewModel(new FiveMConverter(logger), new FiveMConverter2(logger), logger, dialogs, null, auth);
        var oiv = new OivInstallerViewModel(new OivInstallService(logger, history, gen9), locator, logger);
        var historyVm = new HistoryViewModel(history, locator, logger, auth);
        var settings = new SettingsViewModel(auth, logger, new UpdateChecker(logger), dialogs);
        var main = new MainViewModel(locator, doctor, launcher, logger, auth, dlc, dialogs, gen9,
            dashboard, coreMods, gameconfig, addons, replace, fiveM, oiv, historyVm, settings, handling);

        var pages = new (UserControl Page, object ViewModel, string? Named)[]
        {
            (new DashboardPage(), dashboard, null),
            (new CoreModsPage(), coreMods, null),
            (new AddonManagerPage(), addons, "UnifiedVehicleDropZone"),
            (new OivInstallerPage(), oiv, "PackageIconImage"),
            (new ReplaceModPage(), replace, null),
            (new FiveMConverterPage(), fiveM, "StoryDropZoneBorder"),
            (new GameconfigPage(), gameconfig, null),
            (new HandlingEditorPage(), handling, null),
            (new HistoryPage(), historyVm, null),
            (new ConsoleLogPage(), main, "LogScrollViewer"),
            (new SettingsPage(), settings, "BtnLangEn"),
        };

        var sink = new BindingErrorSink();
        Logger.Sink = sink;
        foreach (var (page, viewModel, named) in pages)
        {
            var window = new Window { Content = page };
            page.DataContext = viewModel;
            window.Show();
            Dispatcher.UIThread.RunJobs();

            Fill(viewModel);
            Dispatcher.UIThread.RunJobs();

            Assert.True(page.IsLoaded, page.GetType().Name);
            if (named != null) Assert.NotNull(page.FindControl<Control>(named));
            // Every button but the check boxes and Settings' Btn… buttons (click handlers) runs a command.
            var commandButtons = page.GetLogicalDescendants().OfType<Button>()
                .Where(b => b is not ToggleButton && b.Name?.StartsWith("Btn") != true).ToList();
            Assert.NotEmpty(commandButtons);
            Assert.All(commandButtons, b => Assert.True(b.Command != null, $"{page.GetType().Name}: '{b.Content}' has no command"));
            if (page is ReplaceModPage)
            {
                // The item's right-click menu: its Edit entry opens the edit form for that mod.
                var item = page.GetLogicalDescendants().OfType<Border>().First(b => b.ContextMenu != null);
                item.ContextMenu!.Open(item);
                Dispatcher.UIThread.RunJobs();
                var edit = item.ContextMenu.Items.OfType<MenuItem>().First();
                edit.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                Assert.True(replace.IsEditModalOpen);
                Assert.Same(replace.Mods[0], replace.EditingMod);
            }
            window.Close();
        }
        Logger.Sink = null;
        Assert.Empty(sink.Errors);
    }
}
