using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IModInstallService
{
    Task<bool> InstallModFilesAsync(GameInstallInfo gameInfo, List<string> files, string modName);
    /// <summary>
    /// Takes only the install info, with no file list.
    /// </summary>
    Task<bool> EnsureSuperModDlcAsync(GameInstallInfo gameInfo);
}
