/*
 * Defines importing weapon mods from file arrays, singly or in batches. It also covers installing
 * and uninstalling per game install, and loading and saving the installed list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IWeaponModService
{
    Task<WeaponModItem> ImportWeaponModAsync(string[] files);
    Task<List<WeaponModItem>> ImportWeaponModsAsync(string[] files);
    Task<bool> InstallWeaponModAsync(GameInstallInfo gameInfo, WeaponModItem item);
    Task<List<WeaponModItem>> GetInstalledWeaponModsAsync();
    Task SaveWeaponModsAsync(List<WeaponModItem> items);
    Task<bool> UninstallWeaponModAsync(GameInstallInfo gameInfo, WeaponModItem item);
}
