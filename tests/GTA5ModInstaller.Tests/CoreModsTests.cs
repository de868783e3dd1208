/*
 * Adds custom core mod components, either through the shared ICoreModService or through the
 * CoreModsViewModel's add command. Each one is installed with InstallSelectedCommand, and the test
 * checks where its file lands: the game root, common/data inside x64/data.rpf, or the scripts
 * folder. Every added component's id is kept so that Dispose can delete the directory of that id,
 * and Dispose also deletes a file beside the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Core mods through the App's CoreModsViewModel. The add form's file list
/// is filled only by the file dialog, so the component is added through the two service calls its
/// confirm command makes (AddCoreModAsync, SaveCoreModsAsync); the scripts-destination test, whose fault
/// lies in that command, fills the list as the dialog does and runs the command itself.
/// </summary>
[Collection(nameof(PageViewsTests))]
public class CoreModsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this list holds only the ids added by the
    /// current test.
    /// </summary>
    private readonly List<string> _added = new();

    /// <summary>
    /// Selects the game, writes a one-line file under drop, and registers it as a component with
    /// the given destination and rpfPath and with common/data as its inner folder. The list is
    /// saved, the view model is reloaded, and only that component is installed. Returns the view
    /// model and its loaded item for later commands.
    /// </summary>
    private async Task<(CoreModsViewModel Vm, CoreModItem Mod)> AddAndLoad(TestGame game, ModDestinationType destination, string rpfPath, string fileName)
    {
        AppServices.Select(game);
        var service = AppServices.Get<ICoreModService>();
        string file = Path.Combine(game.Path, "drop", fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "preset");
        var added = await service.AddCoreModAsync("Sharp Preset", "", "Custom", destination, "", rpfPath, "common/data", new List<string> { file });
        // The id is recorded right after the add, so Dispose still cleans up if a later step
        // throws.
        _added.Add(added.Id);
        await service.SaveCoreModsAsync(new List<CoreModItem> { added });

        var vm = AppServices.Get<CoreModsViewModel>();
        // The component is looked up in CoreMods after InitializeAsync, so the saved list is
        // expected to be reloaded into the view model.
        await vm.InitializeAsync();
        var mod = vm.CoreMods.Single(m => m.Id == added.Id);
        mod.IsSelected = true;
        await vm.InstallSelectedCommand.ExecuteAsync(null);
        return (vm, mod);
    }

    [AvaloniaFact]
    public async Task CustomComponentIsCopiedIntoTheGameRootAndRemovedAgain()
    {
        using var game = new TestGame();
        var (vm, mod) = await AddAndLoad(game, ModDestinationType.GameRoot, "", "SharpPreset.ini");

        Assert.Equal("preset", File.ReadAllText(Path.Combine(game.Path, "SharpPreset.ini")));
        Assert.True(mod.IsInstalledInGame);
        // The history entry lists the installed file by its path relative to the game root.
        Assert.Equal(new[] { "SharpPreset.ini" }, (await AppServices.Get<IModHistoryStore>().LoadHistoryAsync(game.Path)).Single().InstalledFiles);

        // Removal runs on the same item and must delete the file and clear IsInstalledInGame.
        await vm.RemoveFromGameCommand.ExecuteAsync(mod);
        Assert.False(File.Exists(Path.Combine(game.Path, "SharpPreset.ini")));
        Assert.False(mod.IsInstalledInGame);
    }

    [AvaloniaFact]
    public async Task ComponentForInsideAnArchiveIsWrittenIntoTheDefaultDataArchive()
    {
        using var game = new TestGame();
        // The component's rpfPath is empty, and the test expects the open x64/data.rpf created
        // here to receive the file.
        RpfFile.CreateNew(Directory.CreateDirectory(Path.Combine(game.Path, "x64")).FullName, "data.rpf", RpfEncryption.OPEN);

        await AddAndLoad(game, ModDestinationType.InsideRpf, "", "carcols.meta");

        Assert.Equal("preset", TestGame.ReadEntry(Path.Combine(game.Path, "x64", "data.rpf"), "common/data/carcols.meta"));
    }

    [AvaloniaFact]
    public async Task ScriptsDestinationComponentIsCopiedIntoTheScriptsFolder()
    {
        using var game = new TestGame();
        AppServices.Select(game);
        string file = Path.Combine(game.Path, "drop", "SharpTrainer.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "preset");
        var vm = AppServices.Get<CoreModsViewModel>();
        await vm.InitializeAsync();
        vm.OpenAddComponentModalCommand.Execute(null);
        vm.NewComponentName = "Sharp Trainer";
        // The destination index is set to the enum's integer value, so the form's index order is
        // taken to match ModDestinationType.
        vm.NewComponentDestTypeIndex = (int)ModDestinationType.ScriptsFolder;
        // As the file dialog fills the form's file list.
        ((List<string>)typeof(CoreModsViewModel).GetField("_newComponentFiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm)).Add(file);
        await vm.ConfirmAddCustomComponentCommand.ExecuteAsync(null);
        // The newly confirmed component is taken to be the last item in CoreMods.
        var mod = vm.CoreMods.Last();
        _added.Add(mod.Id);

        mod.IsSelected = true;
        await vm.InstallSelectedCommand.ExecuteAsync(null);
        Assert.Equal("preset", File.ReadAllText(Path.Combine(game.Path, "scripts", "SharpTrainer.ini")));
    }

    public void Dispose()
    {
        File.Delete(Path.Combine(AppContext.BaseDirectory, Messages.mcv()));
        foreach (var id in _added)
            Directory.Delete(Path.Combine(AppContext.BaseDirectory, Messages.mcw(), id), true);
    }
}
