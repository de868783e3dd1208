/*
 * Defines fetching update info, comparing remote and local version strings, and reading the latest
 * version tag.
 */
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IUpdateChecker
{
    Task<UpdateInfo> CheckForUpdatesAsync();
    bool IsUpdateAvailable(string remoteVersion, string localVersion);
    string GetLatestVersionTag();
}
