using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface ICoreModService
{
    List<GameconfigEntry> GetGameconfigEntries();
    Task<List<CoreModItem>> LoadCoreModsAsync(GameInstallInfo gameInfo);
    Task SaveCoreModsAsync(List<CoreModItem> items);
    /// <summary>
    /// Six of these parameters are strings, so swapped positional arguments still compile.
    /// </summary>
    Task<CoreModItem> AddCoreModAsync(string name, string sourcePath, string version, ModDestinationType destination, string targetPath, string description, string author, List<string> files);
    Task<bool> InstallCoreModAsync(CoreModItem item, GameInstallInfo gameInfo);
    /// <summary>
    /// Unlike InstallCoreModAsync, uninstall and verify take gameInfo before the item.
    /// </summary>
    Task<bool> UninstallCoreModAsync(GameInstallInfo gameInfo, CoreModItem item);
    Task<bool> VerifyCoreModAsync(GameInstallInfo gameInfo, CoreModItem item);
    Task<bool> InstallCoreModsAsync(GameInstallInfo gameInfo, List<CoreModItem> items);
    void ApplyCoreModOrder(GameInstallInfo gameInfo, List<CoreModItem> items);
}
