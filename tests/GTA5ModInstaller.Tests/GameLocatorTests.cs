/*
 * Each test gets a fresh temporary game folder, and Dispose deletes that folder along with
 * last_game_path.txt beside the test binaries. The first test writes that file to point at a
 * folder holding GTA5.exe and expects a forced scan to find the folder and select it. The second
 * expects GetInstallInfo to return null for a folder holding only GTA5_Enhanced.exe.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Finding the game folder through the scanner the App registers as IGameLocator.</summary>
[Collection(nameof(PageViewsTests))]
public class GameLocatorTests : IDisposable
{
    private readonly string _game = Directory.CreateTempSubdirectory("gta-").FullName;
    private readonly string _savedPath = Path.Combine(AppContext.BaseDirectory, "last_game_path.txt");

    [AvaloniaFact]
    public async Task SavedFolderWithGameExeIsFoundAndSelected()
    {
        File.WriteAllBytes(Path.Combine(_game, "GTA5.exe"), Array.Empty<byte>());
        File.WriteAllText(_savedPath, _game);
        var locator = AppServices.Get<IGameLocator>();

        var found = await locator.FindInstallationsAsync(forceRefresh: true);

        Assert.Equal(_game, found[0].GamePath);
        Assert.Equal("GTA5.exe", found[0].SelectedExeName);
        Assert.Same(found[0], locator.SelectedInstall);
    }

    [AvaloniaFact]
    public void FolderWithoutAGameExeIsRejected()
    {
        File.WriteAllBytes(Path.Combine(_game, "GTA5_Enhanced.exe"), Array.Empty<byte>());
        Assert.Null(AppServices.Get<IGameLocator>().GetInstallInfo(_game));
    }

    public void Dispose()
    {
        File.Delete(_savedPath);
        Directory.Delete(_game, true);
    }
}
