/*
 * Exercises the history view model against a temporary game folder. Each test resets the session
 * and selects the game, resolves services from AppServices, and installs or plants mod files. It
 * then refreshes or uninstalls through the view model's commands and checks the files on disk, the
 * stored history and the listed items. Record files written beside the test binaries are shared
 * between tests, so each test deletes them in a finally block. Sharing the PageViewsTests
 * collection keeps xUnit from running these tests in parallel with that class.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using Bindings;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>History, uninstall and reset to vanilla through the App's HistoryViewModel.</summary>
[Collection(nameof(PageViewsTests))]
public class HistoryTests
{
    private static HistoryViewModel Build(TestGame game)
    {
        // The session is freed before the game is selected, so the view model resolved afterwards
        // belongs to this game in a free session.
        AppServices.FreeSession();
        AppServices.Select(game);
        return AppServices.Get<HistoryViewModel>();
    }

    [AvaloniaFact]
    public async Task InstalledScriptIsListedOnceAndUninstallingRemovesItsFileAndRecord()
    {
        using var game = new TestGame();
        var vm = Build(game);
        string source = Path.Combine(game.Path, "Trainer.dll");
        // The source sits in the game root, and the assertion after uninstall looks for the copy
        // under the scripts subfolder.
        File.WriteAllText(source, "x");
        var item = new ScriptModItem { Name = "Trainer", TargetSubfolder = "scripts", FilePaths = { source } };
        try
        {
            Assert.True(await AppServices.Get<IScriptModService>().InstallScriptModAsync(AppServices.Get<IGameLocator>().SelectedInstall, item));
        }
        finally
        {
            // The install writes this record file next to the test binaries; deleting it in
            // finally keeps it out of later tests even when the assertion throws.
            File.Delete(Path.Combine(AppContext.BaseDirectory, Messages.ndy()));
        }

        await vm.RefreshHistoryCommand.ExecuteAsync(null);
        // Assert.Single proves the installed script is listed exactly once.
        var listed = Assert.Single(vm.FilteredHistoryItems);
        Assert.Equal(ModType.Script, listed.ModType);
        await vm.UninstallModItemCommand.ExecuteAsync(listed);

        Assert.False(File.Exists(Path.Combine(game.Path, "scripts", "Trainer.dll")));
        // The uninstall must clear both the persisted history for this game path and the view
        // model's in-memory list.
        Assert.Empty(await AppServices.Get<IModHistoryStore>().LoadHistoryAsync(game.Path));
        Assert.Empty(vm.HistoryItems);
    }

    [AvaloniaFact]
    public async Task AnUnreadableScriptRecordFileIsNotOverwrittenByAnInstall()
    {
        using var game = new TestGame();
        Build(game);
        string source = Path.Combine(game.Path, "Trainer.dll");
        File.WriteAllText(source, "x");
        string records = Path.Combine(AppContext.BaseDirectory, Messages.ndy());
        // Truncated JSON makes the record file unreadable, so the install must return false and
        // leave the text exactly as written.
        File.WriteAllText(records, "[{\"Name\":");
        try
        {
            var item = new ScriptModItem { Name = "Trainer", TargetSubfolder = "scripts", FilePaths = { source } };
            Assert.False(await AppServices.Get<IScriptModService>().InstallScriptModAsync(AppServices.Get<IGameLocator>().SelectedInstall, item));
            Assert.Equal("[{\"Name\":", File.ReadAllText(records));
        }
        finally
        {
            File.Delete(records);
        }
    }

    [AvaloniaFact]
    public async Task AnUnreadableHistoryFileIsNotOverwrittenByAnInstallOrAnUninstall()
    {
        using var game = new TestGame();
        var vm = Build(game);
        string source = Path.Combine(game.Path, "Trainer.dll");
        File.WriteAllText(source, "x");
        string history = Path.Combine(game.Path, "history.json");
        // The game's history.json is truncated JSON, yet the install still returns true. The file
        // must survive both the install and the later uninstall unchanged.
        File.WriteAllText(history, "[{\"ModName\":");
        var item = new ScriptModItem { Name = "Trainer", TargetSubfolder = "scripts", FilePaths = { source } };
        try
        {
            Assert.True(await AppServices.Get<IScriptModService>().InstallScriptModAsync(AppServices.Get<IGameLocator>().SelectedInstall, item));
        }
        finally
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, Messages.ndy()));
        }
        Assert.Equal("[{\"ModName\":", File.ReadAllText(history));

        // This item is built by hand with a relative installed path because the history file
        // cannot be read back.
        await vm.UninstallModItemCommand.ExecuteAsync(new ModHistoryItem { Id = "Script: Trainer.dll", ModName = "Trainer", ModType = ModType.Script, InstalledFiles = { Path.Combine("scripts", "Trainer.dll") } });
        Assert.Equal("[{\"ModName\":", File.ReadAllText(history));
    }

    [AvaloniaFact]
    public async Task UnrecordedPackFolderIsListedAsAddonAndUninstallingUnregistersIt()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var vm = Build(game);
        // Registering "mycar" in dlclist.xml without an install record means the refresh must
        // discover the pack folder on its own and list it as AddonDlc.
        Assert.True(await AppServices.Get<IDlcListService>().AddDlcListEntryAsync(game.Path, "mycar"));
        string pack = Directory.CreateDirectory(Path.Combine(game.Path, "mods", "update", "x64", "dlcpacks", "mycar")).FullName;
        File.WriteAllText(Path.Combine(pack, "dlc.rpf"), "x");

        await vm.RefreshHistoryCommand.ExecuteAsync(null);
        var listed = Assert.Single(vm.HistoryItems);
        Assert.Equal(ModType.AddonDlc, listed.ModType);
        await vm.UninstallModItemCommand.ExecuteAsync(listed);

        Assert.False(Directory.Exists(pack));
        // The uninstall must remove the entry from the dlclist.xml stored inside the mods archive,
        // as well as delete the folder.
        Assert.DoesNotContain("mycar", TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml"));
    }

    [AvaloniaFact]
    public async Task UninstallingAnAddonVehicleRecordWithoutASpawnNameLeavesTheOtherPacks()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var vm = Build(game);
        string other = Directory.CreateDirectory(Path.Combine(game.Path, "mods", "update", "x64", "dlcpacks", "othercar")).FullName;
        File.WriteAllText(Path.Combine(other, "dlc.rpf"), "x");
        string records = Path.Combine(AppContext.BaseDirectory, "installed_vehicles.json");
        // This addon vehicle record has an empty SpawnName. Uninstalling it must not touch the
        // unrelated othercar pack.
        File.WriteAllText(records, Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new VehicleModItem { Name = "My Car", SpawnName = "", InstallMode = VehicleInstallMode.Addon } }));
        try
        {
            await vm.RefreshHistoryCommand.ExecuteAsync(null);
            await vm.UninstallModItemCommand.ExecuteAsync(Assert.Single(vm.HistoryItems, h => h.ModName == "My Car"));
        }
        finally
        {
            File.Delete(records);
        }

        Assert.True(File.Exists(Path.Combine(other, "dlc.rpf")));
    }

    [AvaloniaFact]
    public async Task ResetToVanillaIsRefusedToAFreeSession()
    {
        using var game = new TestGame();
        var vm = Build(game);
        string script = Directory.CreateDirectory(Path.Combine(game.Path, "scripts")).FullName;
        File.WriteAllText(Path.Combine(script, "Trainer.dll"), "x");

        // Both gates refuse with a message box (off Windows the user32 stand-in writes it to standard error).
        vm.OpenResetModalCommand.Execute(null);
        // The first gate refuses to open the modal at all.
        Assert.False(vm.IsResetModalOpen);
        // Meeting the acknowledgement and "RESET" confirmation means only the session check is
        // left to refuse the reset.
        vm.IsResetAcknowledged = true;
        vm.ResetConfirmText = "RESET";
        await vm.ConfirmAndExecuteResetCommand.ExecuteAsync(null);

        Assert.True(File.Exists(Path.Combine(script, "Trainer.dll")));
        // The surviving script and a ResetStep other than 3 both show that the reset never ran.
        Assert.NotEqual(3, vm.ResetStep);
    }
}
