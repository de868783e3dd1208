/*
 * Defines vehicle mod import, async from one path or sync from file arrays. It also covers
 * install, uninstall and per-install listing, and clearing the cache for one model in one DLC.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IVehicleModService
{
    Task<VehicleModItem> ImportVehicleModAsync(string path);
    VehicleModItem ImportVehicleMod(string[] files);
    List<VehicleModItem> ImportVehicleMods(string[] files);
    Task<bool> InstallVehicleModAsync(GameInstallInfo gameInfo, VehicleModItem item);
    Task<List<VehicleModItem>> GetInstalledVehicleModsAsync(GameInstallInfo gameInfo);
    Task<bool> UninstallVehicleModAsync(GameInstallInfo gameInfo, VehicleModItem item);
    void ClearVehicleCache(string gamePath, string modelName, string dlcName);
}
