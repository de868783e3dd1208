/*
 * Renders each of the eleven page views headlessly in its own window, with its view model taken
 * from the App's container, and checks three things for each page. It checks that the page loads,
 * that any expected named control exists, and that every plain button is bound to a command. A log
 * sink is installed for the whole run and collects binding messages about missing properties; the
 * run passes only if none were logged. Fill puts one item in each list of a view model after the
 * window is shown, so item templates and modals are built and their bindings are checked too.
 */
using System.Collections.Generic;
using System.Linq;
using App.Notifications;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using GTA5ModInstaller.Avalonia.Views.Pages;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ProgramApp = GTA5ModInstaller.Avalonia.App;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Every test uses the App's one shared container, whose singletons keep their state between
/// tests, so they run here one at a time.
/// </summary>
[CollectionDefinition(nameof(PageViewsTests), DisableParallelization = true)]
public class PageViewsCollection : ICollectionFixture<AppServices.SessionRemovedAtTheEnd> { }

/// <summary>The eleven page views, each shown in a window with its view model from the App's own container.</summary>
[Collection(nameof(PageViewsTests))]
public class PageViewsTests
{
    /// <summary>Collects binding messages that name a property the data context does not have.</summary>
    private sealed class BindingErrorSink : ILogSink
    {
        /// <summary>
        /// Filled by Log and asserted empty once every page has been shown.
        /// </summary>
        public readonly List<string> Errors = new();
        /// <summary>
        /// Only binding messages of Warning level or above reach Log; messages from all other areas
        /// are dropped here.
        /// </summary>
        public bool IsEnabled(LogEventLevel level, string area) => area == LogArea.Binding && level >= LogEventLevel.Warning;
        /// <summary>
        /// The overload without values passes an empty array, so the joined text is empty and
        /// nothing is ever recorded from it.
        /// </summary>
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Log(level, area, source, messageTemplate, System.Array.Empty<object?>());
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
        {
            // The match is looked for in the joined property values, not in the message template;
            // null values join as empty text.
            var text = string.Join(" | ", propertyValues.Select(v => v?.ToString()));
            // Only missing-accessor messages count, so other binding warnings do not fail the
            // test.
            if (text.Contains("Could not find a matching property accessor")) Errors.Add($"{source}: {text}");
        }
    }

