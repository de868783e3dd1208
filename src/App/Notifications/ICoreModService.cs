/*
 * Defines the core mod list contract: loading it for a game install, saving it, and adding an
 * entry from a source with metadata and a file list. It also covers deleting entries, installing
 * one or many, and refreshing installed flags for a given list.
 */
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
    /// Six of these parameters are strings, so positional calls are easy to misorder.
    /// </summary>
    Task<CoreModItem> AddCoreModAsync(string name, string sourcePath, string version, ModDestinationType destination, string targetPath, string description, string author, List<string> files);
    Task<bool> DeleteCoreModAsync(CoreModItem item, GameInstallInfo gameInfo);
    /// <summary>
    /// Unlike DeleteCoreModAsync, install and uninstall take gameInfo before the item.
    /// </summary>
    Task<bool> InstallCoreModAsync(GameInstallInfo gameInfo, CoreModItem item);
    Task<bool> UninstallCoreModAsync(GameInstallInfo gameInfo, CoreModItem item);
    Task<bool> InstallCoreModsAsync(GameInstallInfo gameInfo, List<CoreModItem> items);
    void RefreshInstalledFlags(GameInstallInfo gameInfo, List<CoreModItem> items);
}
