/*
 * Defines importing ped mods from file arrays, singly or in batches. It also covers installing and
 * uninstalling per game install, and loading and saving the installed list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IPedModService
{
    Task<PedModItem> ImportPedModAsync(string[] files);
    Task<List<PedModItem>> ImportPedModsAsync(string[] files);
    Task<bool> InstallPedModAsync(GameInstallInfo gameInfo, PedModItem item);
    Task<List<PedModItem>> GetInstalledPedModsAsync();
    Task SavePedModsAsync(List<PedModItem> items);
    Task<bool> UninstallPedModAsync(GameInstallInfo gameInfo, PedModItem item);
}
