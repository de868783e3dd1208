/*
 * Defines importing script mods from file arrays, installing and uninstalling per game install,
 * and loading and saving the installed list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IScriptModService
{
    /// <summary>
    /// Both import methods default scriptType to the string "AUTO".
    /// </summary>
    Task<ScriptModItem> ImportScriptModAsync(string[] files, string scriptType = "AUTO");
    Task<List<ScriptModItem>> ImportScriptModsAsync(string[] files, string scriptType = "AUTO");
    Task<bool> InstallScriptModAsync(GameInstallInfo gameInfo, ScriptModItem item);
    Task<List<ScriptModItem>> GetInstalledScriptModsAsync();
    Task<bool> UninstallScriptModAsync(GameInstallInfo gameInfo, ScriptModItem item);
    Task SaveScriptModsAsync(List<ScriptModItem> items);
}
