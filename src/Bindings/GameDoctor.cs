/*
 * Audits a game install for a mod installer and can shut the game down. DiagnoseGameAsync runs
 * RunHealthChecks on a thread-pool thread, which fills one GameDoctorReport with flags and a list
 * of HealthCheckItem entries, each pairing a pass or warning state with text from Messages;
 * DiagnoseGameAsync then logs a verdict from the report's OverallHealthy value.
 * KillGameProcessesAsync waits, then runs TerminateGameProcesses on the thread pool to kill
 * processes by name. The two paths share only the injected logger and need no call order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using BindingMetadata;
using GTA5ModInstaller.Models;

namespace Bindings
{
    public class GameDoctor : IGameDoctor
    {
        private readonly ILogger logger;

        public GameDoctor(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns the same report instance RunHealthChecks filled. gameInfo may be null, in which
        /// case only the running-game item is produced and health depends only on whether the game
        /// is running.
        /// </summary>
        public async Task<GameDoctorReport> DiagnoseGameAsync(GameInstallInfo gameInfo)
        {
            logger.LogInfo("Syncing project with native Game Doctor mechanisms...");
            GameDoctorReport gameDoctorReport = new GameDoctorReport();
            // Process lookup and file probes block, so they run off the calling thread; the await
            // ensures the report is complete before OverallHealthy is read below.
            await Task.Run(() => RunHealthChecks(gameDoctorReport, gameInfo));

            if (gameDoctorReport.OverallHealthy)
            {
                logger.LogSuccess("Native Game Doctor audit passed successfully 🏆");
            }
            else
            {
                logger.LogWarning("Game Doctor identified missing foundation items. See details below.");
            }
            return gameDoctorReport;
        }

        /// <summary>
        /// Result is true only when at least one process was killed without an exception; it is
        /// false when nothing matched or every kill failed.
        /// </summary>
        public async Task<bool> KillGameProcessesAsync()
        {
            // The 25-second wait comes before any logging or killing, so callers see nothing
            // during that time and cannot cancel it.
            await Task.Delay(TimeSpan.FromSeconds(25.0));
            logger.LogInfo("Executing clean game restore...");
            return await Task.Run(TerminateGameProcesses);
        }

        /// <summary>
        /// Items are appended to report.Checks in a fixed order: game running first, then, only
        /// when installInfo is non-null and its GamePath folder exists, disk space, write
        /// permission, script hook, its .NET companion, OpenIV, and the heap, packfile and modkit
        /// adjusters. All file probes are relative to GamePath.
        /// </summary>
        private void RunHealthChecks(GameDoctorReport report, GameInstallInfo installInfo)
        {
            Process[] processes = Process.GetProcessesByName("GTA5");
            // The Enhanced process name is queried only when no GTA5 process is found; either one
            // counts as running.
            if (processes.Length == 0)
            {
                processes = Process.GetProcessesByName("GTA5_Enhanced");
            }
            report.IsGameRunning = processes.Length != 0;
            // A null installInfo falls back to the legacy edition label.
            string edition = installInfo != null && installInfo.IsEnhanced ? Messages.EnhancedEditionName() : Messages.LegacyEditionName();
            // This item is inverted: it passes when the game is not running and warns when it is.
            report.Checks.Add(new HealthCheckItem
            {
                Title = Messages.GameRunningCheckTitle() + edition,
                Description = report.IsGameRunning ? Messages.GameRunningDescription() : Messages.GameNotRunningDescription(),
                IsPassed = !report.IsGameRunning,
                IsWarning = report.IsGameRunning,
                Recommendation = report.IsGameRunning ? Messages.CloseGameRecommendation() : Messages.GameNotRunningRecommendation()
            });

            if (installInfo != null && Directory.Exists(installInfo.GamePath))
            {
                // If reading the drive throws, the disk item is not added and FreeDiskSpaceGb
                // keeps its prior value, while the remaining checks still run.
                try
                {
                    // GetPathRoot gives the volume root, for example C:\ for C:\Games\GTA V, so
                    // the free space reported is that of the whole drive.
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(installInfo.GamePath));
                    // Dividing bytes by 2^30 gives GiB, for example 53687091200 / 1073741824 =
                    // 50.0.
                    report.FreeDiskSpaceGb = drive.AvailableFreeSpace / 1073741824.0;
                    report.Checks.Add(new HealthCheckItem
                    {
                        Title = Messages.DiskSpaceCheckTitle(),
                        Description = report.FreeDiskSpaceGb.ToString(Messages.DiskSpaceFormat()) + Messages.DiskSpaceOnDriveText() + drive.Name,
                        IsPassed = report.HasSufficientDiskSpace,
                        IsWarning = !report.HasSufficientDiskSpace,
                        Recommendation = report.HasSufficientDiskSpace ? Messages.DiskSpaceSufficientRecommendation() : Messages.DiskSpaceLowRecommendation()
                    });
                }
                catch
                {
                }

                report.HasWritePermissions = DirectoryAccessHelper.CanWriteToDirectory(installInfo.GamePath);
                report.Checks.Add(new HealthCheckItem
                {
                    Title = Messages.WritePermissionCheckTitle(),
                    Description = report.HasWritePermissions ? Messages.WritePermissionGrantedDescription() : Messages.WritePermissionDeniedDescription(),
                    IsPassed = report.HasWritePermissions,
                    IsWarning = !report.HasWritePermissions,
                    Recommendation = report.HasWritePermissions ? Messages.WritePermissionGrantedRecommendation() : Messages.WritePermissionDeniedRecommendation()
                });

                // These flags are stored on the report, but the mods and scripts folders get no
                // check item here.
                report.HasModsFolder = Directory.Exists(installInfo.ModsPath);
                report.HasScriptsFolder = Directory.Exists(installInfo.ScriptsPath);
                report.HasDinput8 = File.Exists(Path.Combine(installInfo.GamePath, Messages.Dinput8FileName()));
                report.HasScriptHookV = File.Exists(Path.Combine(installInfo.GamePath, Messages.ScriptHookVFileName()));

                bool isEnhanced = installInfo.IsEnhanced;
                // openIvFileName is only used for display in the title and found text; detection
                // below looks for all three file names in both editions.
                string openIvFileName = isEnhanced ? Messages.OpenIvEnhancedAsiFileName() : Messages.OpenIvAsiFileName();
                bool hasOpenIv;
                if (isEnhanced)
                {
                    bool hasEnhancedAsi = File.Exists(Path.Combine(installInfo.GamePath, Messages.OpenIvEnhancedAsiFileName()));
                    bool hasAlternateAsi = File.Exists(Path.Combine(installInfo.GamePath, Messages.OpenIvAlternateAsiFileName()));
                    bool hasLegacyAsi = File.Exists(Path.Combine(installInfo.GamePath, Messages.OpenIvAsiFileName()));
                    hasOpenIv = hasEnhancedAsi | hasAlternateAsi | hasLegacyAsi;
                    // For display, the Enhanced file name wins when present, and the alternate
                    // name is used only when it is present without it. If none exist, the initial
                    // Enhanced name stays. For example, with the alternate and legacy files
                    // present but the Enhanced one absent, the alternate name is shown.
                    if (hasAlternateAsi && !hasEnhancedAsi)
                    {
                        openIvFileName = Messages.OpenIvAlternateAsiFileName();
                    }
                    else if (hasEnhancedAsi)
                    {
                        openIvFileName = Messages.OpenIvEnhancedAsiFileName();
                    }
                }
                else
                {
                    // Legacy accepts any of the three files, but its title and text are fixed and
                    // never name the file found.
                    hasOpenIv = File.Exists(Path.Combine(installInfo.GamePath, Messages.OpenIvAsiFileName()))
                        || File.Exists(Path.Combine(installInfo.GamePath, Messages.OpenIvEnhancedAsiFileName()))
                        || File.Exists(Path.Combine(installInfo.GamePath, Messages.OpenIvAlternateAsiFileName()));
                }
                report.HasOpenIvAsi = hasOpenIv;
                // Either of the two .NET file names sets the flag.
                report.HasScriptHookVDotNet = File.Exists(Path.Combine(installInfo.GamePath, Messages.ScriptHookVDotNetFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.ScriptHookVDotNet3FileName()));

                // Both dinput8 and the ScriptHookV file must exist; one alone fails this item.
                bool hasScriptHook = report.HasDinput8 && report.HasScriptHookV;
                report.Checks.Add(new HealthCheckItem
                {
                    Title = Messages.ScriptHookCheckTitle(),
                    Description = hasScriptHook ? Messages.ScriptHookFoundDescription() : Messages.ScriptHookMissingDescription(),
                    IsPassed = hasScriptHook,
                    IsWarning = !hasScriptHook,
                    Recommendation = hasScriptHook ? Messages.NoActionNeededRecommendation() : Messages.ScriptHookMissingRecommendation()
                });
                report.Checks.Add(new HealthCheckItem
                {
                    Title = Messages.ScriptHookDotNetCheckTitle(),
                    Description = report.HasScriptHookVDotNet ? Messages.ScriptHookDotNetFoundDescription() : Messages.ScriptHookDotNetMissingDescription(),
                    IsPassed = report.HasScriptHookVDotNet,
                    IsWarning = !report.HasScriptHookVDotNet,
                    Recommendation = report.HasScriptHookVDotNet ? Messages.NoActionNeededRecommendation() : Messages.ScriptHookDotNetMissingRecommendation()
                });

                // Enhanced builds its title and found text around the chosen file name; legacy
                // uses fixed strings.
                string openIvTitle = isEnhanced ? openIvFileName + Messages.OpenIvEnhancedTitleSuffix() : Messages.OpenIvLegacyTitle();
                string openIvFoundText = isEnhanced ? Messages.OpenIvEnhancedFoundPrefix() + openIvFileName + Messages.OpenIvEnhancedFoundSuffix() : Messages.OpenIvLegacyFoundDescription();
                string openIvMissingText = isEnhanced ? Messages.OpenIvEnhancedMissingDescription() : Messages.OpenIvLegacyMissingDescription();
                report.Checks.Add(new HealthCheckItem
                {
                    Title = openIvTitle,
                    Description = report.HasOpenIvAsi ? openIvFoundText : openIvMissingText,
                    IsPassed = report.HasOpenIvAsi,
                    IsWarning = !report.HasOpenIvAsi,
                    Recommendation = report.HasOpenIvAsi ? Messages.NoActionNeededRecommendation() : isEnhanced ? Messages.OpenIvEnhancedMissingRecommendation() : Messages.OpenIvLegacyMissingRecommendation()
                });

                // Any one of four file names counts. The same any-match rule holds for the
                // packfile check (four names) and the modkit check (five names) below.
                report.HasHeapAdjuster = File.Exists(Path.Combine(installInfo.GamePath, Messages.HeapAdjusterFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.HeapAdjusterAlternateFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.HeapAdjusterConfigFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.HeapAdjusterEnhancedFileName()));
                report.Checks.Add(new HealthCheckItem
                {
                    Title = Messages.HeapAdjusterCheckTitle(),
                    Description = report.HasHeapAdjuster ? Messages.HeapAdjusterFoundDescription() : Messages.HeapAdjusterMissingDescription(),
                    IsPassed = report.HasHeapAdjuster,
                    IsWarning = !report.HasHeapAdjuster,
                    Recommendation = report.HasHeapAdjuster ? Messages.NoActionNeededRecommendation() : Messages.HeapAdjusterMissingRecommendation()
                });

                report.HasPackfileAdjuster = File.Exists(Path.Combine(installInfo.GamePath, Messages.PackfileAdjusterFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.PackfileAdjusterAlternateFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.PackfileAdjusterConfigFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.PackfileAdjusterAlternateConfigFileName()));
                report.Checks.Add(new HealthCheckItem
                {
                    Title = Messages.PackfileAdjusterCheckTitle(),
                    Description = report.HasPackfileAdjuster ? Messages.PackfileAdjusterFoundDescription() : Messages.PackfileAdjusterMissingDescription(),
                    IsPassed = report.HasPackfileAdjuster,
                    IsWarning = !report.HasPackfileAdjuster,
                    Recommendation = report.HasPackfileAdjuster ? Messages.NoActionNeededRecommendation() : Messages.PackfileAdjusterMissingRecommendation()
                });

                report.HasModkitAdjuster = File.Exists(Path.Combine(installInfo.GamePath, Messages.ModkitAdjusterFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.ModkitAdjusterAlternateFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.ModkitAdjusterEnhancedFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.ModkitAdjusterConfigFileName()))
                    || File.Exists(Path.Combine(installInfo.GamePath, Messages.ModkitAdjusterAlternateConfigFileName()));
                report.Checks.Add(new HealthCheckItem
                {
                    Title = Messages.ModkitAdjusterCheckTitle(),
                    Description = report.HasModkitAdjuster ? Messages.ModkitAdjusterFoundDescription() : Messages.ModkitAdjusterMissingDescription(),
                    IsPassed = report.HasModkitAdjuster,
                    IsWarning = !report.HasModkitAdjuster,
                    Recommendation = report.HasModkitAdjuster ? Messages.NoActionNeededRecommendation() : Messages.ModkitAdjusterMissingRecommendation()
                });
            }

            // Only the running state, write permission and disk space decide health; the script
            // hook, OpenIV and adjuster items can warn without making the report unhealthy. With a
            // null installInfo, a closed game is enough. When installInfo is set but GamePath does
            // not exist, the permission and disk-space values are never assigned above, so they
            // keep whatever the report started with.
            report.OverallHealthy = !report.IsGameRunning && (installInfo == null || report.HasWritePermissions && report.HasSufficientDiskSpace);
        }

        private bool TerminateGameProcesses()
        {
            bool result = false;
            // Six names are tried in turn; a failure on one name is logged and the loop moves on
            // to the next.
            foreach (string processName in new[] { "GTA5", "GTA5_Enhanced", "PlayGTAV", "RageFire", "FiveM", "FiveHeal" })
            {
                // The try wraps the whole name, so an exception from one process skips any later
                // processes with that same name.
                try
                {
                    Process[] processesByName = Process.GetProcessesByName(processName);
                    foreach (Process process in processesByName)
                    {
                        process.Kill();
                        // Waits at most 3 seconds per process. Its return value is not used, so
                        // result is set and success is logged once Kill returns, whether or not
                        // the process has exited.
                        process.WaitForExit(3000);
                        result = true;
                        logger.LogSuccess("💥 Terminated stubborn corrupted background signal worker: " + processName + ".exe");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWarning("⚠️ Signal block shutting down " + processName + ": " + ex.Message);
                }
            }
            return result;
        }
    }
}
