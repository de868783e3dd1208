using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// Crash diagnosis: reads the game's crash traces, keeps a crash history, and can be told to stop
/// watching the game for a while.
/// </summary>
public abstract class CrashDiagnosisService
{
    /// <summary>
    /// A crash found is kept in the history. isAutomatic: the run comes from a watcher rather than
    /// from the user (the Dashboard's diagnose button passes false); RequestStopMonitoring pauses
    /// such runs.
    /// </summary>
    public abstract Task<CrashDiagnosticResult> RunDiagnosticsAsync(GameInstallInfo? gameInfo, bool isAutomatic = false);
    public abstract Task<List<CrashHistoryEntry>> GetCrashHistoryAsync(string? gamePath);
    /// <summary>The same entries, newest first.</summary>
    public abstract Task<List<CrashHistoryEntry>> GetRecentCrashHistoryAsync(string? gamePath);
    public abstract Task ClearCrashHistoryAsync(string? gamePath);
    public abstract void RequestStopMonitoring(TimeSpan duration);
}
