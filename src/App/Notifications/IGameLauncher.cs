using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// Starts the game (or LSPDFR) and tells whether it is already running.
/// </summary>
public interface IGameLauncher
{
    bool IsConflictingProcessRunning();
    Task<bool> LaunchAsync(GameInstallInfo gameInfo, bool ignoreInstallerRunning = false, bool releaseLogOnClose = false, bool saveLogging = false);
    Task<bool> LaunchAsync(GameInstallInfo gameInfo);
}
