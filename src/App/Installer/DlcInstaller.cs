/*
 * Installs a mod's files into one custom DLC pack folder under the game's DLC packs path and
 * records them in mod history. InstallModFilesAsync runs a native check, then runs a copy job on
 * the thread pool. That job calls EnsureSuperModDlcAsync, which creates the pack folder and a
 * marker file and adds the pack to the DLC list, and then copies the files flat into a
 * content_files subfolder. Both jobs catch every exception, log it and return false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace App.Installer
{
    /// <summary>
    /// Installs mod files into the "patchday_custom" DLC pack, which it first makes and registers.
    /// </summary>
    public class DlcInstaller(ILogger logger, IRpfArchiveSync archiveSync, IDlcListService dlcService, IModHistoryStore historyStore) : IModInstallService
    {
        private readonly ILogger _logger = logger;
        private readonly IRpfArchiveSync _archiveSync = archiveSync;
        private readonly IDlcListService _dlcService = dlcService;
        private readonly IModHistoryStore _historyStore = historyStore;

        /// <summary>
        /// Both jobs use this name, so the created folder, the DLC list entry and the copy target
        /// always name the same pack.
        /// </summary>
        private const string DlcName = "patchday_custom";

        private sealed class InstallPacksJob
        {
            public DlcInstaller Owner; public GameInstallInfo Install;
            /// <summary>
            /// Returns true only when the staging folders, pack folder, marker and DLC list entry
            /// all succeed; any exception is logged and becomes false.
            /// </summary>
            public async System.Threading.Tasks.Task<bool> RunAsync()
            {
                try
                {
                    await Owner._archiveSync.EnsureStagingFoldersAsync(Install.GamePath);
                    string dlcDir = System.IO.Path.Combine(Install.DlcPacksPath, DlcName);
                    // CreateDirectory also creates missing parent folders, so a missing
                    // DlcPacksPath does not stop this step.
                    if (!System.IO.Directory.Exists(dlcDir)) System.IO.Directory.CreateDirectory(dlcDir);
                    string markerPath = System.IO.Path.Combine(dlcDir, "patchday_custom_content.txt");
                    // The marker is written once; an existing file is left as it is.
                    if (!System.IO.File.Exists(markerPath))
                    {
                        await System.IO.File.WriteAllTextAsync(markerPath, "***SUPER_MOD***\n");
                        Owner._logger.LogInfo("Marked patchday_custom for manual repair");
                    }
                    // The pack is registered on every run, even when the marker already existed.
                    await Owner._dlcService.AddDlcListEntryAsync(Install.GamePath, DlcName);
                    return true;
                }
                catch (System.Exception ex) { Owner._logger.LogError("EnsureSuperModDlc failed: " + ex.Message, ex); return false; }
            }
        }

        private sealed class RecordInstalledModJob
        {
            public DlcInstaller Owner; public GameInstallInfo Install; public string ModName; public List<string> Files;
            public async System.Threading.Tasks.Task<bool> RunAsync()
            {
                try
                {
                    // Every install first runs the pack job, which makes and registers the pack. Its
                    // result is ignored, so copying still goes ahead when that step returns false.
                    await Owner.EnsureSuperModDlcAsync(Install);

                    // The recorded name gets a fixed prefix, so a mod called "Trees" is stored as
                    // "SuperMod Trees"; the time is UTC.
                    var historyItem = new ModHistoryItem{ ModName = "SuperMod " + ModName, ModType = ModType.Replace, InstalledAt = DateTime.UtcNow };
                    var targetDir = System.IO.Path.Combine(System.IO.Path.Combine(Install.DlcPacksPath, DlcName), "content_files");
                    if (!System.IO.Directory.Exists(targetDir)) System.IO.Directory.CreateDirectory(targetDir);
                    // Paths that do not exist are skipped without a message and get no history
                    // entry. Only the file name is kept, so a/x.ytd and b/x.ytd both go to the
                    // same target: the later copy overwrites the earlier one, yet both are listed.
                    foreach (string file in Files)
                    {
                        if (!System.IO.File.Exists(file)) continue;
                        string fileName = System.IO.Path.GetFileName(file);
                        string targetPath = System.IO.Path.Combine(targetDir, fileName);
                        System.IO.File.Copy(file, targetPath, true);
                        // History paths are relative to the pack folder and always use forward
                        // slashes.
                        string relativePath = "content_files/" + fileName;
                        historyItem.InstalledFiles.Add(relativePath);
                        Owner._logger.LogSuccess("  -> patchday_custom/content_files/" + fileName);
                    }
                    // History is written even when no file was copied, which gives an item with an
                    // empty file list.
                    await Owner._historyStore.RecordHistoryAsync(Install.GamePath, historyItem);
                    Owner._logger.LogSuccess($"✅ {ModName} installed into patchday_custom");
                    return true;
                }
                catch (System.Exception ex) { Owner._logger.LogError("SuperMod install failed: " + ex.Message, ex); return false; }
            }
        }

        public async Task<bool> EnsureSuperModDlcAsync(GameInstallInfo install)
        {
            var job = new DlcInstaller.InstallPacksJob{ Owner = this, Install = install };
            // Task.Run with an async delegate unwraps to the inner Task<bool>, so awaiting it
            // gives the job's own result.
            return await System.Threading.Tasks.Task.Run(job.RunAsync);
        }

        public async Task<bool> InstallModFilesAsync(GameInstallInfo install, List<string> files, string modName)
        {
            var job = new DlcInstaller.RecordInstalledModJob{ Owner = this, Install = install, ModName = modName, Files = files };
            try
            {
                // Install returns false when the integrity call gives anything but 1 or the
                // derived text is null or empty; if either call throws, only a warning is logged
                // and install goes on.
                if (NexusGuardNative.VerifySystemIntegrity() != 1 || string.IsNullOrEmpty(NexusGuardNative.DerivePayloadKeyText("game_exe_path")))
                {
                    _logger.LogError("Installation aborted: game path not configured. Please select TestFiveM.exe in settings.", null);
                    return false;
                }
            }
            catch (System.Exception ex) { _logger.LogWarning("Warning: could not verify game executable: " + ex.Message); }
            // This line sits outside any try block, so a null files list throws here.
            _logger.LogInfo($"Installing {job.ModName} ({job.Files.Count} files) into the patchday_custom DLC...");

            return await System.Threading.Tasks.Task.Run(job.RunAsync);
        }
    }
}
