/*
 * Keeps a per-game-folder record of installed mods in history.json and uses it to uninstall mods
 * and to move everything non-original out of the game folder into a dated backup folder.
 * Uninstalling first resolves a record from history, a caller-supplied item, the id's prefix or
 * the catalogue JSON files next to the application. RemoveModAsync then deletes the recorded
 * paths, pack folders, DLC list entries, archive entries and script files, restores per-mod
 * backups through IBackupStore, prunes the catalogues and rewrites history. The full backup reads
 * a manifest of original game files to decide what to move, restores every recorded per-mod
 * backup, then deletes the backup store and history.json. RecordHistoryAsync and UninstallModAsync
 * load history through a variant that returns null on a parse failure and stop there, so they
 * never overwrite a file they could not read.
 */
using App.Notifications;
using CodeWalker.GameFiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.Services;
using Messages = BindingMetadata.Messages;

namespace Bindings;

/// <summary>
/// All persistent state lives in files: history.json under the game folder and the catalogue JSON
/// files beside the application. Each method re-reads what it needs, so nothing is cached between
/// calls.
/// </summary>
public class ModManager : IModHistoryStore
{
    /// <summary>
    /// Receives every progress line, warning and error; most failures in this class are logged here
    /// and swallowed rather than thrown.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// Restores the per-mod BackupEntries recorded in history, both on uninstall and at the end of
    /// a full backup, and is told to delete its store once the full backup has restored them.
    /// </summary>
    private readonly IBackupStore _backupStore;
    /// <summary>
    /// Called with each DLC name just before the local list file is edited, both in the
    /// cleanup-name step and in the XML revert step of removal.
    /// </summary>
    private readonly IDlcListService _dlcService;

    /// <summary>
    /// Only stores the three services; no file is touched until a method runs.
    /// </summary>
    public ModManager(ILogger logger, IBackupStore backupStore, IDlcListService dlcService)
    {
        _logger = logger;
        _backupStore = backupStore;
        _dlcService = dlcService;
    }

    /// <summary>
    /// Загрузка истории из файла
    /// </summary>
    public async Task<List<ModHistoryItem>> LoadHistoryAsync(string gtaPath)
    {
        // An unreadable history.json gives an empty list too, never null.
        return await ReadHistoryAsync(gtaPath) ?? new List<ModHistoryItem>();
    }

    /// <summary>
    /// As LoadHistoryAsync, but an unreadable history.json gives null, so that a caller which saves
    /// the list afterwards does not overwrite the file's records.
    /// </summary>
    private async Task<List<ModHistoryItem>?> ReadHistoryAsync(string gtaPath)
    {
        // File I/O runs on the thread pool. A missing file or a file holding the JSON literal null
        // give an empty list, so callers can change the result directly.
        return await Task.Run<List<ModHistoryItem>?>(() =>
        {
            // A missing history.json is not an error: it gives an empty list, so the first record
            // or uninstall starts from nothing.
            var historyPath = Path.Combine(gtaPath, "history.json");
            if (!File.Exists(historyPath))
                return new List<ModHistoryItem>();

            try
            {
                return JsonConvert.DeserializeObject<List<ModHistoryItem>>(File.ReadAllText(historyPath, Encoding.UTF8)) ?? new List<ModHistoryItem>();
            }
            catch (Exception ex)
            {
                // The null return marks the file as unreadable, unlike an empty list, which means
                // there are no records.
                _logger.LogError(Messages.HistoryLoadFailed() + ex.Message, ex);
                return null;
            }
        });
    }

