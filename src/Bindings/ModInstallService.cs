/*
 * Manages a catalogue of core mods. Each mod's files are kept in its own storage folder under the
 * application directory, the catalogue is saved as a JSON manifest, and installing copies the
 * files either into the game folder or into an RPF archive. LoadCoreModsAsync merges a fixed list
 * of built-in mods with user-added ones from the manifest, writes the merged list back, and sets
 * each item's installed flag by probing the game folder. AddCoreModAsync fills storage for a new
 * mod but leaves saving to SaveCoreModsAsync. A filename filter and a mod filter keep matched
 * entries out of copying, uninstalling and the default installed check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using BindingMetadata;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using Newtonsoft.Json;

namespace Bindings
{
    /// <summary>
    /// Core Mod Manager
    /// </summary>
    public class ModInstallService : ICoreModService
    {
        /// <summary>
        /// Collaborators are injected and never reassigned. The backup store, history store and
        /// archive sync are used only by the install paths.
        /// </summary>
        private readonly ILogger _diagnostics;
        private readonly IBackupStore _backupManager;
        private readonly IModHistoryStore _historyStore;
        private readonly IRpfArchiveSync _archiveSync;
        
        /// <summary>
        /// Both are absolute paths under the application base directory, fixed at construction. The
        /// manifest file is replaced whole on each save. _modFilesDir holds one subfolder per mod,
        /// named by the mod's Id for items made by AddCoreModAsync.
        /// </summary>
        private readonly string _manifestPath;
        private readonly string _modFilesDir;

        public ModInstallService(ILogger diagnostics, IBackupStore backupManager, IModHistoryStore historyStore, IRpfArchiveSync archiveSync)
        {
            _diagnostics = diagnostics;
            _backupManager = backupManager;
            _historyStore = historyStore;
            _archiveSync = archiveSync;
            
            // Paths are anchored to the application base directory rather than the working
            // directory, so they stay the same however the process is launched.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            _manifestPath = Path.Combine(baseDir, Messages.mcv());
            _modFilesDir = Path.Combine(baseDir, Messages.mcw());

            // An IO failure here is not caught, so the service cannot be constructed when the
            // storage root is missing and cannot be created.
            if (!Directory.Exists(_modFilesDir)) Directory.CreateDirectory(_modFilesDir);
        }

        /// <summary>
        /// Returns a new list on each call, so callers may modify it freely. Entries are ordered by
        /// BuildNumber from 3351 down to 2699, and every entry carries the same TrafficMultiplier
        /// of "5.0".
        /// </summary>
        public List<GameconfigEntry> GetGameconfigEntries()
        {
            return new List<GameconfigEntry>
            {
                new() { BuildNumber = 3351, DisplayVersion = "1.68_2802", TrafficMultiplier = "5.0", Description = "Requires blips fix script." },
                new() { BuildNumber = 3179, DisplayVersion = "1.52_2699", TrafficMultiplier = "5.0", Description = "Fixed blips. Old Gen / Whitelisted." },
                new() { BuildNumber = 3095, DisplayVersion = "1.22_2362", TrafficMultiplier = "5.0", Description = "Updated 1.22." },
                new() { BuildNumber = 2944, DisplayVersion = "1.26_2372", TrafficMultiplier = "5.0", Description = "Updated 1.26." },
                new() { BuildNumber = 2802, DisplayVersion = "1.27_2944", TrafficMultiplier = "5.0", Description = "Requires blips fix script for 1.27." },
                new() { BuildNumber = 2699, DisplayVersion = "1.0_323.0", TrafficMultiplier = "5.0", Description = "Minimum version." }
            };
        }

        /// <summary>
        /// The result lists the built-ins first, in BUILTIN_CORE_MODS order, followed by the
        /// surviving manifest entries. Side effects: storage folders for built-ins are created, the
        /// manifest is rewritten with the merged list, and each item's IsInstalledInGame is
        /// recomputed. Failures while reading or saving the manifest are logged or swallowed, so a
        /// failed read or save still leaves the ten built-ins in the result.
        /// </summary>
        public async Task<List<CoreModItem>> LoadCoreModsAsync(GameInstallInfo gameInfo)
        {
            var result = new List<CoreModItem>();

            // Load custom manifest
            try
            {
                if (File.Exists(_manifestPath))
                {
                    var json = await File.ReadAllTextAsync(_manifestPath, Encoding.UTF8);
                    var customMods = JsonConvert.DeserializeObject<List<CoreModItem>>(json);
                    if (customMods != null)
                    {
                        // Besides dropping voice/AI entries, this keeps the merged list free of
                        // duplicate built-ins. The manifest written at the end of this method
                        // contains them too, and they are rebuilt below.
                        foreach (var mod in customMods.Where(m => !IsVoiceOrAiMod(m)))
                        {
                            string folder = GetModStorageFolder(mod);
                            // A custom mod is kept only if its resolved folder exists and holds at
                            // least one file, searched recursively, that passes the file filter.
                            // For example, a folder whose only file is dispatchers.xml counts as
                            // empty. That entry then disappears from the result and, after the
                            // save below, from the manifest.
                            if (Directory.Exists(folder) && Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !IsVoiceOrAiFile(f)).ToArray().Length > 0)
                            {
                                // The resolved absolute folder set here does not last:
                                // SaveCoreModsAsync below rewrites StorageFolder to the relative
                                // form, so callers receive the relative value. IsSelected is
                                // reset, so a selection is not carried over from a previous
                                // session.
                                mod.StorageFolder = folder;
                                mod.IsSelected = false;
                                result.Add(mod);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _diagnostics.LogWarning(Messages.nsi() + ex.Message);
            }

            // Load built-ins
            var builtInResults = new List<CoreModItem>();
            // Built-ins are rebuilt field by field instead of reusing the static instances.
            // Per-call changes such as added file names or installed flags therefore do not touch
            // BUILTIN_CORE_MODS.
            foreach (var m in BUILTIN_CORE_MODS)
            {
                var modItem = new CoreModItem
                {
                    Id = m.Id,
                    Name = m.Name,
                    Description = m.Description,
                    Category = m.Category,
                    DestinationType = m.DestinationType,
                    TargetSubfolder = m.TargetSubfolder,
                    TargetRpfPath = m.TargetRpfPath,
                    TargetRpfInternalPath = m.TargetRpfInternalPath,
                    StorageFolder = Path.Combine(Messages.mcw(), m.Id),
                    FileNames = new List<string>(m.FileNames),
                    IsIncludedInLegacyPackage = m.IsIncludedInLegacyPackage,
                    IsIncludedInEnhancedPackage = m.IsIncludedInEnhancedPackage,
                    IsIncludedInFullPackage = m.IsIncludedInFullPackage,
                    IsBuiltIn = true,
                    IsSelected = false
                };

                // Ensure storage exists
                string storageFolder = GetModStorageFolder(modItem);
                // Creation failures are swallowed. The existence check that follows then skips the
                // file scan, and the item is still added with its predefined names.
                if (!Directory.Exists(storageFolder))
                {
                    try { Directory.CreateDirectory(storageFolder); } catch { }
                }

                if (Directory.Exists(storageFolder))
                {
                    // Only top-level files are scanned, unlike the recursive check for custom
                    // mods, so files in subfolders are not added to FileNames.
                    var localFiles = Directory.GetFiles(storageFolder, "*", SearchOption.TopDirectoryOnly)
                                              .Select(Path.GetFileName)
                                              .Where(n => !string.IsNullOrEmpty(n) && !IsVoiceOrAiFile(n))
                                              .ToList();

                    if (localFiles.Any())
                    {
                        foreach (var localFile in localFiles)
                        {
                            // Names are compared case-insensitively, so a local "Foo.ASI" does not
                            // duplicate a predefined "foo.asi". New names are appended after the
                            // predefined ones.
                            if (localFile != null && !modItem.FileNames.Contains(localFile, StringComparer.OrdinalIgnoreCase))
                            {
                                modItem.FileNames.Add(localFile);
                            }
                        }
                    }
                }

                builtInResults.Add(modItem);
            }

            builtInResults.AddRange(result);

            try
            {
                // Saving here makes the manifest match what was just loaded: filtered-out custom
                // entries are removed and new local file names are recorded. SaveCoreModsAsync
                // catches and logs its own failures, so this empty catch is a second guard.
                await SaveCoreModsAsync(builtInResults);
            }
            catch
            {
            }

            // Heuristic detection on the correct storage triggers
            RefreshInstalledFlags(gameInfo, builtInResults);

            return builtInResults;
        }

        /// <summary>
        /// Mutates the passed items before writing. Each item with a non-blank Id gets
        /// StorageFolder reset to the mod-files folder name combined with the Id, e.g. "1a2b3c4d"
        /// under that folder name. Items with a blank Id keep whatever StorageFolder they had. The
        /// whole list replaces the manifest as indented UTF-8 JSON. Errors are logged and not
        /// rethrown, so the returned task completes normally either way.
        /// </summary>
        public async Task SaveCoreModsAsync(List<CoreModItem> mods)
        {
            try
            {
                foreach (var mod in mods)
                {
                    if (!string.IsNullOrWhiteSpace(mod.Id))
                    {
                        mod.StorageFolder = Path.Combine(Messages.mcw(), mod.Id);
                    }
                }

                string json = JsonConvert.SerializeObject(mods, Formatting.Indented);
                await File.WriteAllTextAsync(_manifestPath, json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                _diagnostics.LogError(Messages.nsj() + ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies the selected files and folders into a fresh storage folder and returns an item
        /// describing them. The item is not written to the manifest here; it persists only once
        /// passed to SaveCoreModsAsync. targetSubfolder must be non-null because Trim is called on
        /// it. Blank RPF path arguments fall back to defaults.
        /// </summary>
        public async Task<CoreModItem> AddCoreModAsync(string name, string description, string category, ModDestinationType destType, string targetSubfolder, string targetRpfPath, string targetRpfInternalPath, List<string> selectedPaths)
        {
            // The Id is the first 8 hex digits of a new GUID in "N" format (32 hex digits, no
            // hyphens), and it also names the storage subfolder. For example, a GUID starting
            // 3f2a9c1e yields "3f2a9c1e".
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            string storageDir = Path.Combine(_modFilesDir, id);
            Directory.CreateDirectory(storageDir);

            var fileNames = new List<string>();

            // Each selected path adds one top-level entry to FileNames: a file by its name, or a
            // folder by its folder name with its contents copied recursively. Filtered paths and
            // paths that no longer exist are skipped without a log. Two selections with the same
            // leaf name land on the same storage path, and the name is listed twice.
            foreach (var path in selectedPaths)
            {
                if (IsVoiceOrAiFile(path)) continue;

                if (File.Exists(path))
                {
                    string fileName = Path.GetFileName(path);
                    string dest = Path.Combine(storageDir, fileName);
                    File.Copy(path, dest, true);
                    fileNames.Add(fileName);
                }
                else if (Directory.Exists(path))
                {
                    string dirName = Path.GetFileName(path);
                    string dest = Path.Combine(storageDir, dirName);
                    CopyDirectory(path, dest);
                    fileNames.Add(dirName);
                }
            }

            // Slash trimming normalises input, e.g. "\scripts/" becomes "scripts". New custom mods
            // are included in every package type, so InstallCoreModsAsync picks them up for both
            // legacy and enhanced games.
            var newModItem = new CoreModItem
            {
                Id = id,
                Name = name,
                Description = description,
                Category = category,
                DestinationType = destType,
                TargetSubfolder = targetSubfolder.Trim('\\', '/'),
                TargetRpfPath = string.IsNullOrWhiteSpace(targetRpfPath) ? "x64\\data.rpf" : targetRpfPath.Trim('\\', '/'),
                TargetRpfInternalPath = string.IsNullOrWhiteSpace(targetRpfInternalPath) ? "common/data" : targetRpfInternalPath.Trim('\\', '/'),
                StorageFolder = Path.Combine(Messages.mcw(), id),
                FileNames = fileNames,
                IsIncludedInLegacyPackage = true,
                IsIncludedInEnhancedPackage = true,
                IsIncludedInFullPackage = true,
                IsBuiltIn = false,
                IsSelected = false
            };

            _diagnostics.LogSuccess($"{Messages.nrl()}{name}{Messages.kqd()}{fileNames.Count}{Messages.nrn()}{newModItem.TargetSummary}{Messages.kye()}");
            return newModItem;
        }

        /// <summary>
        /// Removes only the stored copy. The folder is deleted recursively, but this method does
        /// not rewrite the manifest or touch files already installed in the game. Built-ins and
        /// voice/AI mods are refused with a warning and false. A missing storage folder still
        /// counts as success.
        /// </summary>
        public async Task<bool> DeleteCoreModAsync(CoreModItem mod, GameInstallInfo gameInfo)
        {
            // The file-system work runs on a thread-pool thread. Exceptions inside are caught
            // there and turned into false rather than faulting the task.
            return await Task.Run(() =>
            {
                try
                {
                    if (IsVoiceOrAiMod(mod))
                    {
                        _diagnostics.LogWarning(Messages.nrd() + mod.Name + Messages.nre());
                        return false;
                    }

                    // GetModStorageFolder may return a folder found by partial Id match, so the
                    // folder deleted is whichever one it resolves, not necessarily one named
                    // exactly after the Id.
                    string storageFolder = GetModStorageFolder(mod);
                    if (Directory.Exists(storageFolder))
                    {
                        Directory.Delete(storageFolder, true);
                        _diagnostics.LogInfo(Messages.nrf() + storageFolder);
                    }
                    _diagnostics.LogSuccess(Messages.nrg() + mod.Name + Messages.nrh());
                    return true;
                }
                catch (Exception ex)
                {
                    _diagnostics.LogError(Messages.nri() + ex.Message, ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Installs one mod by one of three routes. Built-ins and voice/AI mods go through
        /// InstallBuiltInModAsync, InsideRpf custom mods are written into an archive, and other
        /// custom mods are copied as loose files under the game folder. After the route finishes,
        /// one history entry is recorded and IsInstalledInGame is set. Any exception on the way is
        /// logged and yields false, and files already copied stay in place.
        /// </summary>
        public async Task<bool> InstallCoreModAsync(GameInstallInfo gameInfo, CoreModItem mod)
        {
            try
            {
                // The gate passes only when VerifySystemIntegrity returns exactly 1 and
                // DerivePayloadKeyText yields a non-empty string. Otherwise an error is logged and
                // nothing is installed.
                if (NexusGuardNative.VerifySystemIntegrity() != 1 || string.IsNullOrEmpty(NexusGuardNative.DerivePayloadKeyText(Messages.nrq())))
                {
                    _diagnostics.LogError(Messages.nrr(), null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _diagnostics.LogWarning(Messages.nrs() + ex.Message);
            }

            _diagnostics.LogInfo($"{Messages.nrt()}{mod.Name}{Messages.kvz()}{mod.TargetSummary}{Messages.kvn()}");

            try
            {
                // The history entry collects backups and installed relative paths as the route
                // runs. It is recorded only after the route completes, so a failed install leaves
                // no history. InstalledAt uses UTC.
                var modHistItem = new ModHistoryItem
                {
                    ModName = Messages.nru() + mod.Name,
                    Author = Messages.nrv(),
                    ModType = GTA5ModInstaller.Models.Enums.ModType.Core,
                    InstalledAt = DateTime.UtcNow
                };

                // IsVoiceOrAiMod is true for every built-in, so the first condition is implied by
                // the second. DestinationType is not consulted for mods taking this route.
                if (mod.IsBuiltIn || IsVoiceOrAiMod(mod))
                {
                    await InstallBuiltInModAsync(gameInfo, mod, modHistItem);
                }
                else if (mod.DestinationType == ModDestinationType.InsideRpf)
                {
                    await _archiveSync.StageArchiveAsync(gameInfo.GamePath, mod.TargetRpfPath, null, false);
                    // TargetRpfPath is stored with backslashes, e.g. "x64\data.rpf", which are
                    // converted to the platform separator before joining with the game path. If no
                    // file exists there, nothing is written, yet the method still records history
                    // and returns true.
                    string rpfPath = Path.Combine(gameInfo.GamePath, mod.TargetRpfPath.Replace('\\', Path.DirectorySeparatorChar));
                    if (File.Exists(rpfPath))
                    {
                        var rpfFile = new RpfFile(rpfPath, Path.GetFileName(rpfPath));
                        // ScanStructure populates Root and the directory tree that the walk below
                        // relies on. Its progress and error callbacks are discarded, so scan
                        // problems are not logged.
                        rpfFile.ScanStructure(status => { }, error => { });

                        // Each internal path segment is matched case-insensitively against
                        // existing directory names and created when absent. For example,
                        // "common/data" walks or creates common, then data, leaving currentDir at
                        // the innermost folder. An empty internal path leaves currentDir at the
                        // archive root.
                        var internalSegments = mod.TargetRpfInternalPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        var currentDir = rpfFile.Root;
                        foreach (var segment in internalSegments)
                        {
                            var dirEntry = currentDir.Directories.FirstOrDefault(d => string.Equals(d.NameLower, segment, StringComparison.OrdinalIgnoreCase));
                            if (dirEntry == null)
                            {
                                dirEntry = RpfFile.CreateDirectory(currentDir, segment);
                            }
                            currentDir = dirEntry;
                        }

                        string localStorage = GetModStorageFolder(mod);
                        if (Directory.Exists(localStorage))
                        {
                            foreach (var fileName in mod.FileNames)
                            {
                                if (IsVoiceOrAiFile(fileName)) continue;
                                string localFilePath = Path.Combine(localStorage, fileName);
                                if (File.Exists(localFilePath))
                                {
                                    byte[] bytes = await File.ReadAllBytesAsync(localFilePath);
                                    // Each stored file is read whole into memory and added under
                                    // currentDir by name. Files listed but absent from storage are
                                    // skipped silently, and folder entries in FileNames are not
                                    // written on this route because only File.Exists is checked.
                                    // Archive writes add no backup or InstalledFiles entry.
                                    RpfFile.CreateFile(currentDir, fileName, bytes, true);
                                    _diagnostics.LogSuccess($"{Messages.nrw()}{fileName}{Messages.kvz()}{mod.TargetRpfPath}{Messages.kwf()}{mod.TargetRpfInternalPath}");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null or empty TargetSubfolder targets the game folder itself, which is
                    // created if absent before any copy.
                    string destDir = string.IsNullOrEmpty(mod.TargetSubfolder) 
                        ? gameInfo.GamePath 
                        : Path.Combine(gameInfo.GamePath, mod.TargetSubfolder);

                    if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);
                    string localStorage = GetModStorageFolder(mod);
                    if (Directory.Exists(localStorage))
                    {
                        foreach (var fileName in mod.FileNames)
                        {
                            if (IsVoiceOrAiFile(fileName)) continue;
                            string sourcePath = Path.Combine(localStorage, fileName);
                            string destPath = Path.Combine(destDir, fileName);
                            if (File.Exists(sourcePath))
                            {
                                // Each file is backed up by its game-relative path before it is
                                // overwritten, and only a non-null backup is recorded, so the
                                // history can list installed files without a matching backup.
                                // Folders in FileNames are copied recursively with no backup and
                                // are recorded only by their top-level name.
                                var backup = await _backupManager.CreateBackupAsync(gameInfo.GamePath, Path.Combine(mod.TargetSubfolder, fileName));
                                if (backup != null) modHistItem.BackupEntries.Add(backup);
                                File.Copy(sourcePath, destPath, true);
                                modHistItem.InstalledFiles.Add(Path.Combine(mod.TargetSubfolder, fileName));
                            }
                            else if (Directory.Exists(sourcePath))
                            {
                                CopyDirectory(sourcePath, destPath);
                                modHistItem.InstalledFiles.Add(Path.Combine(mod.TargetSubfolder, fileName));
                            }
                        }
                    }
                }

                // Recording happens before the flag is set. An exception from the history store
                // therefore leaves IsInstalledInGame unchanged even though files were already
                // copied.
                await _historyStore.RecordHistoryAsync(gameInfo.GamePath, modHistItem);
                mod.IsInstalledInGame = true;
                _diagnostics.LogSuccess(Messages.nrx() + mod.Name);
                return true;
            }
            catch (Exception ex)
            {
                _diagnostics.LogError(Messages.nry() + mod.Name + Messages.kwr() + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Installs every mod included in the package matching the game edition:
        /// IsIncludedInEnhancedPackage for enhanced installs, IsIncludedInLegacyPackage otherwise.
        /// IsIncludedInFullPackage is not consulted. Mods are installed one at a time in list
        /// order.
        /// </summary>
        public async Task<bool> InstallCoreModsAsync(GameInstallInfo gameInfo, List<CoreModItem> availableMods)
        {
            try
            {
                // Same integrity gate as in InstallCoreModAsync. Each per-mod call below checks
                // it again.
                if (NexusGuardNative.VerifySystemIntegrity() != 1 || string.IsNullOrEmpty(NexusGuardNative.DerivePayloadKeyText(Messages.nrq())))
                {
                    _diagnostics.LogError(Messages.nrr(), null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _diagnostics.LogWarning(Messages.nrs() + ex.Message);
            }

            bool isEnhanced = gameInfo.IsEnhanced;
            string packTypeName = isEnhanced ? Messages.nsa() : Messages.nrz();

            _diagnostics.LogInfo(Messages.nsb() + packTypeName + Messages.nsc());

            // Staging folders and the scripts folder are prepared once for the whole batch, before
            // the empty-selection check, so they are created even when nothing gets installed.
            await _archiveSync.EnsureStagingFoldersAsync(gameInfo.GamePath);

            if (!Directory.Exists(gameInfo.ScriptsPath)) Directory.CreateDirectory(gameInfo.ScriptsPath);

            // For example, on an enhanced install the third built-in, whose
            // IsIncludedInEnhancedPackage is false, is left out, while custom mods from
            // AddCoreModAsync are included on both editions.
            var modsToInstall = availableMods.Where(m => isEnhanced ? m.IsIncludedInEnhancedPackage : m.IsIncludedInLegacyPackage).ToList();
            // Apart from the integrity gate, an empty selection is the only case that returns
            // false. Exceptions from the preparation steps above propagate to the caller.
            if (modsToInstall.Count == 0)
            {
                _diagnostics.LogWarning(Messages.nsd() + packTypeName + Messages.nse());
                return false;
            }

            int successCount = 0;
            foreach (var mod in modsToInstall)
            {
                // Each mod goes through InstallCoreModAsync, which does the copying. A failure
                // only lowers the count. The method still returns true once at least one mod was
                // selected.
                if (await InstallCoreModAsync(gameInfo, mod))
                    successCount++;
            }

            _diagnostics.LogSuccess($"{Messages.nsf()}{packTypeName}{Messages.nsg()}{successCount}{Messages.kwe()}{modsToInstall.Count}{Messages.nsh()}");
            return true;
        }

        /// <summary>
        /// Deletes each non-filtered name from the destination folder, either as a file or as a
        /// whole folder tree. DestinationType is not consulted, so for an InsideRpf mod the names
        /// are looked up under the game folder and the archive is not touched. Backups recorded at
        /// install are not restored, and no history entry is written. The first exception stops the
        /// loop and returns false, and earlier deletions stay in place.
        /// </summary>
        public async Task<bool> UninstallCoreModAsync(GameInstallInfo gameInfo, CoreModItem mod)
        {
            _diagnostics.LogInfo(Messages.nsk() + mod.Name + Messages.nsl());

            try
            {
                // We only remove the destination copies. We DO NOT delete staging.
                string destDir = string.IsNullOrEmpty(mod.TargetSubfolder) 
                    ? gameInfo.GamePath 
                    : Path.Combine(gameInfo.GamePath, mod.TargetSubfolder);

                foreach (var fileName in mod.FileNames)
                {
                    if (IsVoiceOrAiFile(fileName)) continue;
                    string destPath = Path.Combine(destDir, fileName);
                    if (File.Exists(destPath))
                    {
                        File.Delete(destPath);
                        _diagnostics.LogInfo(Messages.nsm() + fileName);
                    }
                    else if (Directory.Exists(destPath))
                    {
                        Directory.Delete(destPath, true);
                        _diagnostics.LogInfo(Messages.nsn() + fileName);
                    }
                }

                // The flag is cleared even when none of the names were present, so uninstalling an
                // item that was never installed still reports success.
                mod.IsInstalledInGame = false;
                _diagnostics.LogSuccess(Messages.nso() + mod.Name);
                return true;
            }
            catch (Exception ex)
            {
                _diagnostics.LogError(Messages.nsp() + mod.Name + Messages.kwr() + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Sets IsInstalledInGame on each item by probing the game folder; nothing is read from
        /// history. With no game info or a missing game folder, every item is marked not installed.
        /// Four named groups are tested first, in order, by a marker in the mod name or in any file
        /// name, and the first matching group decides. Other mods count as installed only if every
        /// non-filtered name exists under the destination folder.
        /// </summary>
        public void RefreshInstalledFlags(GameInstallInfo? gameInfo, List<CoreModItem> availableMods)
        {
            if (gameInfo == null || !Directory.Exists(gameInfo.GamePath))
            {
                foreach (var mod in availableMods) mod.IsInstalledInGame = false;
                return;
            }

            foreach (var mod in availableMods)
            {
                string destDir = string.IsNullOrEmpty(mod.TargetSubfolder) 
                    ? gameInfo.GamePath 
                    : Path.Combine(gameInfo.GamePath, mod.TargetSubfolder);

                // An item with no names is treated as not installed before any group test, so a
                // group marker in the name alone cannot mark it installed.
                if (mod.FileNames.Count == 0)
                {
                    mod.IsInstalledInGame = false;
                    continue;
                }

                // Within a group, the mod counts as installed if any one of the listed files
                // exists, not all of them. The probe uses the group's own file names, not the
                // mod's FileNames.
                if (mod.Name.Contains(Messages.mdk(), StringComparison.OrdinalIgnoreCase) || mod.FileNames.Any(f => f.Contains(Messages.mdk(), StringComparison.OrdinalIgnoreCase)))
                {
                    mod.IsInstalledInGame = File.Exists(Path.Combine(destDir, Messages.mdl())) ||
                                            File.Exists(Path.Combine(destDir, Messages.ksd())) ||
                                            File.Exists(Path.Combine(destDir, Messages.mdm()));
                }
                else if (mod.Name.Contains(Messages.mdn(), StringComparison.OrdinalIgnoreCase) || mod.FileNames.Any(f => f.Contains(Messages.mdn(), StringComparison.OrdinalIgnoreCase)))
                {
                    mod.IsInstalledInGame = File.Exists(Path.Combine(destDir, Messages.krx())) ||
                                            File.Exists(Path.Combine(destDir, Messages.ksa()));
                }
                else if (mod.Name.Contains(Messages.mdo(), StringComparison.OrdinalIgnoreCase) || mod.FileNames.Any(f => f.Contains(Messages.mdo(), StringComparison.OrdinalIgnoreCase)))
                {
                    mod.IsInstalledInGame = File.Exists(Path.Combine(destDir, Messages.kru())) ||
                                            File.Exists(Path.Combine(destDir, Messages.mdp()));
                }
                else if (mod.Name.Contains(Messages.mdq(), StringComparison.OrdinalIgnoreCase) || mod.FileNames.Any(f => f.Contains(Messages.mdq(), StringComparison.OrdinalIgnoreCase)))
                {
                    mod.IsInstalledInGame = File.Exists(Path.Combine(destDir, Messages.kqw())) ||
                                            File.Exists(Path.Combine(destDir, Messages.kra()));
                }
                else
                {
                    // All() on an empty sequence is true, so a mod whose names are all filtered
                    // out, e.g. only dispatchers.xml, is reported installed. DestinationType is
                    // not consulted, so InsideRpf mods are checked as loose names under the game
                    // folder.
                    bool allExist = mod.FileNames.Where(f => !IsVoiceOrAiFile(f)).All(f =>
                    {
                        string filePath = Path.Combine(destDir, f);
                        return File.Exists(filePath) || Directory.Exists(filePath);
                    });
                    mod.IsInstalledInGame = allExist;
                }
            }
        }

        /// <summary>
        /// Copies a mod's stored files flat into the destination folder, backing up each
        /// overwritten target and adding an entry to the history item. Listed names that exist as
        /// files are copied. If none qualify, every non-filtered top-level file in storage is
        /// copied instead. Folders are not copied on this route.
        /// </summary>
        private async Task InstallBuiltInModAsync(GameInstallInfo gameInfo, CoreModItem mod, ModHistoryItem historyItem)
        {
            string resolvedPath = GetModStorageFolder(mod);
            bool foundInProject = Directory.Exists(resolvedPath);

            if (foundInProject)
            {
                string destDir = string.IsNullOrEmpty(mod.TargetSubfolder) 
                    ? gameInfo.GamePath 
                    : Path.Combine(gameInfo.GamePath, mod.TargetSubfolder);

                if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);

                var filesToCopy = new List<string>();
                if (mod.FileNames != null && mod.FileNames.Count > 0)
                {
                    foreach (var name in mod.FileNames)
                    {
                        if (IsVoiceOrAiFile(name)) continue;
                        string candidate = Path.Combine(resolvedPath, name);
                        if (File.Exists(candidate)) filesToCopy.Add(candidate);
                    }
                }

                // Fallback example: FileNames lists "a.asi" but storage holds only "b.asi" and
                // "c.ini", so both of those are copied instead.
                if (filesToCopy.Count == 0)
                {
                    foreach (var candidate in Directory.GetFiles(resolvedPath, "*", SearchOption.TopDirectoryOnly))
                    {
                        if (!IsVoiceOrAiFile(Path.GetFileName(candidate))) filesToCopy.Add(candidate);
                    }
                }

                if (filesToCopy.Count > 0)
                {
                    foreach (var sourcePath in filesToCopy)
                    {
                        string fileName = Path.GetFileName(sourcePath);
                        string destPath = Path.Combine(destDir, fileName);

                        // The backup is requested before File.Copy overwrites the target, using
                        // the same game-relative path that is then recorded in InstalledFiles.
                        var backup = await _backupManager.CreateBackupAsync(gameInfo.GamePath, Path.Combine(mod.TargetSubfolder, fileName));
                        if (backup != null) historyItem.BackupEntries.Add(backup);
                        
                        File.Copy(sourcePath, destPath, true);
                        historyItem.InstalledFiles.Add(Path.Combine(mod.TargetSubfolder, fileName));
                        _diagnostics.LogSuccess(Messages.nro() + fileName);
                    }
                    return;
                }
            }

            // Reached when storage is missing or no file qualified. The history item then has no
            // entries, but InstallCoreModAsync still records it and returns true.
            _diagnostics.LogWarning(Messages.nrd() + mod.Name + Messages.nrp());
        }

        /// <summary>
        /// Recursively copies a folder tree, overwriting existing files and merging into existing
        /// folders. Filtering runs on full paths, so a source whose path contains "Voices"
        /// anywhere, even in a parent folder, is skipped entirely. Matching files and subfolders
        /// are skipped at every level.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            if (IsVoiceOrAiFile(sourceDir)) return;

            if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                if (IsVoiceOrAiFile(file)) continue;
                string destFile = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                if (IsVoiceOrAiFile(subDir)) continue;
                string destSubDir = Path.Combine(destDir, Path.GetFileName(subDir));
                CopyDirectory(subDir, destSubDir);
            }
        }

        /// <summary>
        /// Resolves a mod's storage folder in four steps and returns the first that exists. First a
        /// rooted StorageFolder. Then StorageFolder with four substrings replaced by one fixed
        /// value, joined to the application base directory. Then the Id-named subfolder of
        /// _modFilesDir. Then the first subfolder whose name contains the Id. When none exists, it
        /// returns the Id-named path anyway.
        /// </summary>
        private string GetModStorageFolder(CoreModItem mod)
        {
            if (!string.IsNullOrWhiteSpace(mod.StorageFolder) && Path.IsPathRooted(mod.StorageFolder) && Directory.Exists(mod.StorageFolder)) return mod.StorageFolder;

            if (!string.IsNullOrWhiteSpace(mod.StorageFolder))
            {
                // Leading slashes are stripped because Path.Combine treats a rooted second
                // argument as the whole result and would drop the base directory.
                string storageSub = mod.StorageFolder
                    .Replace(Messages.mdr(), Messages.kll())
                    .Replace(Messages.mds(), Messages.kll())
                    .Replace(Messages.mdt(), Messages.kll())
                    .Replace(Messages.mdu(), Messages.kll())
                    .TrimStart('\\', '/');
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, storageSub);
                if (Directory.Exists(folder)) return folder;
            }

            string storageFolder = Path.Combine(_modFilesDir, mod.Id);
            if (Directory.Exists(storageFolder)) return storageFolder;
            
            if (Directory.Exists(_modFilesDir))
            {
                // Each subfolder is tested by name with Equals or Contains, both case-insensitive,
                // and the first match in enumeration order wins. A short Id can therefore resolve
                // to a differently named folder, e.g. Id "ab12" matches "xab12y".
                var match = Directory.GetDirectories(_modFilesDir).FirstOrDefault(d => Path.GetFileName(d).Equals(mod.Id, StringComparison.OrdinalIgnoreCase) || Path.GetFileName(d).Contains(mod.Id, StringComparison.OrdinalIgnoreCase));
                if (match != null) return match;
            }
            // The returned path may not exist. LoadCoreModsAsync creates it for built-ins, while
            // the install and delete paths test for it first.
            return storageFolder;
        }

        /// <summary>
        /// Besides built-ins, a mod matches when its lowercased Id equals one of fourteen fixed
        /// values or its lowercased name contains one of sixteen fixed substrings. A null Id or
        /// name is replaced by one fixed value before comparing.
        /// </summary>
        private static bool IsVoiceOrAiMod(CoreModItem mod)
        {
            // Every built-in counts as a match. That is why built-ins are filtered out of the
            // loaded manifest and why DeleteCoreModAsync refuses them.
            if (mod.IsBuiltIn) return true;
            
            string id = mod.Id?.ToLowerInvariant() ?? Messages.kll();
            // Nine of these ten values are also used as Ids in BUILTIN_CORE_MODS.
            if (id == Messages.mdv() || id == Messages.mdw() || id == Messages.mdx() || id == Messages.mdy() || id == Messages.mdz() ||
                id == Messages.mea() || id == Messages.meb() || id == Messages.mec() || id == Messages.med() || id == Messages.mee())
                return true;

            if (id == Messages.mef() || id == Messages.meg() || id == Messages.meh() || id == Messages.mei())
                return true;

            string name = mod.Name?.ToLowerInvariant() ?? Messages.kll();
            if (name.Contains(Messages.mdv()) || name.Contains(Messages.mej()) || name.Contains(Messages.mdx()) || name.Contains(Messages.mdy()) ||
                name.Contains(Messages.mdz()) || name.Contains(Messages.mek()) || name.Contains(Messages.mea()) || name.Contains(Messages.mel()) ||
                name.Contains(Messages.meb()) || name.Contains(Messages.mem()) || name.Contains(Messages.mec()) || name.Contains(Messages.men()) ||
                name.Contains(Messages.med()) || name.Contains(Messages.meo()) || name.Contains(Messages.mep()) || name.Contains(Messages.meq()))
                return true;

            return false;
        }

        /// <summary>
        /// Decides which names to exclude from copying, uninstalling and the default installed
        /// check, for either a bare name or a full path. Null, empty or whitespace input counts as
        /// a match, so blank entries are skipped too. The "Voices" test runs on the whole string,
        /// so "C:\Packs\MyVoicesKit\a.asi" matches through a parent folder. The other tests look
        /// only at the leaf name: "SuperVoice_x.dll" matches, but "x_SuperVoice.dll" does not.
        /// </summary>
        private static bool IsVoiceOrAiFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return true;
            string leaf = Path.GetFileName(fileName);
            if (fileName.Contains("Voices", StringComparison.OrdinalIgnoreCase)) return true;
            if (leaf.Equals("Voices", StringComparison.OrdinalIgnoreCase)) return true;
            if (leaf.Equals("dispatchers.xml", StringComparison.OrdinalIgnoreCase)) return true;
            if (leaf.StartsWith("RealisticAmbient_", StringComparison.OrdinalIgnoreCase)) return true;
            if (leaf.StartsWith("SuperVoice_", StringComparison.OrdinalIgnoreCase)) return true;
            if (leaf.StartsWith("OptimezedVoice_", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Ten predefined mods, all targeting the game root with IsBuiltIn set. All are in every
        /// package except the third, which is excluded from the enhanced package. LoadCoreModsAsync
        /// copies their fields on each call but replaces StorageFolder. Several of their file names
        /// also serve as the group probes in RefreshInstalledFlags.
        /// </summary>
        private static readonly List<CoreModItem> BUILTIN_CORE_MODS = new List<CoreModItem>
        {
            new CoreModItem
            {
                Id = Messages.mdv(), Name = Messages.mev(), Description = Messages.mew(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mey(),
                FileNames = new List<string> { Messages.kqt(), Messages.kqu(), Messages.mez() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mfa(), Name = Messages.mfb(), Description = Messages.mfc(), Category = Messages.mfd(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfe(),
                FileNames = new List<string> { Messages.kqw(), Messages.kqx(), Messages.kqz(), Messages.kra() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mdx(), Name = Messages.mff(), Description = Messages.mfg(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfh(),
                FileNames = new List<string> { Messages.krb(), Messages.kqt() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = false, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mdy(), Name = Messages.mfi(), Description = Messages.mfj(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfk(),
                FileNames = new List<string> { Messages.mfl(), Messages.kqt() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mdz(), Name = Messages.mfm(), Description = Messages.mfn(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfo(),
                FileNames = new List<string> { Messages.kru(), Messages.krv() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mea(), Name = Messages.mfp(), Description = Messages.mfq(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfr(),
                FileNames = new List<string> { Messages.ksa(), Messages.ksb() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.meb(), Name = Messages.mfs(), Description = Messages.mft(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfu(),
                FileNames = new List<string> { Messages.ksd(), Messages.kse() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mec(), Name = Messages.mfv(), Description = Messages.mfw(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mfx(),
                FileNames = new List<string> { Messages.mfy(), Messages.mfz() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.med(), Name = Messages.mga(), Description = Messages.mgb(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mgc(),
                FileNames = new List<string> { Messages.mgd(), Messages.mge() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            },
            new CoreModItem
            {
                Id = Messages.mee(), Name = Messages.mgf(), Description = Messages.mgg(), Category = Messages.mex(),
                DestinationType = ModDestinationType.GameRoot, TargetSubfolder = Messages.kll(), StorageFolder = Messages.mgh(),
                FileNames = new List<string> { Messages.mgi(), Messages.mgj(), Messages.mgk() },
                IsIncludedInLegacyPackage = true, IsIncludedInEnhancedPackage = true, IsIncludedInFullPackage = true, IsBuiltIn = true
            }
        };
    }
}