    /// <summary>Puts one item in each list a page shows (and opens its panels), so the item templates are made too.</summary>
    private static void Fill(object viewModel)
    {
        // View models without a case, such as the dashboard, FiveM, gameconfig and settings ones,
        // are left as they are.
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
                // Setting the inspected mod makes the history detail panel render its bindings as
                // well.
                history.InspectedMod = history.FilteredHistoryItems[0];
                break;
            case HandlingEditorViewModel handling:
                // The file flag is set first, so the part of the page shown for a loaded file is
                // part of the check.
                handling.HasLoadedFile = true;
                handling.InstalledAddons.Add(new SupportInfo());
                handling.VehicleList.Add(new HandlingItemModel());
                handling.SelectedVehicle = handling.VehicleList[0];
                break;
            case AddonManagerViewModel addons:
                var vehicle = new VehicleModItem();
                var map = new MapModItem();
                // One vehicle instance is shared by all four lists; the templates only read it.
                foreach (var list in new[] { addons.CurrentStagedVehicles, addons.StagedAddons, addons.StagedReplaces, addons.InstalledVehicles }) list.Add(vehicle);
                foreach (var list in new[] { addons.StagedMaps, addons.StagedAddonMaps, addons.StagedMenyooMaps, addons.StagedYmapMaps, addons.InstalledMaps }) list.Add(map);
                addons.StagedPeds.Add(new PedModItem());
                addons.InstalledPeds.Add(addons.StagedPeds[0]);
                addons.StagedWeapons.Add(new WeaponModItem());
                addons.InstalledWeapons.Add(addons.StagedWeapons[0]);
                addons.FilteredInstalledScripts.Add(new ModHistoryItem());
                // Every batch modal is opened, so each modal's content is built and its bindings
                // resolve.
                addons.IsBatchAddonModalOpen = addons.IsBatchReplaceModalOpen = addons.IsBatchPedModalOpen = addons.IsBatchMapModalOpen = true;
                addons.IsBatchAddonMapModalOpen = addons.IsBatchMenyooMapModalOpen = addons.IsBatchYmapMapModalOpen = addons.IsBatchWeaponModalOpen = true;
                break;
            case MainViewModel main:
                main.LogMessages.Add(new LogEntry());
                break;
        }
    }

    /// <summary>
    /// Runs on Avalonia's headless UI thread, so controls can be created and shown without a
    /// display.
    /// </summary>
    [AvaloniaFact]
    public void EveryPageLoadsWithItsViewModelAndBindsItsCommands()
    {
        // Disposing the game at the end of the test deletes its temporary folder.
        using var game = new TestGame();
        var services = ProgramApp.GetServiceProvider;
        T Get<T>() where T : notnull => services.GetRequiredService<T>();
        // A Free session is set up and the made game folder is selected before any view model is
        // fetched from the container.
        AppServices.FreeSession();
        AppServices.Select(game);
        var (dashboard, coreMods, addons, oiv, replace) = (Get<DashboardViewModel>(), Get<CoreModsViewModel>(), Get<AddonManagerViewModel>(), Get<OivInstallerViewModel>(), Get<ReplaceModViewModel>());
        var (fiveM, gameconfig, handling, historyVm, main, settings) = (Get<FiveMConverterViewModel>(), Get<GameconfigViewModel>(), Get<HandlingEditorViewModel>(), Get<HistoryViewModel>(), Get<MainViewModel>(), Get<SettingsViewModel>());

        // Named is the control name FindControl must find on that page; null skips that check.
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
        // Logger.Sink is process-wide, so the sink is set before any window is shown and captures
        // bindings made during loading.
        Logger.Sink = sink;
        foreach (var (page, viewModel, named) in pages)
        {
            // Set on the page itself, so its bindings resolve against its own view model rather
            // than the window's inherited one.
            page.DataContext = viewModel;
            // The main window's own data context, which a page reaches through $parent[Window].
            var window = new Window { DataContext = main, Content = page };
            window.Show();
            // Processes the queued dispatcher work, so layout runs and the page raises Loaded
            // before the asserts.
            Dispatcher.UIThread.RunJobs();

            // Filled after the page is shown, so the collection changes build item templates in
            // the live tree; the second RunJobs lets that finish.
            Fill(viewModel);
            Dispatcher.UIThread.RunJobs();

            Assert.True(page.IsLoaded, page.GetType().Name);
            if (named != null) Assert.NotNull(page.FindControl<Control>(named));
            // Every button but the check boxes and Settings' Btn… buttons (click handlers) runs a command.
            var commandButtons = page.GetLogicalDescendants().OfType<Button>()
                .Where(b => b is not ToggleButton && b.Name?.StartsWith("Btn") != true).ToList();
            // Each page must have at least one command button, so the check below can never pass
            // on an empty list.
            Assert.NotEmpty(commandButtons);
            Assert.All(commandButtons, b => Assert.True(b.Command != null, $"{page.GetType().Name}: '{b.Content}' has no command"));
            // Fill put one mod in the list, so its item Border with a context menu exists; First
            // throws if none was built.
            if (page is ReplaceModPage)
            {
                // The item's right-click menu: its Edit entry opens the edit form for that mod.
                var item = page.GetLogicalDescendants().OfType<Border>().First(b => b.ContextMenu != null);
                // Opening the menu realizes its items before the first MenuItem is taken and
                // clicked.
                item.ContextMenu!.Open(item);
                Dispatcher.UIThread.RunJobs();
                var edit = item.ContextMenu.Items.OfType<MenuItem>().First();
                edit.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                Assert.True(replace.IsEditModalOpen);
                Assert.Same(replace.Mods[0], replace.EditingMod);
            }
            // Each window is closed before the next page is shown.
            window.Close();
        }
        // The sink is removed before the check, so later logging does not go into this list.
        Logger.Sink = null;
        Assert.Empty(sink.Errors);
    }
}
