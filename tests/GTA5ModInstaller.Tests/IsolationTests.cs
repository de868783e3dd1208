using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Mod isolation through the App's DashboardViewModel. With no vanilla
/// file list beside the program, only the built-in mod folder and file names move; the test's
/// mod folder and file carry two of those hidden names (Messages.kqg(), Messages.kqt()).
/// </summary>
[Collection(nameof(PageViewsTests))]
public class IsolationTests
{
    [AvaloniaFact]
    public async Task ModsAreMovedAsideAndBackWhileGameFilesStay()
    {
        using var game = new TestGame();
        var vm = AppServices.Get<DashboardViewModel>();
        // The dashboard prefers its CurrentGame to the locator's selection.
        vm.CurrentGame = AppServices.Select(game);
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
