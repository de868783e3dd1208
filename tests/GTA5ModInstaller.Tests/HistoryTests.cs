using System;
using System.IO;
using System.Threading.Tasks;
using App.Installer;
using App.Notifications;
using BindingMetadata;
using Bindings;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>History, uninstall and reset to vanilla (jobs 27, 28) through HistoryViewModel joined as the App joins it.</summary>
public class HistoryTests
{
    private readonly AppLogger _logger = new();

    private (HistoryViewModel Vm, ModManager Store, InstallScanner Locator) Build(TestGame game)
    {
        IAuthService auth = new LicenseManager(_logger, new LicenseClient(_logger));
        auth.ClearCachedCredentials();
        var locator = new InstallScanner(_logger);
        locator.SelectedInstall = locator.GetInstallInfo(game.Path);
        var store = new ModManager(_logger, new BackupManager(_logger), new DlcListManager(_logger));
        return (new HistoryViewModel(store, locator, _logger, auth), store, locator);
    }

    [Fact]
    public async Task InstalledScriptIsListedOnceAndUninstallingRemovesItsFileAndRecord()
    {
        using var game = new TestGame();
        var (vm, store, locator) = Build(game);
        string source = Path.Combine(game.Path, "Trainer.dll");
        File.WriteAllText(source, "x");
        var item = new ScriptModItem { Name = "Trainer", TargetSubfolder = "scripts", FilePaths = { source } };
        try
        {
            Assert.True(await new ScriptModInstaller(_logger, store).InstallScriptModAsync(locator.SelectedInstall, item));
        }
        finally
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, Messages.ndy()));
        }

        await vm.RefreshHistoryCommand.ExecuteAsync(null);
        var listed = Assert.Single(vm.FilteredHistoryItems);
        Assert.Equal(ModType.Script, listed.ModType);
        await vm.UninstallModItemCommand.ExecuteAsync(listed);

        Assert.False(File.Exists(Path.Combine(game.Path, "scripts", "Trainer.dll")));
        Assert.Empty(await store.LoadHistoryAsync(game.Path));
        Assert.Empty(vm.HistoryItems);
    }

    [Fact]
    public async Task UnrecordedPackFolderIsListedAsAddonAndUninstallingUnregistersIt()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var (vm, _, _) = Build(game);
        Assert.True(await new DlcListManager(_logger).DisableDlcAsync(game.Path, "mycar"));
        string pack = Directory.CreateDirectory(Path.Combine(game.Path, "mods", "update", "x64", "dlcpacks", "mycar")).FullName;
        File.WriteAllText(Path.Combine(pack, "dlc.rpf"), "x");

        await vm.RefreshHistoryCommand.ExecuteAsync(null);
        var listed = Assert.Single(vm.HistoryItems);
        Assert.Equal(ModType.AddonDlc, listed.ModType);
        await vm.UninstallModItemCommand.ExecuteAsync(listed);

        Assert.False(Directory.Exists(pack));
        Assert.DoesNotContain("mycar", TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml"));
    }

    [Fact]
    public async Task ResetToVanillaIsRefusedToAFreeSession()
    {
        using var game = new TestGame();
        var (vm, _, _) = Build(game);
        string script = Directory.CreateDirectory(Path.Combine(game.Path, "scripts")).FullName;
        File.WriteAllText(Path.Combine(script, "Trainer.dll"), "x");

        // Both gates refuse with a Windows message box; off Windows that call throws instead of showing.
        Record.Exception(() => vm.OpenResetModalCommand.Execute(null));
        Assert.False(vm.IsResetModalOpen);
        vm.IsResetAcknowledged = true;
        vm.ResetConfirmText = "RESET";
        await Record.ExceptionAsync(() => vm.ConfirmAndExecuteResetCommand.ExecuteAsync(null));

        Assert.True(File.Exists(Path.Combine(script, "Trainer.dll")));
        Assert.NotEqual(3, vm.ResetStep);
    }
}
