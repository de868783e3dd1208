using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IAppUpdater
{
    Task<ShvUpdateCheckResult> CheckAppUpdateAsync();
    Task<bool> ApplyAppUpdateAsync(IProgress<string>? progress = null);
    string GetUpdateChannel();
    bool IsUpdateInProgress();
    string GetUpdateLog();
    /// <summary>
    /// Takes an install and returns a version comparison, not a flag.
    /// </summary>
    ShvVersionComparison PrepareUpdateContext(GameInstallInfo gameInfo);
    bool HasPendingUpdate();
    void SetAutoUpdate(bool enabled);
}
