using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// Installs a DLC pack from a folder or an archive into the game's mods folder.
/// </summary>
public interface IDlcService
{
    Task<bool> InstallFolderAsync(GameInstallInfo gameInfo, string folderPath, string customDlcName = null);
    Task<bool> InstallArchiveAsync(GameInstallInfo gameInfo, string archivePath, string customDlcName = null);
}
