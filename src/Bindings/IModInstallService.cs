using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IModInstallService
{
    Task<bool> InstallModFilesAsync(GameInstallInfo gameInfo, List<string> files, string targetPath);
    /// <summary>
    /// Removal takes only the install info, with no file list.
    /// </summary>
    Task<bool> RemoveModFilesAsync(GameInstallInfo gameInfo);
}
