using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace App.Notifications;

public interface IGameLocator
{
    /// <summary>
    /// forceRefresh defaults to false. On GetInstallInfoForPlatform, executablePath is optional.
    /// </summary>
    Task<List<GameInstallInfo>> FindInstallationsAsync(bool forceRefresh = false);
    GameInstallInfo GetInstallInfo(string directoryPath);
    GameInstallInfo GetInstallInfoForPlatform(string directoryPath, GamePlatform platform, string? executablePath = null);
}
