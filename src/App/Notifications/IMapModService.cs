/*
 * Turns a source path, or a set of YMAP paths, into a map mod item, or null when none can be
 * built. The item is then installed by kind (add-on DLC, Menyoo or YMAP) or through
 * InstallMapAsync. Stored items can also be listed and uninstalled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// Map mods: add-on DLC maps, YMAP files and Menyoo XML placements.
/// </summary>
public interface IMapModService
{
    Task<MapModItem?> ResolveModItemAsync(string sourcePath);
    Task<MapModItem?> BuildMenyooItemAsync(string sourcePath);
    Task<MapModItem?> BuildYmapItemAsync(IEnumerable<string> paths);
    Task<bool> InstallMapAsync(GameInstallInfo game, MapModItem map);
    Task<bool> InstallAddonDlcAsync(GameInstallInfo game, MapModItem map);
    Task<bool> InstallMenyooAsync(GameInstallInfo game, MapModItem map);
    Task<bool> InstallYmapAsync(GameInstallInfo game, MapModItem map);
    Task<List<MapModItem>> LoadModItemsAsync();
    Task<bool> UninstallModAsync(GameInstallInfo game, MapModItem map);
}
