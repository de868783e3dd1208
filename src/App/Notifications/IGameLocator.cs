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
    /// <summary>The install the user works on: the first one found, or the one chosen.</summary>
    GameInstallInfo? SelectedInstall { get; set; }
    GameInstallInfo GetInstallInfo(string directoryPath);
    GameInstallInfo GetInstallInfoForPlatform(string directoryPath, GamePlatform platform, string? executablePath = null);
}