    /// <summary>
    /// Сохранение истории в файл
    /// </summary>
    public async Task SaveHistoryAsync(string gtaPath, List<ModHistoryItem> history)
    {
        // The whole list is serialized and written in one call, replacing the file. Any error,
        // including a missing game folder, is logged and not rethrown, so the returned task
        // completes normally either way.
        await Task.Run(() =>
        {
            try
            {
                var historyPath = Path.Combine(gtaPath, "history.json");
                var newHistoryJson = JsonConvert.SerializeObject(history, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(historyPath, newHistoryJson, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                _logger.LogError(Messages.HistorySaveFailed() + ex.Message, ex);
            }
        });
    }

    /// <summary>
    /// Добавляет (или заменяет) запись мода в истории
    /// </summary>
    public async Task RecordHistoryAsync(string gtaPath, ModHistoryItem historyItem)
    {
        // Uses ReadHistoryAsync rather than LoadHistoryAsync, so a history.json that fails to
        // parse is left as it is and this record is dropped instead of replacing all the others.
        var history = await ReadHistoryAsync(gtaPath);
        if (history == null) return;
        // Replacement matches Id with ordinal, case-sensitive equality, unlike the
        // case-insensitive lookup in UninstallModAsync. The new item is appended, so a replaced
        // record moves to the end of the list.
        history.RemoveAll(m => m.Id == historyItem.Id);
        history.Add(historyItem);
        await SaveHistoryAsync(gtaPath, history);
        // Logged once SaveHistoryAsync returns, whether or not its write succeeded, since that
        // method reports write errors only through the logger.
        _logger.LogSuccess(Messages.HistoryRecorded() + historyItem.ModName + Messages.HistoryRecordedSuffix());
    }

    /// <summary>
    /// Ищет мод в истории по ID и удаляет его.
    /// </summary>
    public async Task<bool> UninstallModAsync(string gtaPath, string modId, ModHistoryItem? memoryItem = null)
    {
        _logger.Log($"🔍 Начинаем удаление '{modId}'...");

        // An unreadable history.json ends the uninstall here with false, before any file is
        // deleted.
        var history = await ReadHistoryAsync(gtaPath);
        if (history == null) return false;
        // Lookup order is history by Id ignoring case, then the caller's in-memory item, then a
        // record built from the id prefix, then the catalogue JSON files. The first source that
        // yields an item wins.
        ModHistoryItem? modToUninstall = history.FirstOrDefault(m => string.Equals(m.Id, modId, StringComparison.OrdinalIgnoreCase));

        // The caller's item is only a fallback; a matching history record always takes precedence
        // over it.
        if (modToUninstall == null && memoryItem != null)
        {
            modToUninstall = memoryItem;
        }

        if (modToUninstall == null)
        {
            // A DLC-prefixed id with no record gets a synthetic AddonDlc record whose name is the
            // id minus its first four characters, trimmed. Its single installed path is the pack
            // folder under ModsFolderName, and its list modification lets step 4 of RemoveModAsync
            // drop the pack's list entry.
            if (modId.StartsWith(Messages.DlcIdPrefix(), StringComparison.OrdinalIgnoreCase))
            {
                var dlcName = modId.Substring(4).Trim();
                modToUninstall = new ModHistoryItem
                {
                    Id = modId,
                    ModName = dlcName,
                    ModType = ModType.AddonDlc,
                    InstalledFiles = new List<string> { Path.Combine(GameDirectoryService.ModsFolderName, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, dlcName) },
                    XmlModifications = new List<XmlModificationEntry> { new XmlModificationEntry { InternalPath = GameDirectoryService.DlcListFileName, AddedLine = $"<Item>{dlcName}</Item>" } }
                };
            }
            else if (modId.StartsWith("Script:", StringComparison.OrdinalIgnoreCase))
            {
                // "Script:" is seven characters long, so Substring(7) keeps the rest; for example
                // "Script: Foo.dll" gives "Foo.dll" after Trim. The three candidate paths are the
                // scripts folder, its sources subfolder and the game root, each later joined to
                // gtaPath in step 1.
                var scriptName = modId.Substring(7).Trim();
                modToUninstall = new ModHistoryItem
                {
                    Id = modId,
                    ModName = scriptName,
                    ModType = ModType.Script,
                    InstalledFiles = new List<string>
                    {
                        Path.Combine(GameDirectoryService.ScriptHookScriptsDir, scriptName),
                        Path.Combine(GameDirectoryService.ScriptHookScriptsDir, GameDirectoryService.SourcesDir, scriptName),
                        scriptName
                    }
                };
            }
            else
            {
                // Поиск по спискам модов
                modToUninstall = FindModInHistory(modId);
            }
        }

        // Reached when no source matched, including a plain id absent from every catalogue file or
        // a catalogue that failed to parse.
        if (modToUninstall == null)
        {
            _logger.LogError($"❌ Мод не найден: {modId}", null);
            return false;
        }

        // The removal runs on the thread pool; Task.Run unwraps the inner Task<bool>, so the
        // caller gets RemoveModAsync's own result. The history list passed in is the one read
        // above, which removal edits and saves at its end.
        return await Task.Run(() => RemoveModAsync(gtaPath, modId, modToUninstall, history));
    }

    /// <summary>
    /// Removal runs in a fixed order: recorded paths, pack folders and DLC list entries, XML list
    /// reverts, archive entries for replacements, script files, backup restore, catalogue pruning
    /// and finally history.json. Most steps catch their own errors and continue. An exception that
    /// escapes them lands in the outer catch, returns false and leaves history.json unsaved even if
    /// files were already deleted.
    /// </summary>
    private async Task<bool> RemoveModAsync(string gtaPath, string modId, ModHistoryItem modToUninstall, List<ModHistoryItem> history)
    {
        try
        {
            // 1. Удаляем ТОЛЬКО файлы этого мода из записей InstalledFiles
            if (modToUninstall.InstalledFiles != null)
            {
                // Each entry is tried on its own, so one locked or missing path does not stop the
                // rest; failures become warnings.
                foreach (var relativeFile in modToUninstall.InstalledFiles)
                {
                    try
                    {
                        // Rooted entries are used as given and relative ones are resolved under
                        // gtaPath, so a record can name paths outside the game folder.
                        var targetPath = Path.IsPathRooted(relativeFile)
                            ? relativeFile
                            : Path.Combine(gtaPath, relativeFile);

                        // A path is checked as a file first, then as a directory, which is removed
                        // recursively; a path that is neither is skipped without a message.
                        if (File.Exists(targetPath))
                        {
                            File.Delete(targetPath);
                            _logger.Log($"  🗑️ Удален файл: {relativeFile}");
                        }
                        else if (Directory.Exists(targetPath))
                        {
                            Directory.Delete(targetPath, true);
                            _logger.Log($"  🗑️ Удалена папка: {relativeFile}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning($"  ⚠️ Не удалось удалить {relativeFile}: {ex.Message}");
                    }
                }
            }

            // 2. Очистка физических папок по названию мода
            string? modNameToClean = null;
            // The cleanup name is ModName for add-on DLCs. For other types it is the text of the
            // first <Item>…</Item> in a modification that targets DlcListFileName. The match is
            // non-greedy, so "<Item>a</Item><Item>b</Item>" gives "a".
            if (modToUninstall.ModType == ModType.AddonDlc || modId.StartsWith(Messages.DlcIdPrefix(), StringComparison.OrdinalIgnoreCase))
            {
                // Synthetic DLC records and AddonDlc records built from catalogue files both set
                // ModName, which then names the folders, list entry and config files below.
                modNameToClean = modToUninstall.ModName;
            }
            else
            {
                // Only the first modification whose InternalPath contains DlcListFileName,
                // ignoring case, supplies the cleanup name; later ones are handled in step 4.
                var addedEntry = modToUninstall.XmlModifications?.FirstOrDefault(x => x.InternalPath.Contains(GameDirectoryService.DlcListFileName, StringComparison.OrdinalIgnoreCase));

                if (addedEntry != null)
                {
                    var match = Regex.Match(addedEntry.AddedLine, @"<Item>(.*?)</Item>", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        modNameToClean = match.Groups[1].Value.Trim();
                    }
                }
            }

            // A null or empty name skips the pack folders, the DLC list calls and the config files
            // entirely; step 4 can still remove list entries named in XmlModifications.
            if (!string.IsNullOrEmpty(modNameToClean))
            {
                // Covers the pack folder both with and without the ModsFolderName prefix, each
                // with and without DlcRpfExt appended. Only directories are checked here, and
                // delete errors are ignored.
                var pathsToClean = new[]
                {
                    Path.Combine(gtaPath, GameDirectoryService.ModsFolderName, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, modNameToClean),
                    Path.Combine(gtaPath, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, modNameToClean),
                    Path.Combine(gtaPath, GameDirectoryService.ModsFolderName, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, modNameToClean + GameDirectoryService.DlcRpfExt),
                    Path.Combine(gtaPath, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, modNameToClean + GameDirectoryService.DlcRpfExt)
                };

                // Each existing folder is deleted recursively; a failure is ignored without a
                // warning, and the remaining candidates are still tried.
                foreach (var folderToClean in pathsToClean)
                {
                    if (Directory.Exists(folderToClean))
                    {
                        try
                        {
                            Directory.Delete(folderToClean, true);
                            _logger.Log($"  🗑️ Удалена физическая папка: {folderToClean}");
                        }
                        catch { }
                    }
                }

                // 3. Отключаем DLC и убираем запись из списка DLC
                try
                {
                    // Both calls share one try block, so if RemoveDlcListEntryAsync throws, the list entry
                    // for this name is left in place.
                    await _dlcService.RemoveDlcListEntryAsync(gtaPath, modNameToClean);
                    // Edits the list file under DlcListFolder in the game folder, writing it only
                    // when a matching element was found.
                    RemoveDlcListEntry(gtaPath, modNameToClean);
                }
                catch (Exception ex)
                {
                    // A failure here does not stop the config cleanup below or any later step.
                    _logger.LogWarning(Messages.DlcDisableFailed() + modNameToClean + Messages.DlcDisableFailedSeparator() + ex.Message);
                }

                // Config file names come from the same cleanup name in two places, the
                // DlcConfigSubfolder and the DlcConfigFolder itself; each is deleted only if it
                // exists, and errors are ignored.
                var configFiles = new[]
                {
                    Path.Combine(gtaPath, Messages.DlcConfigFolder(), Messages.DlcConfigSubfolder(), modNameToClean + Messages.DlcConfigExt()),
                    Path.Combine(gtaPath, Messages.DlcConfigFolder(), modNameToClean + Messages.DlcConfigExt())
                };

                foreach (var configFile in configFiles)
                {
                    if (File.Exists(configFile))
                    {
                        try
                        {
                            File.Delete(configFile);
                            _logger.Log(Messages.DlcConfigRemoved() + configFile);
                        }
                        catch { }
                    }
                }
            }

            // 4. Отмена XML-изменений в update.rpf
            if (modToUninstall.XmlModifications != null)
            {
                foreach (var modification in modToUninstall.XmlModifications)
                {
                    try
                    {
                        // Only modifications aimed at the DLC list are reverted; any other
                        // XmlModifications entry is skipped, so this step undoes nothing else.
                        if (!modification.InternalPath.Contains(GameDirectoryService.DlcListFileName, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Case-insensitive and non-greedy, so "<item> Foo </item>" yields "Foo"
                        // after Trim, and only the first Item in AddedLine is used. For an
                        // AddonDlc record this name may equal the one handled in step 3; the local
                        // list file is then rewritten only if a match still remains.
                        var match = Regex.Match(modification.AddedLine, @"<Item>(.*?)</Item>", RegexOptions.IgnoreCase);
                        if (!match.Success)
                            continue;

                        var dlcName = match.Groups[1].Value.Trim();
                        // Same pair of calls as step 3; an error is logged with the modification's
                        // InternalPath and the loop moves on to the next modification.
                        await _dlcService.RemoveDlcListEntryAsync(gtaPath, dlcName);
                        RemoveDlcListEntry(gtaPath, dlcName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(Messages.XmlRevertFailed() + modification.InternalPath + ": " + ex.Message);
                    }
                }
            }

            // 5. Очистка записей в RPF для замен
            if (modToUninstall.ModType == ModType.Replace)
            {
                // Archive entries are matched by ModName, so for records built from catalogue
                // files this is the vehicle, map or ped Name.
                RemoveRpfEntries(gtaPath, modToUninstall.ModName);

                // Only the DlcConfigSubfolder location is tried for replacements, unlike the two
                // locations used for the cleanup name above.
                var configPath = Path.Combine(gtaPath, Messages.DlcConfigFolder(), Messages.DlcConfigSubfolder(), modToUninstall.ModName + Messages.DlcConfigExt());
                if (File.Exists(configPath))
                {
                    try
                    {
                        File.Delete(configPath);
                        _logger.Log(Messages.ReplaceConfigRemoved() + configPath);
                    }
                    catch { }
                }
            }

            // 6. Удаление ScriptHookVDotNet скриптов
            if (modToUninstall.ModType == ModType.Script || modId.StartsWith("Script:", StringComparison.OrdinalIgnoreCase))
            {
                // The id prefix also triggers this step, so a Script: id removes script files even
                // when its record carries another ModType.
                RemoveScriptFiles(gtaPath, modToUninstall.ModName);
            }

            // Восстановление бэкапов (файлов, затертых при установке)
            if (modToUninstall.BackupEntries != null)
            {
                // Backups are restored after all deletions. If a backed-up path also appears in
                // InstalledFiles, restoring earlier would let step 1 delete the restored original
                // again.
                foreach (var backup in modToUninstall.BackupEntries)
                {
                    await _backupStore.RestoreBackupAsync(gtaPath, backup);
                }
            }

            // Catalogue entries are removed by the record's Id and ModName, not by the requested
            // modId, so a record found through a SpawnName or FolderName match is still pruned by
            // its own Id.
            RemoveFromModLists(modToUninstall.Id, modToUninstall.ModName);

            // Удаляем из history.json
            history.RemoveAll(m =>
                string.Equals(m.Id, modToUninstall.Id, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(m.Id, modId, StringComparison.OrdinalIgnoreCase));
            // Both the record's Id and the requested modId were removed above, because a record
            // from a catalogue file can carry an Id that differs from the text the caller passed.
            // Saving comes last, so history still lists the mod if an earlier step threw out of
            // this try.
            await SaveHistoryAsync(gtaPath, history);

            _logger.LogSuccess($"✅ Мод '{modToUninstall.ModName}' полностью удален и файлы ассетов восстановлены в гетто.");

            return true;
        }
        catch (Exception ex)
        {
            // Reached only by exceptions the step-level catches do not cover; the method then
            // reports false and history.json keeps its record.
            _logger.LogError($"❌ Ошибка при удалении мода: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Ищет мод в списках модов по имени или ID
    /// </summary>
    private ModHistoryItem? FindModInHistory(string modNameOrId)
    {
        // Catalogue files are read from the application's base directory, not from the game
        // folder, and are searched in turn: vehicles, maps, peds, scripts. The first match
        // returns; a file that is missing or fails to parse is skipped without a message.
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;

        try
        {
            // 1. Поиск в vehiclesMods.json
            var vehiclesPath = Path.Combine(baseDir, "vehiclesMods.json");
            if (File.Exists(vehiclesPath))
            {
                var vehicles = JsonConvert.DeserializeObject<List<VehicleModItem>>(File.ReadAllText(vehiclesPath, Encoding.UTF8));
                // Vehicles match on Id, SpawnName or Name, all ignoring case.
                var vehicle = vehicles?.FirstOrDefault(m =>
                    string.Equals(m.Id, modNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(m.SpawnName, modNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(m.Name, modNameOrId, StringComparison.OrdinalIgnoreCase));
                if (vehicle != null)
                {
                    // Addon vehicles become AddonDlc records pointing at a pack folder named after
                    // SpawnName; every other install mode becomes Replace with the vehicle's own
                    // FilePaths. InstalledAt is set to the current UTC time.
                    var isAddon = vehicle.InstallMode == VehicleInstallMode.Addon;
                    return new ModHistoryItem
                    {
                        Id = vehicle.Id,
                        ModName = vehicle.Name,
                        ModType = isAddon ? ModType.AddonDlc : ModType.Replace,
                        Author = "",
                        InstalledAt = DateTime.UtcNow,
                        InstalledFiles = isAddon 
                            ? new List<string> { Path.Combine(GameDirectoryService.ModsFolderName, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, vehicle.SpawnName) } 
                            : vehicle.FilePaths ?? new List<string>(),
                        XmlModifications = isAddon 
                            ? new List<XmlModificationEntry> { new XmlModificationEntry { InternalPath = GameDirectoryService.DlcListFileName, AddedLine = $"<Item>{vehicle.SpawnName}</Item>" } } 
                            : new List<XmlModificationEntry>()
                    };
                }
            }
        }
        catch { }

        try
        {
            // 2. Поиск в mapsMods.json
            var mapsPath = Path.Combine(baseDir, "mapsMods.json");
            if (File.Exists(mapsPath))
            {
                var maps = JsonConvert.DeserializeObject<List<MapModItem>>(File.ReadAllText(mapsPath, Encoding.UTF8));
                // Maps match on Id, FolderName or Name, ignoring case.
                var map = maps?.FirstOrDefault(m =>
                    string.Equals(m.Id, modNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(m.FolderName, modNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(m.Name, modNameOrId, StringComparison.OrdinalIgnoreCase));
                if (map != null)
                {
                    // MapType maps to ModType as AddonDlc to AddonDlc, Ymap to Replace and any
                    // other value to Interior. Only AddonDlc maps get an installed path and a list
                    // modification, built from FolderName, so removing an Interior map deletes no
                    // files and only prunes catalogue and history entries.
                    var isAddon = map.MapType == MapType.AddonDlc;
                    return new ModHistoryItem
                    {
                        Id = map.Id,
                        ModName = map.Name,
                        ModType = isAddon ? ModType.AddonDlc : (map.MapType == MapType.Ymap ? ModType.Replace : ModType.Interior),
                        Author = "",
                        InstalledAt = map.InstalledAt,
                        InstalledFiles = isAddon
                            ? new List<string> { Path.Combine(GameDirectoryService.ModsFolderName, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, map.FolderName) }
                            : new List<string>(),
                        XmlModifications = isAddon
                            ? new List<XmlModificationEntry> { new XmlModificationEntry { InternalPath = GameDirectoryService.DlcListFileName, AddedLine = $"<Item>{map.FolderName}</Item>" } }
                            : new List<XmlModificationEntry>()
                    };
                }
            }
        }
        catch { }

        try
        {
            // 3. Поиск в pedsMods.json
            var pedsPath = Path.Combine(baseDir, "pedsMods.json");
            if (File.Exists(pedsPath))
            {
                var peds = JsonConvert.DeserializeObject<List<PedModItem>>(File.ReadAllText(pedsPath, Encoding.UTF8));
                // Peds match on Id or Name only and always become Replace records, so removing one
                // also runs the archive cleanup of step 5 under the ped's Name.
                var ped = peds?.FirstOrDefault(m =>
                    string.Equals(m.Id, modNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(m.Name, modNameOrId, StringComparison.OrdinalIgnoreCase));
                if (ped != null)
                {
                    return new ModHistoryItem
                    {
                        Id = ped.Id,
                        ModName = ped.Name,
                        ModType = ModType.Replace,
                        Author = "",
                        InstalledAt = DateTime.UtcNow,
                        InstalledFiles = ped.FilePaths ?? new List<string>()
                    };
                }
            }
        }
        catch { }

        try
        {
            // 4. Поиск в scriptsMods.json
            var scriptsPath = Path.Combine(baseDir, "scriptsMods.json");
            if (File.Exists(scriptsPath))
            {
                var scripts = JsonConvert.DeserializeObject<List<ScriptModItem>>(File.ReadAllText(scriptsPath, Encoding.UTF8));
                // Scripts match on Id or Name and become Script records, which makes step 6 search
                // for files named after the script's Name.
                var script = scripts?.FirstOrDefault(m =>
                    string.Equals(m.Id, modNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(m.Name, modNameOrId, StringComparison.OrdinalIgnoreCase));
                if (script != null)
                {
                    return new ModHistoryItem
                    {
                        Id = script.Id,
                        ModName = script.Name,
                        ModType = ModType.Script,
                        Author = "",
                        InstalledAt = script.InstalledDate,
                        InstalledFiles = script.FilePaths ?? new List<string>()
                    };
                }
            }
        }
        catch { }

        // Null here makes UninstallModAsync log the mod as not found.
        return null;
    }

    /// <summary>
    /// Удаляет запись мода из списков модов (машины, педы, карты, скрипты)
    /// </summary>
    private void RemoveFromModLists(string modId, string modName)
    {
        // Mirrors the lookup in FindModInHistory but deletes every matching entry instead of
        // returning the first. Id is compared with modId and the name fields with modName, so any
        // other entry with the same name is removed as well. A file is rewritten only when
        // RemoveAll removed something; a null parse result becomes an empty list and leaves the
        // file untouched.
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;

        try
        {
            var vehiclesPath = Path.Combine(baseDir, "vehiclesMods.json");
            if (File.Exists(vehiclesPath))
            {
                var vehicles = JsonConvert.DeserializeObject<List<VehicleModItem>>(File.ReadAllText(vehiclesPath, Encoding.UTF8)) ?? new List<VehicleModItem>();
                if (vehicles.RemoveAll(m =>
                        string.Equals(m.Id, modId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(m.SpawnName, modName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(m.Name, modName, StringComparison.OrdinalIgnoreCase)) > 0)
                {
                    File.WriteAllText(vehiclesPath, JsonConvert.SerializeObject(vehicles, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
                }
            }
        }
        catch { }

        try
        {
            var pedsPath = Path.Combine(baseDir, "pedsMods.json");
            if (File.Exists(pedsPath))
            {
                var peds = JsonConvert.DeserializeObject<List<PedModItem>>(File.ReadAllText(pedsPath, Encoding.UTF8)) ?? new List<PedModItem>();
                if (peds.RemoveAll(m =>
                        string.Equals(m.Id, modId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(m.Name, modName, StringComparison.OrdinalIgnoreCase)) > 0)
                {
                    File.WriteAllText(pedsPath, JsonConvert.SerializeObject(peds, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
                }
            }
        }
        catch { }

        try
        {
            var mapsPath = Path.Combine(baseDir, "mapsMods.json");
            if (File.Exists(mapsPath))
            {
                var maps = JsonConvert.DeserializeObject<List<MapModItem>>(File.ReadAllText(mapsPath, Encoding.UTF8)) ?? new List<MapModItem>();
                if (maps.RemoveAll(m =>
                        string.Equals(m.Id, modId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(m.FolderName, modName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(m.Name, modName, StringComparison.OrdinalIgnoreCase)) > 0)
                {
                    File.WriteAllText(mapsPath, JsonConvert.SerializeObject(maps, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
                }
            }
        }
        catch { }

        try
        {
            var scriptsPath = Path.Combine(baseDir, "scriptsMods.json");
            if (File.Exists(scriptsPath))
            {
                var scripts = JsonConvert.DeserializeObject<List<ScriptModItem>>(File.ReadAllText(scriptsPath, Encoding.UTF8)) ?? new List<ScriptModItem>();
                if (scripts.RemoveAll(m =>
                        string.Equals(m.Id, modId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(m.Name, modName, StringComparison.OrdinalIgnoreCase)) > 0)
                {
                    File.WriteAllText(scriptsPath, JsonConvert.SerializeObject(scripts, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Убирает записи мода из вложенных архивов RPF
    /// </summary>
    private void RemoveRpfEntries(string gtaPath, string modName)
    {
        // Any failure, from key loading to entry deletion, ends the cleanup with one warning, and
        // the uninstall continues.
        try
        {
            var rpfPath = Path.Combine(gtaPath, GameDirectoryService.ModsFolderName, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName, Messages.RpfContainerFolder(), Messages.RpfContainerFile());
            // The container path is fixed under the mods pack folder; when that file is absent the
            // step does nothing.
            if (!File.Exists(rpfPath))
                return;

            // Called before the archive is opened and scanned, so the key loader has run for this
            // game folder.
            EnsureKeysLoaded(gtaPath);

            var rpf = new RpfFile(rpfPath, Path.GetFileName(rpfPath));
            // Both scan callbacks are no-ops, so its progress and error messages are discarded.
            rpf.ScanStructure(_ => { }, _ => { });
            if (rpf.Encryption == RpfEncryption.NG)
            {
                rpf.Encryption = RpfEncryption.OPEN;
            }

            // Names are compared in lower case against NameLower. For example a ModName of " Foo "
            // becomes "foo", matching an entry named exactly "foo" or one that starts with "foo"
            // followed by one of the three separators; other names that merely begin with "foo" do
            // not match.
            var folderPrefix = modName.Trim().ToLowerInvariant();
            if (rpf.Children != null)
            {
                // Only the root file list of each child archive is searched; entries in subfolders
                // of a child are not examined.
                foreach (var child in rpf.Children)
                {
                    if (child.Root.Files == null)
                        continue;

                    // Matches are copied with ToList before deleting, so the root's file
                    // collection is not enumerated while entries are removed from it.
                    var entriesToRemove = child.Root.Files.Where(f =>
                        f.NameLower.StartsWith(folderPrefix + Messages.NameSeparatorA()) ||
                        f.NameLower.StartsWith(folderPrefix + Messages.NameSeparatorB()) ||
                        f.NameLower.StartsWith(folderPrefix + Messages.NameSeparatorC()) ||
                        f.NameLower == folderPrefix).ToList();

                    foreach (var entry in entriesToRemove)
                    {
                        RpfFile.DeleteEntry(entry);
                        _logger.Log(Messages.RpfEntryRemoved() + entry.Name + Messages.RpfEntryRemovedSuffix());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.RpfCleanupFailed() + ex.Message);
        }
    }

    /// <summary>
    /// Удалить файлы ScriptHookVDotNet скрипта
    /// </summary>
    private void RemoveScriptFiles(string gtaPath, string scriptName)
    {
        try
        {
            // Files are matched by base name, so "Foo.dll" becomes "Foo", and the search pattern
            // is that base name plus ScriptSearchSuffix.
            var baseName = Path.GetFileNameWithoutExtension(scriptName);
            var folders = new[]
            {
                Path.Combine(gtaPath, GameDirectoryService.ScriptHookScriptsDir),
                Path.Combine(gtaPath, GameDirectoryService.ScriptHookScriptsDir, GameDirectoryService.SourcesDir),
                gtaPath
            };

            // The same three folders as in the synthetic Script record's paths are searched;
            // folders that do not exist are skipped.
            foreach (var folder in folders)
            {
                if (!Directory.Exists(folder))
                    continue;

                foreach (var file in Directory.GetFiles(folder, baseName + Messages.ScriptSearchSuffix()))
                {
                    var ext = Path.GetExtension(file).ToLowerInvariant();
                    // The extension is lower-cased before comparison, so the four ScriptExtension
                    // values can match only if they are lower case themselves.
                    if (ext == Messages.ScriptExtensionA() || ext == Messages.ScriptExtensionB() || ext == Messages.ScriptExtensionC() || ext == Messages.ScriptExtensionD())
                    {
                        try
                        {
                            File.Delete(file);
                            _logger.Log(Messages.ScriptFileRemoved() + file);
                        }
                        catch { }
                    }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Does nothing for a blank or missing folder. The edition flag here checks only the two
    /// executables, while RunBackupAsync also looks at the folder path. The two callbacks pass the
    /// loader's messages to the logger, errors as warnings.
    /// </summary>
    private void EnsureKeysLoaded(string gtaPath)
    {
        if (string.IsNullOrEmpty(gtaPath) || !Directory.Exists(gtaPath))
            return;

        var isEnhanced = File.Exists(Path.Combine(gtaPath, Messages.GameExecutable())) || File.Exists(Path.Combine(gtaPath, Messages.EnhancedExecutable()));
        GTA5Keys.EnsureLoaded(gtaPath, isEnhanced, null, OnKeysLog, OnKeysError);
    }

    /// <summary>
    /// Переносит все не оригинальные файлы игры в папку бэкапа
    /// </summary>
    public async Task<bool> BackupDirectoryAsync(string gtaPath)
    {
        // The log line is written on the caller's thread before the work moves to the thread pool.
        _logger.Log(Messages.BackupStarting());
        return await Task.Run(() => RunBackupAsync(gtaPath));
    }

    /// <summary>
    /// Moves non-original content into a new folder inside the game folder, in this order: whole
    /// mod folders, unlisted root folders and files, unlisted DLC packs and unlisted top-level
    /// update files. It then restores per-mod backups from history, deletes the backup store and
    /// history.json, checks required files, and drops the backup folder if nothing was moved. Only
    /// an unexpected exception makes it return false; individual move failures become warnings or
    /// are ignored.
    /// </summary>
    private async Task<bool> RunBackupAsync(string gtaPath)
    {
        try
        {
            if (!Directory.Exists(gtaPath))
            {
                _logger.LogError(Messages.BackupSourceMissing() + gtaPath, null);
                return false;
            }

            // The folder name uses local time through BackupDateFormat; two runs that format to
            // the same text share one folder, and the moves then merge into it, replacing
            // same-named files.
            var backupName = Messages.BackupFolderPrefix() + DateTime.Now.ToString(Messages.BackupDateFormat());
            var backupDir = Path.Combine(gtaPath, backupName);
            var movedFiles = 0;
            var movedFolders = 0;

            // Edition is Enhanced if either executable exists or the path contains
            // EnhancedPathMarker; the flag only chooses which manifest names are searched and
            // which edition is logged.
            var isEnhanced = File.Exists(Path.Combine(gtaPath, Messages.GameExecutable())) ||
                             File.Exists(Path.Combine(gtaPath, Messages.EnhancedExecutable())) ||
                             gtaPath.Contains(Messages.EnhancedPathMarker(), StringComparison.OrdinalIgnoreCase);
            _logger.Log(Messages.EditionDetected() + (isEnhanced ? Messages.EnhancedEdition() : Messages.LegacyEdition()));

            var manifestPath = FindManifestFile(isEnhanced);
            // All four sets ignore case: every manifest path, single-segment root names, the first
            // segment of every line, and original DLC pack names.
            var manifestEntries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var rootFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var rootEntries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var manifestDlcPacks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Without a manifest all four sets stay empty, which disables the extra-folder scan,
            // the DLC-pack scan and the update-file scan, and switches root files to the fixed
            // loose-file list.
            if (!string.IsNullOrEmpty(manifestPath) && File.Exists(manifestPath))
            {
                _logger.Log(Messages.ManifestLoaded() + Path.GetFileName(manifestPath));
                foreach (var line in File.ReadAllLines(manifestPath))
                {
                    var trimmed = line.Trim();
                    // Blank lines and lines starting with either comment prefix are ignored.
                    if (string.IsNullOrWhiteSpace(trimmed) || trimmed.StartsWith(Messages.ManifestCommentPrefix()) || trimmed.StartsWith(Messages.ManifestAltCommentPrefix()))
                        continue;

                    // Paths are normalised to backslashes with no leading separator; for example
                    // "/a/b/c.bin" becomes "a\b\c.bin" and adds "a" to rootEntries.
                    var relative = trimmed.TrimStart('\\', '/').Replace('/', '\\');
                    manifestEntries.Add(relative);
                    var parts = relative.Split('\\', StringSplitOptions.RemoveEmptyEntries);
                    // A one-segment line such as "d.dll" names something in the game root; it goes
                    // into both rootFiles and rootEntries, since the line alone does not say
                    // whether it is a file or a folder.
                    if (parts.Length == 1)
                    {
                        rootFiles.Add(parts[0]);
                        rootEntries.Add(parts[0]);
                    }
                    else
                    {
                        rootEntries.Add(parts[0]);
                        // A line with at least four segments under
                        // UpdateFolderName\X64FolderName\DlcPacksFolderName marks its fourth segment as an
                        // original DLC pack.
                        if (parts.Length >= 4 &&
                            parts[0].Equals(GameDirectoryService.UpdateFolderName, StringComparison.OrdinalIgnoreCase) &&
                            parts[1].Equals(GameDirectoryService.X64FolderName, StringComparison.OrdinalIgnoreCase) &&
                            parts[2].Equals(GameDirectoryService.DlcPacksFolderName, StringComparison.OrdinalIgnoreCase))
                        {
                            // For example a line whose first three segments are those folder
                            // names, followed by "p\x.rpf", records "p"; a line that ends at the
                            // third segment records nothing.
                            manifestDlcPacks.Add(parts[3]);
                        }
                    }
                }

                _logger.LogSuccess($"{Messages.ManifestSummaryPrefix()}{manifestEntries.Count}{Messages.ManifestSummaryMiddle()}{manifestDlcPacks.Count}{Messages.ManifestSummarySuffix()}");
            }
            else
            {
                // Only the first manifest name for the edition is shown in the warning, even
                // though FindManifestFile tried several names and folders.
                _logger.LogWarning(Messages.ManifestNotFound() + (isEnhanced ? Messages.EnhancedManifestA() : Messages.LegacyManifestA()) + Messages.ManifestNotFoundSuffix());
            }

            // Consulted only in the root-folder scan, alongside rootEntries; UpdateFolderName and
            // X64FolderName are always kept there regardless of the manifest.
            var keepFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Messages.KeepFolderA(), Messages.KeepFolderB(), Messages.KeepFolderC(), Messages.KeepFolderD(),
                GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName
            };

            // Consulted only when the manifest lists root files; the fallback loose-file branch
            // moves from its own list and ignores this set.
            var keepFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Messages.GameFile01(), Messages.GameExecutable(), Messages.GameExecutableAlt(), Messages.GameFile02(),
                Messages.GameFile03(), Messages.GameFile04(), Messages.GameFile05(), Messages.GameFile06(),
                Messages.GameFile07(), Messages.GameFile08(), Messages.GameFile09(), Messages.GameFile10(),
                Messages.GameFile11(), Messages.GameFile12(), Messages.GameFile13(), Messages.GameFile14(),
                Messages.GameFile15(), Messages.GameFile16(), Messages.GameFile17(), Messages.GameFile18(),
                Messages.GameFile19(), Messages.RequiredFileG(), Messages.RequiredFileA(), Messages.GameFile20(),
                Messages.GameFile21(), Messages.GameFile22(), Messages.GameFile23(), Messages.GameFile24(),
                Messages.GameFile25(), Messages.GameFile26(), Messages.GameFile27(), Messages.GameFile28(),
                Messages.GameFile29(), Messages.GameFile30(), Messages.GameFile31(), Messages.GameFile32(),
                Messages.GameFile33(), Messages.GameFile34(), Messages.GameFile35(), Messages.GameFile36(),
                Messages.GameFile37(), Messages.GameFile38()
            };

            // Папки модов переносятся целиком
            var modFolders = new[]
            {
                GameDirectoryService.ModsFolderName, GameDirectoryService.ScriptHookScriptsDir, Messages.DlcListFolder(),
                Messages.ModFolderA(), Messages.ModFolderB(), Messages.ModFolderC(), Messages.ModFolderD(),
                Messages.DlcConfigFolder(), Messages.ModFolderE(), Messages.ModFolderF(), Messages.ModFolderG()
            };

            // These folders are moved first and regardless of the manifest, so the scans below no
            // longer find them in the game folder. Each keeps its name inside the backup folder.
            foreach (var folder in modFolders)
            {
                var sourceDir = Path.Combine(gtaPath, folder);
                if (!Directory.Exists(sourceDir))
                    continue;

                try
                {
                    MoveDirectoryContents(sourceDir, Path.Combine(backupDir, folder));
                    _logger.Log($"{Messages.FolderMovedPrefix()}{folder}{Messages.MovedToBackup()}{backupName}{Messages.PathSeparator()}{folder}{Messages.PathSeparator()}");
                    movedFolders++;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(Messages.FolderMoveFailed() + folder + ": " + ex.Message);
                }
            }

            // Лишние папки в корне игры
            if (rootEntries.Count > 0)
            {
                // Runs only when the manifest supplied at least one path.
                foreach (var directory in Directory.GetDirectories(gtaPath))
                {
                    var name = Path.GetFileName(directory);
                    // A root folder stays when it begins with either skip prefix, equals
                    // SkipFolderName, is in keepFolders or appears as a first segment in the
                    // manifest; every other folder is moved whole.
                    if (name.StartsWith(Messages.SkipFolderPrefixA(), StringComparison.OrdinalIgnoreCase) ||
                        name.StartsWith(Messages.SkipFolderPrefixB(), StringComparison.OrdinalIgnoreCase) ||
                        name.Equals(Messages.SkipFolderName(), StringComparison.OrdinalIgnoreCase) ||
                        keepFolders.Contains(name) ||
                        rootEntries.Contains(name))
                        continue;

                    try
                    {
                        MoveDirectoryContents(directory, Path.Combine(backupDir, name));
                        _logger.Log($"{Messages.ExtraFolderMovedPrefix()}{name}{Messages.MovedToBackup()}{backupName}{Messages.PathSeparator()}{name}{Messages.PathSeparator()}");
                        movedFolders++;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(Messages.ExtraFolderMoveFailed() + name + ": " + ex.Message);
                    }
                }
            }

            // Лишние файлы в корне игры
            if (rootFiles.Count > 0)
            {
                foreach (var file in Directory.GetFiles(gtaPath))
                {
                    var name = Path.GetFileName(file);
                    // A root file stays if the manifest lists it at root or it is in keepFiles;
                    // all other top-level files in the game folder are moved.
                    if (rootFiles.Contains(name) || keepFiles.Contains(name))
                        continue;

                    try
                    {
                        MoveFileOverwrite(file, Path.Combine(backupDir, name));
                        _logger.Log($"{Messages.ExtraFileMovedPrefix()}{name}{Messages.FileMovedToBackup()}{backupName}{Messages.PathSeparator()}");
                        movedFiles++;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(Messages.ExtraFileMoveFailed() + name + ": " + ex.Message);
                    }
                }
            }
            else
            {
                // Without root files from a manifest, only these named files are moved, each only
                // if present, and failures are ignored without a warning.
                var looseFiles = new[]
                {
                    Messages.LooseFile01(), Messages.LooseFile02(), Messages.LooseFile03(), Messages.LooseFile04(),
                    Messages.LooseFile05(), Messages.LooseFile06(), Messages.LooseFile07(), Messages.LooseFile08(),
                    Messages.LooseFile09(), Messages.LooseFile10(), Messages.LooseFile11(), Messages.LooseFile12(),
                    Messages.LooseFile13(), Messages.LooseFile14(), Messages.LooseFile15(), Messages.LooseFile16(),
                    Messages.LooseFile17(), Messages.LooseFile18(), Messages.LooseFile19(), Messages.LooseFile20(),
                    Messages.LooseFile21(), Messages.LooseFile22(), Messages.LooseFile23(), Messages.LooseFile24(),
                    Messages.LooseFile25(), Messages.LooseFile26(), Messages.LooseFile27()
                };

                foreach (var looseFile in looseFiles)
                {
                    var sourceFile = Path.Combine(gtaPath, looseFile);
                    if (!File.Exists(sourceFile))
                        continue;

                    try
                    {
                        MoveFileOverwrite(sourceFile, Path.Combine(backupDir, looseFile));
                        _logger.Log($"{Messages.LooseFileMovedPrefix()}{looseFile}{Messages.FileMovedToBackup()}{backupName}{Messages.PathSeparator()}");
                        movedFiles++;
                    }
                    catch { }
                }
            }

            // DLC-паки, которых нет в манифесте
            var dlcPacksDir = Path.Combine(gtaPath, GameDirectoryService.UpdateFolderName, GameDirectoryService.X64FolderName, GameDirectoryService.DlcPacksFolderName);
            // Requires at least one pack name from the manifest. Only directories are checked, so
            // loose files in the pack folder stay.
            if (Directory.Exists(dlcPacksDir) && manifestDlcPacks.Count > 0)
            {
                foreach (var packDir in Directory.GetDirectories(dlcPacksDir))
                {
                    var packName = Path.GetFileName(packDir);
                    if (manifestDlcPacks.Contains(packName))
                        continue;

                    try
                    {
                        // Unlisted packs go to BackupDlcPacksFolder inside the backup folder, one
                        // subfolder per pack name, not under the full update path.
                        MoveDirectoryContents(packDir, Path.Combine(backupDir, Messages.BackupDlcPacksFolder(), packName));
                        _logger.Log($"{Messages.DlcPackMovedPrefix()}{packName}{Messages.MovedToBackup()}{backupName}{Messages.DlcPackMovedMiddle()}{packName}{Messages.PathSeparator()}");
                        movedFolders++;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(Messages.DlcPackMoveFailed() + packName + ": " + ex.Message);
                    }
                }
            }

            // Файлы в папке update, которых нет в манифесте
            var updateDir = Path.Combine(gtaPath, GameDirectoryService.UpdateFolderName);
            // Only files directly in the update folder are compared, not its subfolders.
            if (Directory.Exists(updateDir) && manifestEntries.Count > 0)
            {
                foreach (var file in Directory.GetFiles(updateDir))
                {
                    // The relative path, such as "<UpdateFolderName>\x.rpf" on Windows, must equal
                    // a normalised manifest entry, ignoring case, for the file to stay.
                    var relativePath = Path.GetRelativePath(gtaPath, file);
                    if (manifestEntries.Contains(relativePath))
                        continue;

                    try
                    {
                        var fileName = Path.GetFileName(file);
                        // Unlisted update files land in BackupUpdateFolder by file name; move
                        // errors are ignored without a warning.
                        MoveFileOverwrite(file, Path.Combine(backupDir, Messages.BackupUpdateFolder(), fileName));
                        _logger.Log($"{Messages.UpdateFileMovedPrefix()}{fileName}{Messages.FileMovedToBackup()}{backupName}{Messages.UpdateFileMovedSuffix()}");
                        movedFiles++;
                    }
                    catch { }
                }
            }

            // Восстанавливаем оригиналы, затертые модами
            var history = await LoadHistoryAsync(gtaPath);
            // History must be read before history.json is deleted below. LoadHistoryAsync turns a
            // missing or unreadable file into an empty list, in which case no backups are
            // restored.
            foreach (var item in history)
            {
                if (item.BackupEntries == null)
                    continue;

                foreach (var backup in item.BackupEntries)
                {
                    await _backupStore.RestoreBackupAsync(gtaPath, backup);
                }
            }

            // The store is deleted only after every recorded backup has been restored from it.
            await _backupStore.DeleteBackupAsync(gtaPath);

            var historyPath = Path.Combine(gtaPath, "history.json");
            if (File.Exists(historyPath))
            {
                // With the history gone, later uninstall lookups fall back to the in-memory item,
                // id prefixes or catalogue files.
                File.Delete(historyPath);
            }

            // The check only reports; missing files produce a warning but never change the result.
            var requiredFiles = new[]
            {
                Messages.RequiredFileA(), Messages.RequiredFileB(), Messages.RequiredFileC(), Messages.RequiredFileD(),
                Messages.RequiredFileE(), Messages.RequiredFileF(),
                Path.Combine(GameDirectoryService.UpdateFolderName, Messages.UpdateRequiredFile()),
                Messages.RequiredFileG()
            };

            var missing = new List<string>();
            foreach (var requiredFile in requiredFiles)
            {
                if (!File.Exists(Path.Combine(gtaPath, requiredFile)))
                {
                    missing.Add(requiredFile);
                }
            }

            if (missing.Count > 0)
            {
                _logger.LogWarning($"{Messages.MissingFilesPrefix()}{missing.Count}{Messages.MissingFilesMiddle()}{string.Join(Messages.ListSeparator(), missing)}{Messages.MissingFilesSuffix()}");
            }
            else
            {
                _logger.LogSuccess(Messages.GameFilesIntact());
            }

            // The backup folder is removed only when both counters are zero and it holds no
            // entries; Directory.Delete without recursion refuses a non-empty folder, and any
            // error is ignored.
            if (movedFiles == 0 && movedFolders == 0 && Directory.Exists(backupDir))
            {
                try
                {
                    if (!Directory.EnumerateFileSystemEntries(backupDir).Any())
                    {
                        Directory.Delete(backupDir);
                    }
                }
                catch { }

                _logger.LogSuccess(Messages.NothingToBackup());
            }
            else
            {
                _logger.LogSuccess($"{Messages.BackupSummaryPrefix()}{movedFiles}{Messages.BackupSummaryMiddle()}{movedFolders}{Messages.BackupSummaryFolder()}{backupName}{Messages.BackupSummarySuffix()}");
                _logger.Log(Messages.BackupLocation() + backupDir);
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(Messages.BackupFailed() + ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Merges sourceDir into targetDir. When the target is absent the whole folder is renamed in
    /// one Directory.Move; otherwise each file is moved across, keeping its relative path and
    /// replacing any same-named target, and the emptied source is then deleted with errors ignored.
    /// Empty subfolders of the source are not recreated in the target.
    /// </summary>
    private static void MoveDirectoryContents(string sourceDir, string targetDir)
    {
        if (!Directory.Exists(sourceDir))
            return;

        // The parent must exist both for Directory.Move and for the per-file branch.
        var parentDir = Path.GetDirectoryName(targetDir);
        if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
        {
            Directory.CreateDirectory(parentDir);
        }

        if (Directory.Exists(targetDir))
        {
            foreach (var file in Directory.GetFiles(sourceDir, Messages.AllFilesPattern(), SearchOption.AllDirectories))
            {
                var relativePath = Path.GetRelativePath(sourceDir, file);
                var targetFile = Path.Combine(targetDir, relativePath);
                var targetFileDir = Path.GetDirectoryName(targetFile);
                if (!string.IsNullOrEmpty(targetFileDir) && !Directory.Exists(targetFileDir))
                {
                    Directory.CreateDirectory(targetFileDir);
                }

                if (File.Exists(targetFile))
                {
                    // File.Move without an overwrite flag throws when the target exists, hence the
                    // delete first.
                    File.Delete(targetFile);
                }

                File.Move(file, targetFile);
            }

            try
            {
                // A failed source deletion is ignored; files already moved stay in the target.
                Directory.Delete(sourceDir, true);
            }
            catch { }
        }
        else
        {
            Directory.Move(sourceDir, targetDir);
        }
    }

    /// <summary>
    /// Same overwrite rule as the per-file branch of MoveDirectoryContents; a missing source is a
    /// no-op rather than an error.
    /// </summary>
    private static void MoveFileOverwrite(string sourceFile, string targetFile)
    {
        if (!File.Exists(sourceFile))
            return;

        var targetDir = Path.GetDirectoryName(targetFile);
        if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
        {
            Directory.CreateDirectory(targetDir);
        }

        if (File.Exists(targetFile))
        {
            File.Delete(targetFile);
        }

        File.Move(sourceFile, targetFile);
    }

    /// <summary>
    /// Edition-specific names are tried in order and, for each name, every search folder in order,
    /// so an earlier name found in a later folder beats a later name found in the first folder.
    /// Failing that, LegacyManifestC is tried in every folder regardless of edition. Null means no
    /// manifest was found.
    /// </summary>
    private string? FindManifestFile(bool isEnhanced)
    {
        var manifestNames = isEnhanced
            ? new[] { Messages.EnhancedManifestA(), Messages.EnhancedManifestB(), Messages.EnhancedManifestC() }
            : new[] { Messages.LegacyManifestA(), Messages.LegacyManifestB(), Messages.LegacyManifestC(), Messages.LegacyManifestD() };

        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var searchDirs = new[]
        {
            Path.Combine(baseDir, Messages.ManifestFolder()),
            baseDir,
            Path.Combine(baseDir, Messages.ParentFolder(), Messages.ParentFolder(), Messages.ParentFolder(), Messages.ParentFolder(), Messages.ManifestSourceFolder(), Messages.ManifestProjectFolder(), Messages.ManifestFolder()),
            Path.Combine(baseDir, Messages.ParentFolder(), Messages.ParentFolder(), Messages.ParentFolder(), Messages.ManifestFolder()),
            Messages.ManifestSearchPathA(),
            Messages.ManifestSearchPathB(),
            Messages.ManifestSearchPathC(),
            Messages.ManifestSearchPathD()
        };

        foreach (var manifestName in manifestNames)
        {
            foreach (var dir in searchDirs)
            {
                try
                {
                    // GetFullPath normalises the combined path; an invalid path throws and the
                    // empty catch moves on to the next candidate.
                    var candidate = Path.GetFullPath(Path.Combine(dir, manifestName));
                    if (File.Exists(candidate))
                        return candidate;
                }
                catch { }
            }
        }

        foreach (var dir in searchDirs)
        {
            try
            {
                var candidate = Path.GetFullPath(Path.Combine(dir, Messages.LegacyManifestC()));
                if (File.Exists(candidate))
                    return candidate;
            }
            catch { }
        }

        return null;
    }

    /// <summary>
    /// Убирает запись DLC из списка DLC
    /// </summary>
    private void RemoveDlcListEntry(string gtaPath, string dlcName)
    {
        // The blank-name guard also means an element lacking the name or path attribute, which
        // GetAttribute reports as an empty string, can never match on that attribute.
        if (string.IsNullOrWhiteSpace(gtaPath) || string.IsNullOrWhiteSpace(dlcName))
            return;

        try
        {
            var dlcListPath = Path.Combine(gtaPath, Messages.DlcListFolder(), Messages.DlcListFileName());
            if (!File.Exists(dlcListPath))
                return;

            var document = new XmlDocument();
            // A malformed file makes Load throw; the catch below turns that into a warning and the
            // file is left unchanged.
            document.Load(dlcListPath);
            var root = document.DocumentElement;
            if (root == null)
                return;

            var nodesToRemove = new List<XmlNode>();
            // Matches are collected first and removed after the loop, since removing children
            // while enumerating ChildNodes would disturb the enumeration.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node is XmlElement element && element.Name.Equals(Messages.DlcListItemTag(), StringComparison.OrdinalIgnoreCase))
                {
                    var nameAttribute = element.GetAttribute(Messages.DlcListNameAttribute())?.Trim();
                    var pathAttribute = element.GetAttribute(Messages.DlcListPathAttribute())?.Trim();
                    var text = element.InnerText?.Trim();

                    // An Item matches when its trimmed name attribute, path attribute or inner
                    // text equals dlcName, ignoring case; all matches are removed, not just the
                    // first.
                    if (string.Equals(nameAttribute, dlcName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(pathAttribute, dlcName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(text, dlcName, StringComparison.OrdinalIgnoreCase))
                    {
                        nodesToRemove.Add(node);
                    }
                    else
                    {
                        // Kept elements are marked non-empty so that childless ones are written
                        // with an explicit end tag; this only shows when the file is rewritten
                        // below.
                        element.IsEmpty = false;
                    }
                }
            }

            // The file is rewritten only when something was removed, so a name absent from the
            // list leaves the file as it was.
            if (nodesToRemove.Count > 0)
            {
                foreach (var node in nodesToRemove)
                {
                    root.RemoveChild(node);
                }

                // Output is indented with XmlIndentChars, encoded as UTF-8 and keeps the XML
                // declaration.
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = Messages.XmlIndentChars(),
                    Encoding = Encoding.UTF8,
                    OmitXmlDeclaration = false
                };

                // Disposing the writer flushes the document to the file before the method returns.
                using (var writer = XmlWriter.Create(dlcListPath, settings))
                {
                    document.Save(writer);
                    _logger.Log(Messages.DlcListEntryRemoved() + dlcName + Messages.DlcListEntryRemovedSuffix());
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(Messages.DlcListUpdateFailed() + ex.Message);
        }
    }

    /// <summary>
    /// Passed to GTA5Keys.EnsureLoaded as its log callback.
    /// </summary>
    private void OnKeysLog(string message)
    {
        _logger.Log(message);
    }

    /// <summary>
    /// Loader errors are reported as warnings, so a key-loading problem does not show as an
    /// uninstall error.
    /// </summary>
    private void OnKeysError(string message)
    {
        _logger.LogWarning(message);
    }
}
