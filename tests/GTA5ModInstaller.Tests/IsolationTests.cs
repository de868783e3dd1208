using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using BindingMetadata;
using Bindings;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Mod isolation (job 8) through DashboardViewModel joined as the App joins it. With no vanilla
/// file list beside the program, only the built-in mod folder and file names move; the test's
/// mod folder and file carry two of those hidden names (Messages.kqg(), Messages.kqt()).
/// </summary>
public class IsolationTests
{
    [Fact]
    public async Task ModsAreMovedAsideAndBackWhileGameFilesStay()
    {
        using var game = new TestGame();
        var logger = new AppLogger();
        IAuthService auth = new LicenseManager(logger, new LicenseClient(logger));
        auth.ClearCachedCredentials();
        var locator = new InstallScanner(logger);
        locator.SelectedInstall = locator.GetInstallInfo(game.Path);
        var vm = new DashboardViewModel(new GameDoctor(logger), new DelayHelper(logger), locator, new GameLauncher(logger),
            auth, logger, new DialogService(), new FileWatcher(logger));
        string modFolder = Directory.CreateDirectory(Path.Combine(game.Path, Messages.kqg())).FullName;
        File.WriteAllText(Path.Combine(modFolder, "Trainer.dll"), "x");
        File.WriteAllText(Path.Combine(game.Path, Messages.kqt()), "hook");
        string isolated = IsolationFiles.GetIsolationFolder(game.Path);

        await vm.ToggleModIsolationCommand.ExecuteAsync(null);

        Assert.True(vm.IsModsIsolated);
        Assert.False(Directory.Exists(modFolder));
        Assert.False(File.Exists(Path.Combine(game.Path, Messages.kqt())));
        Assert.True(File.Exists(Path.Combine(isolated, Messages.kqg(), "Trainer.dll")));
        Assert.True(File.Exists(game.GameArchive));
        Assert.True(File.Exists(Path.Combine(game.Path, "GTA5.exe")));

        await vm.ToggleModIsolationCommand.ExecuteAsync(null);

        Assert.False(vm.IsModsIsolated);
        Assert.Equal("x", File.ReadAllText(Path.Combine(modFolder, "Trainer.dll")));
        Assert.Equal("hook", File.ReadAllText(Path.Combine(game.Path, Messages.kqt())));
        Assert.False(Directory.Exists(isolated));
    }
}
