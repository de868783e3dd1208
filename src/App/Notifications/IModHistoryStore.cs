using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// The per-game history of installed mods, and the uninstall and reset that read it.
/// </summary>
public interface IModHistoryStore
{
    Task<List<ModHistoryItem>> LoadHistoryAsync(string gtaPath);
    Task RecordHistoryAsync(string gtaPath, ModHistoryItem historyItem);
    Task<bool> UninstallModAsync(string gtaPath, string modId, ModHistoryItem? memoryItem = null);
    /// <summary>Moves every file that is not part of the original game into a backup folder.</summary>
    Task<bool> BackupDirectoryAsync(string gtaPath);
}
