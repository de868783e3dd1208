/*
 * Defines checking for and applying script hook updates with optional text progress. It also
 * covers channel, log and pending-state queries, a per-install version comparison and an
 * auto-update switch.
 */
using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IScriptHookUpdater
{
    Task<ShvUpdateCheckResult> CheckScriptHookUpdateAsync();
    Task<bool> UpdateScriptHookAsync(IProgress<string>? progress = null);
    string GetUpdateChannel();
    bool IsUpdateInProgress();
    string GetUpdateLog();
    ShvVersionComparison CompareScriptHookVersions(GameInstallInfo gameInfo);
    bool HasPendingUpdate();
    void SetAutoUpdate(bool enabled);
}
