using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IDlcService2
{
    /// <summary>
    /// Enable and disable take the game path plus a DLC name; rename and validate take the DLC's
    /// own path.
    /// </summary>
    Task<List<DlcEntry>> GetDlcEntriesAsync(string gamePath);
    Task<string> GetDlcNameAsync(string dlcPath);
    Task<bool> EnableDlcAsync(string gamePath, string dlcName);
    Task<bool> DisableDlcAsync(string gamePath, string dlcName);
    Task<bool> RenameDlcAsync(string dlcPath, string newName);
    /// <summary>
    /// Returns an int count rather than a success flag.
    /// </summary>
    Task<int> CopyDlcFilesAsync(string targetPath, IEnumerable<string> files);
    Task<bool> ImportDlcAsync(string gamePath, string sourcePath, bool overwrite);
    Task<bool> ValidateDlcAsync(string dlcPath);
}
