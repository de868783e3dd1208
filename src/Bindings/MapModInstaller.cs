/*
 * Turns dropped map mods into library items, installs them into a game folder, uninstalls them,
 * and keeps the library in a JSON file beside the application. It handles three kinds: a packed
 * Addon DLC archive, Menyoo XML maps, and loose Ymap resources. The Resolve/Build methods run on
 * the thread pool and only describe a mod as a MapModItem; nothing in the game folder changes
 * until InstallMapAsync sends the item to the installer for its MapType. Each installer copies or
 * packs files, updates dlclist through the DLC service, then rewrites the library and records
 * history. Installs and uninstalls read the library with a throwing reader, so a corrupt library
 * makes them fail rather than be overwritten.
 */
namespace Bindings;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using App.Notifications;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.Services;
using Newtonsoft.Json;

/// <summary>
/// Prepares, installs and uninstalls map mods and keeps the map mod library.
/// </summary>
public class MapModInstaller : IMapModService
{
    /// <summary>
    /// Sink for all progress, warning and error messages. The public workflows catch their own
    /// exceptions, report them here, and return null or false instead of throwing to the caller.
    /// </summary>
    private readonly ILogger _installLog;
    /// <summary>
    /// Used only by InstallYmapAsync, to make sure the staging folders exist before the shared
    /// custom maps pack is opened.
    /// </summary>
    private readonly IRpfArchiveSync _archiveSync;
    /// <summary>
    /// Adds and removes dlclist entries. Addon DLC installs register their own folder name, and
    /// Ymap installs register the shared custom maps folder name.
    /// </summary>
    private readonly IDlcListService _dlcService;
    /// <summary>
    /// Receives one history record per successful install. A failure here is logged as a warning
    /// and does not fail the install.
    /// </summary>
    private readonly IModHistoryStore _historyStore;
    /// <summary>
    /// Handles Enhanced conversion. Addon DLC installs convert the whole copied archive in place,
    /// and Ymap installs check and convert each file before packing it.
    /// </summary>
    private readonly IGen9ConversionService _gen9Service;
    /// <summary>
    /// Library file path, fixed at construction. ReadModItemsAsync and SaveModItemsAsync are the
    /// only readers and writers of it in this class.
    /// </summary>
    private readonly string _mapModLibraryFilePath;
    /// <summary>
    /// Handed to DlcPackManager.EnsureDlcPackAsync when InstallYmapAsync makes sure the shared
    /// custom maps pack exists.
    /// </summary>
    private readonly string _extractedRpfPath;

    public MapModInstaller(
        ILogger installLog,
        IRpfArchiveSync archiveSync,
        IDlcListService dlcService,
        IModHistoryStore historyStore,
        IGen9ConversionService gen9Service)
    {
        _installLog = installLog;
        _archiveSync = archiveSync;
        _dlcService = dlcService;
        _historyStore = historyStore;
        _gen9Service = gen9Service;

        // Both paths are anchored to the application base directory rather than the working
        // directory, so they stay the same whichever folder the process was started from.
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        _mapModLibraryFilePath = Path.Combine(baseDir, AppConfig.MapModFolderName, "MapModLibrary.json");
        _extractedRpfPath = Path.Combine(baseDir, AppConfig.ExtractedFolderName, AppConfig.DlcRpfFileName);
    }

    #region Map Mod Addition Workflows

    /// <summary>
    /// Prepares a drag-and-dropped Addon DLC map item (.rpf or an archive holding one) as a library item.
    /// </summary>
    public async Task<MapModItem?> ResolveModItemAsync(string sourcePath)
    {
        // Every rejection in this method returns null rather than throwing, so callers only need a
        // null check to tell a usable drop from an unusable one.
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return null;
        }

        // A dropped folder is resolved to the first packed archive or map file inside it
        if (Directory.Exists(sourcePath))
        {
            // A packed DLC archive anywhere below the folder takes priority, and a map file is
            // taken only when none exists. Directory.GetFiles gives no defined order, so with
            // several matches the one picked is whatever the file system lists first.
            string? probableRpf = Directory.GetFiles(sourcePath, AppConfig.DlcRpfFileName, SearchOption.AllDirectories).FirstOrDefault()
                                  ?? Directory.GetFiles(sourcePath, "*.ymap", SearchOption.AllDirectories).FirstOrDefault();

            if (probableRpf != null)
            {
                sourcePath = probableRpf;
            }
            else
            {
                return null;
            }
        }

        // Covers a dropped path that vanished, and a folder path that was replaced by a found file
        // which no longer exists.
        if (!File.Exists(sourcePath))
        {
            return null;
        }

        // The extension is lower-cased before comparing, so "MAP.RPF" and "map.rpf" are treated
        // alike. Only the raw archive extension and the three compressed formats pass.
        string extension = Path.GetExtension(sourcePath).ToLowerInvariant();
        if (extension != AppConfig.RpfExtension && extension != ".zip" && extension != ".7z" && extension != ".rar")
        {
            return null;
        }

        // Extraction and archive scanning can be slow, so the work runs on the thread pool. Any
        // exception inside is logged and becomes null.
        return await Task.Run(() =>
        {
            try
            {
                // Default preliminary values
                string name = Path.GetFileNameWithoutExtension(sourcePath);
                // folderName is the display name lower-cased with spaces turned into underscores,
                // e.g. "Vinewood Hills" gives "vinewood_hills". It later becomes the DLCPacks
                // subfolder and the dlclist entry. Only spaces are replaced; other characters pass
                // through unchanged.
                string folderName = name.ToLowerInvariant().Replace(" ", "_");
                string workingRpfPath = sourcePath;
                string? tempCloneDir = null;

                // Guard fallback folder name if filename is generic
                if (name.Equals(AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase))
                {
                    // A file carrying the generic root name tells nothing about the mod, so its
                    // parent folder is tried instead. Standard game and application bucket folders
                    // are skipped, e.g. "Harbor Pack\<generic>.rpf" is named "Harbor Pack", while
                    // "dlcpacks\<generic>.rpf" keeps the generic name for the later fallbacks.
                    string? parentDir = Path.GetDirectoryName(sourcePath);
                    if (!string.IsNullOrEmpty(parentDir))
                    {
                        string parentFolderName = Path.GetFileName(parentDir);
                        string[] reservedFolderNames =
                        {
                            AppConfig.DlcPacksFolderName,
                            AppConfig.ModsFolderName,
                            AppConfig.UpdateFolderName,
                            AppConfig.X64FolderName,
                            AppConfig.LibraryFolderName,
                            AppConfig.PluginsFolderName,
                            AppConfig.ScriptsFolderName,
                            AppConfig.MapModFolderName
                        };

                        // A parent folder that is not a reserved root bucket names the mod
                        if (!string.IsNullOrEmpty(parentFolderName) &&
                            !reservedFolderNames.Any(reserved => parentFolderName.Equals(reserved, StringComparison.OrdinalIgnoreCase)))
                        {
                            name = parentFolderName;
                            folderName = parentFolderName.ToLowerInvariant().Replace(" ", "_");
                        }
                    }
                }

                // If the dropped file is an archive (e.g. .zip, .7z, .rar), look for the packed .rpf inside
                if (ArchiveExtractor.IsArchive(sourcePath))
                {
                    // Each preparation extracts into its own GUID-named temp folder, so concurrent
                    // drops cannot collide. The folder is removed later in this method, and also
                    // in the not-found branch below.
                    tempCloneDir = Path.Combine(Path.GetTempPath(), $"gta5mm_prep_{Guid.NewGuid()}");
                    Directory.CreateDirectory(tempCloneDir);
                    ArchiveExtractor.ExtractArchive(sourcePath, tempCloneDir);

                    string? probableRpf = Directory.GetFiles(tempCloneDir, AppConfig.DlcRpfFileName, SearchOption.AllDirectories).FirstOrDefault();

                    if (probableRpf != null)
                    {
                        workingRpfPath = probableRpf;

                        // The folder holding the inner archive names the mod
                        string innerParent = Path.GetFileName(Path.GetDirectoryName(probableRpf)!);
                        // The folder directly holding the inner archive names the mod, unless it
                        // is the generic platform folder. This overrides any name taken from the
                        // outer path.
                        if (!string.IsNullOrEmpty(innerParent) && !innerParent.Equals(AppConfig.X64FolderName, StringComparison.OrdinalIgnoreCase))
                        {
                            name = innerParent;
                            folderName = innerParent.ToLowerInvariant().Replace(" ", "_");
                        }
                    }
                    else
                    {
                        // An archive without a packed DLC archive is not an Addon DLC map, so
                        // preparation ends with null after the temp folder is removed. A failed
                        // delete is ignored on purpose so it cannot hide the real result.
                        _installLog.LogWarning($"[INFO] Non-addon slot asset detected: {Path.GetFileName(sourcePath)}");
                        try
                        {
                            Directory.Delete(tempCloneDir, true);
                        }
                        catch
                        {
                        }

                        return null;
                    }
                }

                // For a dropped .rpf this is the file itself. For an archive it is the extracted
                // copy, which still exists because the temp folder is only removed after this
                // scan.
                if (File.Exists(workingRpfPath))
                {
                    try
                    {
                        // Reads the archive's table of contents with CodeWalker, and the empty
                        // callbacks discard scan progress and error messages. A name found inside
                        // the archive outranks every name taken from folder paths.
                        var archiveFile = new CodeWalker.GameFiles.RpfFile(workingRpfPath, Path.GetFileName(workingRpfPath));
                        archiveFile.ScanStructure(_ => { }, _ => { });
                        string? loneName = FindLoneInternalFileName(archiveFile);

                        // A name from the metadata files wins. Otherwise the first map entry
                        // without the excluded marker lends its base name, e.g. an entry
                        // "harbor_props.ymap" gives the name "harbor_props". The order of
                        // AllEntries decides which map entry counts as first.
                        if (!string.IsNullOrEmpty(loneName) && !loneName.Equals(AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase))
                        {
                            _installLog.LogInfo($"[INFO] Adopted internal archive structure name: '{loneName}'");
                            name = loneName;
                            folderName = loneName.ToLowerInvariant().Replace(" ", "_");
                        }
                        else
                        {
                            CodeWalker.GameFiles.RpfEntry? rootFolder = archiveFile.AllEntries?.FirstOrDefault(e => e != null && e.NameLower.EndsWith(AppConfig.YmapExt) && !e.NameLower.Contains(AppConfig.ExcludedYmapMarker));
                            if (rootFolder != null)
                            {
                                string adoptedName = Path.GetFileNameWithoutExtension(rootFolder.Name);
                                if (!string.IsNullOrEmpty(adoptedName) && !adoptedName.Equals(AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase))
                                {
                                    _installLog.LogInfo($"[INFO] Adopted internal archive folder metadata: '{adoptedName}'");
                                    name = adoptedName;
                                    folderName = adoptedName.ToLowerInvariant().Replace(" ", "_");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any scan failure is not fatal. The name chosen from paths so far stands,
                        // and the generic-name fallback below still applies.
                        _installLog.LogWarning($"[WARN] Failed to scan archive metadata: {ex.Message}. Falling back to directory name.");
                    }
                }

                // If still generic, use parent folder or prefix fallback
                if (string.Equals(name, AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(name))
                {
                    string? parentDir = Path.GetDirectoryName(sourcePath);
                    string parentFolderName = !string.IsNullOrEmpty(parentDir) ? Path.GetFileName(parentDir) : string.Empty;

                    if (!string.IsNullOrEmpty(parentFolderName) && !parentFolderName.Equals(AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase))
                    {
                        name = parentFolderName;
                        folderName = parentFolderName.ToLowerInvariant().Replace(" ", "_");
                    }
                    else
                    {
                        name = $"{AppConfig.AddonDlcPlaceholderName} {DateTime.Now:HHmmss}";
                        folderName = name.ToLowerInvariant();
                    }
                }

                // Re-derives folderName from the final name whenever folderName is still the
                // generic root name or blank, so the pack folder is never created under the
                // generic name.
                if (string.Equals(folderName, AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(folderName))
                {
                    folderName = name.ToLowerInvariant().Replace(" ", "_");
                }

                // Clean up
                if (tempCloneDir != null && Directory.Exists(tempCloneDir))
                {
                    try
                    {
                        Directory.Delete(tempCloneDir, true);
                    }
                    catch
                    {
                    }
                }

                _installLog.LogSuccess($"[INFO] Preparing Addon/DLC map archive '{name}' (folder '{folderName}', pack '{folderName}', dlclist entry '{folderName}/') (send to DropZone to store)");

                // SourceFilePath keeps the original dropped path, not the extracted copy, because
                // InstallAddonDlcAsync re-extracts archives itself. TargetDestination is
                // descriptive only; the install computes its own destination from FolderName.
                return new MapModItem
                {
                    Name = name,
                    FolderName = folderName,
                    MapType = MapType.AddonDlc,
                    SourceFilePath = sourcePath,
                    FileNames = new List<string> { Path.GetFileName(sourcePath) },
                    TargetDestination = $"{AppConfig.X64FolderName}\\{folderName}\\{AppConfig.RpfExtension}"
                };
            }
            catch (Exception ex)
            {
                _installLog.LogError($"[ERROR] Failed to prepare Addon/DLC map mod addition: {ex.Message}", ex);
                return null;
            }
        });
    }

    /// <summary>
    /// Reads the pack name declared in the archive's metadata files, if any.
    /// </summary>
    private string? FindLoneInternalFileName(CodeWalker.GameFiles.RpfFile archiveFile)
    {
        // Searches in two passes with a fixed priority. Every setup metadata entry is tried first
        // with a primary and then an alternate pattern. Only if none yields a name are content
        // metadata entries tried. Per-entry extraction or decoding errors are swallowed so one bad
        // entry does not stop the search, and the first non-generic match is returned.
        if (archiveFile?.AllEntries == null)
        {
            return null;
        }

        foreach (CodeWalker.GameFiles.RpfEntry entry in archiveFile.AllEntries)
        {
            // Only real file entries whose lower-case name equals the setup file name qualify. The
            // type pattern also binds fileEntry for extraction, which skips directory entries.
            if (entry == null || !string.Equals(entry.NameLower, AppConfig.SetupXmlFileName, StringComparison.OrdinalIgnoreCase) ||
                entry is not CodeWalker.GameFiles.RpfFileEntry fileEntry)
            {
                continue;
            }

            try
            {
                byte[] data = archiveFile.ExtractFile(fileEntry);
                if (data == null || data.Length == 0)
                {
                    continue;
                }

                // Entry bytes are decoded as UTF-8 before matching, and an empty or null
                // extraction is skipped without trying the patterns.
                string content = System.Text.Encoding.UTF8.GetString(data);
                string? found = MatchArchiveName(content, AppConfig.ItemSetsNamePattern) ?? MatchArchiveName(content, AppConfig.ItemSetsAltNamePattern);
                if (found != null)
                {
                    return found;
                }
            }
            catch
            {
            }
        }

        foreach (CodeWalker.GameFiles.RpfEntry entry in archiveFile.AllEntries)
        {
            if (entry == null || !string.Equals(entry.NameLower, AppConfig.ContentXmlFileName, StringComparison.OrdinalIgnoreCase) ||
                entry is not CodeWalker.GameFiles.RpfFileEntry fileEntry)
            {
                continue;
            }

            try
            {
                byte[] data = archiveFile.ExtractFile(fileEntry);
                if (data == null || data.Length == 0)
                {
                    continue;
                }

                string content = System.Text.Encoding.UTF8.GetString(data);
                string? found = MatchArchiveName(content, AppConfig.UpdateXmlNamePattern) ?? MatchArchiveName(content, AppConfig.UpdateXmlAltNamePattern);
                if (found != null)
                {
                    return found;
                }
            }
            catch
            {
            }
        }

        return null;
    }

    private static string? MatchArchiveName(string content, string pattern)
    {
        // The pattern's first capture group is taken as the name, matched case-insensitively, and
        // only the first match counts. A failed match, a blank group or the generic root name
        // gives null, so the caller moves on to the next pattern or entry. The value is trimmed,
        // e.g. a capture " harbor " gives "harbor".
        Match match = Regex.Match(content, pattern, RegexOptions.IgnoreCase);
        if (!match.Success || string.IsNullOrWhiteSpace(match.Groups[1].Value))
        {
            return null;
        }

        string value = match.Groups[1].Value.Trim();
        return value.Equals(AppConfig.ReplaceRootName, StringComparison.OrdinalIgnoreCase) ? null : value;
    }

    /// <summary>
    /// Prepares a drag-and-dropped Menyoo XML map (file, folder or archive) as a library item.
    /// </summary>
    public async Task<MapModItem?> BuildMenyooItemAsync(string sourcePath)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return null;
        }

        bool isDir = Directory.Exists(sourcePath);
        if (!isDir && !File.Exists(sourcePath))
        {
            return null;
        }

        // Folders skip the extension test. Files must be plain XML or one of the three archive
        // formats.
        string extension = isDir ? string.Empty : Path.GetExtension(sourcePath).ToLowerInvariant();
        if (!isDir && extension != ".xml" && extension != ".zip" && extension != ".7z" && extension != ".rar")
        {
            return null;
        }

        return await Task.Run(() =>
        {
            try
            {
                var addedMenyooFilePaths = new List<string>();

                if (isDir)
                {
                    // Every XML below the folder counts as a map except the dlclist, content and
                    // setup metadata files and names with the map-metadata suffix, which belong to
                    // DLC packaging rather than Menyoo. InstallMenyooAsync applies the same
                    // filter, so the two must stay alike or the listed and copied files will
                    // differ.
                    foreach (string xml in Directory.GetFiles(sourcePath, AppConfig.XmlExt, SearchOption.AllDirectories))
                    {
                        string cleanName = Path.GetFileName(xml).ToLowerInvariant();
                        if (cleanName != AppConfig.DlcListFileName && cleanName != AppConfig.ContentXmlFileName && cleanName != AppConfig.SetupXmlFileName && !cleanName.EndsWith(AppConfig.MapMetaExt))
                        {
                            addedMenyooFilePaths.Add(xml);
                        }
                    }
                }
                else if (extension == ".xml")
                {
                    addedMenyooFilePaths.Add(sourcePath);
                }
                else
                {
                    // The archive is extracted here only to count and list its map XMLs.
                    // InstallMenyooAsync extracts it again from SourceFilePath when installing.
                    string testDir = Path.Combine(Path.GetTempPath(), $"gta5mm_menyoo_probe_{Guid.NewGuid()}");
                    Directory.CreateDirectory(testDir);
                    ArchiveExtractor.ExtractArchive(sourcePath, testDir);

                    foreach (string xml in Directory.GetFiles(testDir, AppConfig.XmlExt, SearchOption.AllDirectories))
                    {
                        string cleanName = Path.GetFileName(xml).ToLowerInvariant();
                        if (cleanName != AppConfig.DlcListFileName && cleanName != AppConfig.ContentXmlFileName && cleanName != AppConfig.SetupXmlFileName && !cleanName.EndsWith(AppConfig.MapMetaExt))
                        {
                            addedMenyooFilePaths.Add(xml);
                        }
                    }
                }

                if (addedMenyooFilePaths.Count == 0)
                {
                    _installLog.LogWarning($"[WARN] Could not detect any Menyoo map XML files in '{Path.GetFileName(sourcePath)}'.");
                    return null;
                }

                string firstName = Path.GetFileNameWithoutExtension(addedMenyooFilePaths[0]);
                // One map file keeps its own base name. Several maps get the dropped item's base
                // name plus a count, e.g. "city_pack.zip" with three XMLs gives "city_pack (3
                // maps)".
                string modName = addedMenyooFilePaths.Count != 1
                    ? $"{Path.GetFileNameWithoutExtension(sourcePath)} ({addedMenyooFilePaths.Count} maps)"
                    : firstName;
                // Only file names are kept, not paths, and names repeated across subfolders stay
                // in the list. UninstallModAsync uses these names to find the copies to delete.
                var fileNames = addedMenyooFilePaths.Select(f => Path.GetFileName(f) ?? string.Empty).Where(n => !string.IsNullOrEmpty(n)).ToList();

                _installLog.LogSuccess($"[INFO] Preparing Menyoo map mod '{modName}' with {addedMenyooFilePaths.Count} map files: {string.Join(", ", fileNames)} (send to DropZone to store)");

                // All Menyoo items share one FolderName, so the library dedupes this type by Name
                // instead (see InstallMenyooAsync).
                return new MapModItem
                {
                    Name = modName,
                    FolderName = AppConfig.MenyooFolderName,
                    MapType = MapType.MenyooXml,
                    SourceFilePath = sourcePath,
                    FileNames = fileNames,
                    TargetDestination = AppConfig.MenyooFolderName
                };
            }
            catch (Exception ex)
            {
                _installLog.LogError($"[ERROR] Failed to prepare Menyoo map mod addition: {ex.Message}", ex);
                return null;
            }
        });
    }

    /// <summary>
    /// Asynchronously prepares added Ymap map mods from an enumerable collection of dropped paths on a background thread.
    /// </summary>
    public async Task<MapModItem?> BuildYmapItemAsync(IEnumerable<string> paths)
    {
        // paths is enumerated again by the loop and by First() below, so it must be a repeatable
        // collection. A sequence that changes between enumerations would make the name and the
        // files disagree.
        if (paths == null || !paths.Any())
        {
            return null;
        }

        return await Task.Run(() =>
        {
            try
            {
                var addedMapPaths = new List<string>();
                string modName = string.Empty;

                // Each drop is handled in one of three ways. A folder is scanned recursively. An
                // archive is extracted to its own temp folder and scanned. A single file is kept
                // if its extension is supported. Anything else is ignored silently. Files from all
                // drops are merged into one item.
                foreach (string path in paths)
                {
                    if (Directory.Exists(path))
                    {
                        var ymaps = Directory.GetFiles(path, AppConfig.MapFileSearchPattern, SearchOption.AllDirectories)
                            .Where(HasSupportedExtension)
                            .ToList();
                        addedMapPaths.AddRange(ymaps);

                        if (string.IsNullOrEmpty(modName))
                        {
                            modName = Path.GetFileName(path);
                        }
                    }
                    else if (File.Exists(path))
                    {
                        if (ArchiveExtractor.IsArchive(path))
                        {
                            string testDir = Path.Combine(Path.GetTempPath(), $"gta5mm_ymap_multi_{Guid.NewGuid()}");
                            Directory.CreateDirectory(testDir);
                            ArchiveExtractor.ExtractArchive(path, testDir);

                            var archiveYmaps = Directory.GetFiles(testDir, AppConfig.MapFileSearchPattern, SearchOption.AllDirectories)
                                .Where(HasSupportedExtension)
                                .ToList();
                            addedMapPaths.AddRange(archiveYmaps);

                            if (string.IsNullOrEmpty(modName))
                            {
                                modName = Path.GetFileNameWithoutExtension(path);
                            }
                        }
                        else if (HasSupportedExtension(path))
                        {
                            addedMapPaths.Add(path);
                            if (string.IsNullOrEmpty(modName))
                            {
                                modName = Path.GetFileNameWithoutExtension(path);
                            }
                        }
                    }
                }

                if (addedMapPaths.Count == 0)
                {
                    _installLog.LogWarning("[WARN] Could not detect any YMAP map files in provided drops.");
                    return null;
                }

                // The final name always comes from the first drop's base name, whichever drops
                // supplied the files. For example, a folder "docks" plus "extras.zip" with five
                // files in total gives "docks (5 files)".
                modName = Path.GetFileNameWithoutExtension(paths.First());
                // FileNames drops duplicate names, while the counts in the log and in the name
                // count every found path. Two same-named files in different folders therefore
                // count twice but are listed once.
                var fileNames = addedMapPaths.Select(f => Path.GetFileName(f) ?? string.Empty).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
                string targetDestination = "custom_mod_maps";

                _installLog.LogSuccess($"[INFO] Preparing Ymap map mod '{modName}' with {addedMapPaths.Count} map files (send to DropZone to store), target: {targetDestination}");

                // Every Ymap item uses the same target because installs pack all of them into one
                // shared custom maps DLC rather than one pack per mod.
                return new MapModItem
                {
                    Name = addedMapPaths.Count != 1 ? $"{modName} ({addedMapPaths.Count} files)" : modName,
                    FolderName = "custom_mod_maps",
                    MapType = MapType.Ymap,
                    SourceFilePath = paths.First(),
                    FileNames = fileNames,
                    TargetDestination = targetDestination
                };
            }
            catch (Exception ex)
            {
                _installLog.LogError($"[ERROR] Failed to prepare Ymap map mod addition: {ex.Message}", ex);
                return null;
            }
        });
    }

    /// <summary>
    /// The input extension is lower-cased before being compared with the five configured map
    /// resource extensions, so a configured value with any upper-case letter would never match.
    /// </summary>
    private static bool HasSupportedExtension(string path)
    {
        string ext = Path.GetExtension(path).ToLowerInvariant();
        return ext == AppConfig.YmapExt || ext == AppConfig.YdrExt || ext == AppConfig.YtdExt || ext == AppConfig.YftExt || ext == AppConfig.YbnExt;
    }

    #endregion

    #region Map Mod Execution

    /// <summary>
    /// Installs an Addon/DLC map archive package by copying it to the game's DLCPacks folder.
    /// </summary>
    public async Task<bool> InstallAddonDlcAsync(GameInstallInfo game, MapModItem map)
    {
        // The steps run in this order: copy the archive into its own DLCPacks subfolder, convert
        // it for Enhanced, register it in dlclist, then update the library and history. An
        // exception before the library write returns false and leaves the library untouched. A
        // failed dlclist registration only warns.
        try
        {
            _installLog.LogInfo($"[INFO] Installing Addon/DLC Map Mod '{map.Name}' to DLCPacks folder...");

            // CombineWithinFolder throws if FolderName resolves outside DLCPacks, e.g. "..\\x", or
            // to DLCPacks itself. The catch below turns that into false before any folder is
            // created.
            string targetDlcPackPath = CombineWithinFolder(game.DlcPacksPath, map.FolderName);
            if (!Directory.Exists(targetDlcPackPath))
            {
                Directory.CreateDirectory(targetDlcPackPath);
            }

            // The destination always takes the standard DLC archive file name, whatever the
            // dropped file was called, and an existing archive there is overwritten.
            string destRpf = Path.Combine(targetDlcPackPath, AppConfig.DlcRpfFileName);
            string sourceExt = Path.GetExtension(map.SourceFilePath).ToLowerInvariant();

            // A plain .rpf is copied as is. A compressed archive is extracted again because
            // preparation already deleted its temp copy.
            if (sourceExt == AppConfig.RpfExtension)
            {
                File.Copy(map.SourceFilePath, destRpf, true);
            }
            else if (ArchiveExtractor.IsArchive(map.SourceFilePath))
            {
                // Extract the zip/7z/rar temporarily
                string extractTempDir = Path.Combine(Path.GetTempPath(), $"gta5mm_move_dlc_{Guid.NewGuid()}");
                Directory.CreateDirectory(extractTempDir);

                ArchiveExtractor.ExtractArchive(map.SourceFilePath, extractTempDir);
                string? found = Directory.GetFiles(extractTempDir, AppConfig.DlcRpfFileName, SearchOption.AllDirectories).FirstOrDefault();
                if (found != null)
                {
                    File.Copy(found, destRpf, true);
                }
                else
                {
                    _installLog.LogError($"[ERROR] Could not locate '{AppConfig.DlcRpfFileName}' in archive {map.SourceFilePath}", null);
                    return false;
                }

                try
                {
                    Directory.Delete(extractTempDir, true);
                }
                catch
                {
                }
            }

            // Automatically convert to Enhanced format if modern universe is active
            if (game.IsEnhanced && File.Exists(destRpf))
            {
                _installLog.LogInfo($"[INFO] Automatically converting Addon/DLC Map Mod '{map.Name}' to Enhanced format...");
                await _gen9Service.ConvertRpfToLegacyAsync(destRpf, (msg) => _installLog.LogInfo(msg), null);
            }

            bool injected = await _dlcService.AddDlcListEntryAsync(game.GamePath, map.FolderName);
            if (!injected)
            {
                _installLog.LogWarning("[ERROR] Failed to inject Addon DLC map pack to dlclist.xml");
            }

            map.IsInstalled = true;
            map.InstalledAt = DateTime.UtcNow;

            // Save to library file
            var mapList = await ReadModItemsAsync();
            // Read-modify-write: the entry with the same Id, and any Addon DLC entry with the same
            // folder, are dropped, since reinstalling into that folder overwrote the pack. The new
            // entry goes first. An unreadable library throws here, after the files were copied,
            // and the method returns false without saving.
            mapList.RemoveAll(m => m.Id == map.Id || (m.FolderName == map.FolderName && m.MapType == MapType.AddonDlc));
            mapList.Insert(0, map);
            await SaveModItemsAsync(mapList);

            // Record in install history
            try
            {
                // The installed path is recorded relative to the game folder. The dlclist line is
                // built from the tag, the platform prefix and the folder, e.g. folder "harbor"
                // gives "<tag> = <prefix>harbor/".
                var historyItem = new ModHistoryItem
                {
                    Id = map.Id,
                    ModName = map.Name,
                    ModType = ModType.AddonDlc,
                    Author = "Dropped File / Manual Extract",
                    InstalledAt = map.InstalledAt,
                    InstalledFiles = new List<string> { Path.Combine(AppConfig.ModsFolderName, AppConfig.UpdateFolderName, AppConfig.X64FolderName, AppConfig.DlcPacksFolderName, map.FolderName) },
                    XmlModifications = new List<XmlModificationEntry>
                    {
                        new XmlModificationEntry { InternalPath = AppConfig.DlcListFileName, AddedLine = $"{AppConfig.DlcListItemTag} = {AppConfig.DlcPackPlatformPrefix}{map.FolderName}/" }
                    }
                };
                await _historyStore.RecordHistoryAsync(game.GamePath, historyItem);
            }
            catch (Exception logEx)
            {
                _installLog.LogWarning($"[WARN] Failed to log Addon/DLC Map installation: {logEx.Message}");
            }

            _installLog.LogSuccess($"[SUCCESS] Successfully installed Addon/DLC Map Mod '{map.Name}' (DLCPack Folder: {map.FolderName}).");

            return true;
        }
        catch (Exception ex)
        {
            _installLog.LogError($"[ERROR] Failed to move Addon/DLC Map to DLCPacks folder: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Installs a Menyoo XML map by copying its map XML files to the game's Menyoo folder.
    /// </summary>
    public async Task<bool> InstallMenyooAsync(GameInstallInfo game, MapModItem map)
    {
        try
        {
            _installLog.LogInfo($"[INFO] Installing Menyoo Map Mod '{map.Name}' to Grand Theft V/{AppConfig.MenyooStuffFolderName}/{AppConfig.MenyooFolderName}...");

            string mapsDir = Path.Combine(game.GamePath, AppConfig.MenyooStuffFolderName, AppConfig.MenyooFolderName);
            if (!Directory.Exists(mapsDir))
            {
                Directory.CreateDirectory(mapsDir);
            }

            // The archive test comes first, because an archive is also an existing file and would
            // otherwise reach the single-file branch.
            if (ArchiveExtractor.IsArchive(map.SourceFilePath))
            {
                string extractTempDir = Path.Combine(Path.GetTempPath(), $"gta5mm_menyoo_{Guid.NewGuid()}");
                Directory.CreateDirectory(extractTempDir);
                ArchiveExtractor.ExtractArchive(map.SourceFilePath, extractTempDir);
                string[] xmls = Directory.GetFiles(extractTempDir, AppConfig.XmlExt, SearchOption.AllDirectories);
                foreach (string xml in xmls)
                {
                    string cleanName = Path.GetFileName(xml).ToLowerInvariant();
                    if (cleanName == AppConfig.DlcListFileName || cleanName == AppConfig.ContentXmlFileName || cleanName == AppConfig.SetupXmlFileName || cleanName.EndsWith(AppConfig.MapMetaExt))
                    {
                        continue;
                    }

                    // Files land flat in the Menyoo folder by file name, so subfolder structure is
                    // lost and same-named XMLs overwrite each other; the last one copied wins.
                    string destXml = Path.Combine(mapsDir, Path.GetFileName(xml));
                    File.Copy(xml, destXml, true);
                    _installLog.LogInfo($"[INFO] Copied Menyoo map XML: {Path.GetFileName(xml)}");
                }

                try
                {
                    Directory.Delete(extractTempDir, true);
                }
                catch
                {
                }
            }
            else if (Directory.Exists(map.SourceFilePath))
            {
                foreach (string xml in Directory.GetFiles(map.SourceFilePath, AppConfig.XmlExt, SearchOption.AllDirectories))
                {
                    string cleanName = Path.GetFileName(xml).ToLowerInvariant();
                    if (cleanName == AppConfig.DlcListFileName || cleanName == AppConfig.ContentXmlFileName || cleanName == AppConfig.SetupXmlFileName || cleanName.EndsWith(AppConfig.MapMetaExt))
                    {
                        continue;
                    }

                    File.Copy(xml, Path.Combine(mapsDir, Path.GetFileName(xml)), true);
                    _installLog.LogInfo($"[INFO] Copied Menyoo map XML: {Path.GetFileName(xml)}");
                }
            }
            else
            {
                // A single XML source is copied under its own name. This is the same name
                // UninstallModAsync deletes first.
                string destXml = Path.Combine(mapsDir, Path.GetFileName(map.SourceFilePath));
                File.Copy(map.SourceFilePath, destXml, true);
                _installLog.LogInfo($"[INFO] Copied Menyoo map XML: {Path.GetFileName(map.SourceFilePath)}");
            }

            map.IsInstalled = true;
            map.InstalledAt = DateTime.UtcNow;

            // Save to library file
            var mapList = await ReadModItemsAsync();
            // Menyoo entries all share one FolderName, so an older entry with the same display
            // name is replaced, as well as any entry with the same Id.
            mapList.RemoveAll(m => m.Id == map.Id || (m.Name == map.Name && m.MapType == MapType.MenyooXml));
            mapList.Insert(0, map);
            await SaveModItemsAsync(mapList);

            // Record in install history
            try
            {
                // The history entry holds a single path built from the source's file name. For
                // folder or archive sources, that is the folder or archive name rather than the
                // copied XMLs.
                var historyItem = new ModHistoryItem
                {
                    Id = map.Id,
                    ModName = map.Name,
                    ModType = ModType.Script,
                    Author = "Dropped File / Manual Extract",
                    InstalledAt = map.InstalledAt,
                    InstalledFiles = new List<string> { Path.Combine(AppConfig.MenyooStuffFolderName, AppConfig.MenyooFolderName, Path.GetFileName(map.SourceFilePath)) }
                };
                await _historyStore.RecordHistoryAsync(game.GamePath, historyItem);
            }
            catch (Exception logEx)
            {
                _installLog.LogWarning($"[WARN] Failed to log Menyoo Map installation: {logEx.Message}");
            }

            _installLog.LogSuccess($"[SUCCESS] Successfully installed Menyoo Map Mod '{map.Name}'.");
            _installLog.LogInfo("[INFO] Open the F4 or F5 menu in-game, go to 'Load from XML / Map Files', and select the mod.");

            return true;
        }
        catch (Exception ex)
        {
            _installLog.LogError($"[ERROR] Failed to move Menyoo Map to menyooStuff folder: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Installs a Ymap map by packing its files into the custom maps DLC archive in the game's DLCPacks folder.
    /// </summary>
    public async Task<bool> InstallYmapAsync(GameInstallInfo game, MapModItem map)
    {
        // The order matters. Keys are loaded before any archive is opened. The staging folders and
        // the shared pack are ensured before the pack is opened. Then files are written into the
        // inner maps archive, the dlclist entry is added, and the library and history are updated.
        string targetDestination = "custom_mod_maps";
        _installLog.LogInfo($"[INFO] Installing Ymap Map Mod into '{targetDestination}'...");

        try
        {
            // CodeWalker needs the game's keys to read and write encrypted archives, so they are
            // loaded before the pack is opened below.
            EnsureKeysLoaded(game.GamePath);
            await _archiveSync.EnsureStagingFoldersAsync(game.GamePath);

            string targetDlcPackPath = Path.Combine(game.DlcPacksPath, AppConfig.CustomMapsFolderName);
            if (!Directory.Exists(targetDlcPackPath))
            {
                Directory.CreateDirectory(targetDlcPackPath);
            }

            string dlcRpfPath = Path.Combine(targetDlcPackPath, AppConfig.DlcRpfFileName);
            // Makes sure the shared pack exists at dlcRpfPath before it is opened. The extracted
            // template path and the DLC service are passed along for that.
            await DlcPackManager.EnsureDlcPackAsync(game, _installLog, _dlcService, _extractedRpfPath);

            // Open the DLC archive and find or create the archive that holds the map files
            var dlcArchive = new CodeWalker.GameFiles.RpfFile(dlcRpfPath, Path.GetFileName(dlcRpfPath));
            dlcArchive.ScanStructure(_ => { }, _ => { });

            // The platform folder inside the pack is found case-insensitively and reused, and it
            // is created only when it is missing.
            CodeWalker.GameFiles.RpfDirectoryEntry rootData =
                dlcArchive.Root.Directories.FirstOrDefault(d => string.Equals(d.NameLower, AppConfig.X64FolderName, StringComparison.OrdinalIgnoreCase))
                ?? CodeWalker.GameFiles.RpfFile.CreateDirectory(dlcArchive.Root, AppConfig.X64FolderName);

            // The inner maps archive is looked up among the pack's child archives by the primary
            // name, then by the alternate. A new unencrypted (OPEN) archive is created under the
            // platform folder only when neither exists.
            CodeWalker.GameFiles.RpfFile? mapsRpf = null;
            if (dlcArchive.Children != null)
            {
                mapsRpf = dlcArchive.Children.FirstOrDefault(c => string.Equals(c.NameLower, AppConfig.MapRpfFileName, StringComparison.OrdinalIgnoreCase))
                          ?? dlcArchive.Children.FirstOrDefault(c => string.Equals(c.NameLower, AppConfig.MapRpfAltFileName, StringComparison.OrdinalIgnoreCase));
            }

            if (mapsRpf == null)
            {
                mapsRpf = CodeWalker.GameFiles.RpfFile.CreateNew(rootData, AppConfig.MapRpfFileName, CodeWalker.GameFiles.RpfEncryption.OPEN);
            }

            var sourceFiles = new List<string>();
            string? extractTempDir = null;

            if (ArchiveExtractor.IsArchive(map.SourceFilePath))
            {
                extractTempDir = Path.Combine(Path.GetTempPath(), $"gta5mm_ymap_{Guid.NewGuid()}");
                Directory.CreateDirectory(extractTempDir);
                ArchiveExtractor.ExtractArchive(map.SourceFilePath, extractTempDir);

                var extracted = Directory.GetFiles(extractTempDir, AppConfig.MapFileSearchPattern, SearchOption.AllDirectories)
                    .Where(HasSupportedExtension)
                    .ToList();
                sourceFiles.AddRange(extracted);
            }
            else if (Directory.Exists(map.SourceFilePath))
            {
                sourceFiles.AddRange(Directory.GetFiles(map.SourceFilePath, AppConfig.MapFileSearchPattern, SearchOption.AllDirectories)
                    .Where(HasSupportedExtension));
            }
            else
            {
                // A single-file source keeps its sibling files only through FileNames, which are
                // looked up beside it. Names no longer on disk are skipped. If none are found, the
                // source file itself is packed.
                string? sourceDir = Path.GetDirectoryName(map.SourceFilePath);
                if (!string.IsNullOrEmpty(sourceDir) && map.FileNames != null && map.FileNames.Count > 0)
                {
                    foreach (string file in map.FileNames)
                    {
                        string candidate = Path.Combine(sourceDir, file);
                        if (File.Exists(candidate))
                        {
                            sourceFiles.Add(candidate);
                        }
                    }
                }

                if (sourceFiles.Count == 0 && File.Exists(map.SourceFilePath))
                {
                    sourceFiles.Add(map.SourceFilePath);
                }
            }

            // Each file is read whole into memory, converted if needed, and then written by file
            // name into the root of the maps archive.
            foreach (string filePath in sourceFiles)
            {
                byte[] fileData = await File.ReadAllBytesAsync(filePath);
                string fileName = Path.GetFileName(filePath);
                string lowerExt = Path.GetExtension(fileName).ToLowerInvariant();

                // Convert files to Enhanced format if Enhanced universe is active
                if (game.IsEnhanced && _gen9Service.NeedsGen9Conversion(fileName, fileData))
                {
                    byte[]? converted = _gen9Service.ConvertToLegacy(fileData, lowerExt, fileName, (msg) => _installLog.LogInfo(msg));
                    if (converted != null)
                    {
                        fileData = converted;
                        _installLog.LogSuccess($"[INFO] Converted '{fileName}' to Enhanced format.");
                    }
                }

                CodeWalker.GameFiles.RpfFile.CreateFile(mapsRpf.Root, fileName, fileData, true);
                _installLog.LogInfo($"[INFO] Installed Ymap map resource '{fileName}'.");
            }

            // Clean up the extraction temp workspace if we created it
            if (extractTempDir != null && Directory.Exists(extractTempDir))
            {
                try
                {
                    Directory.Delete(extractTempDir, true);
                }
                catch
                {
                }
            }

            // The result is not checked here. The entry names the shared custom maps folder, not
            // the individual mod.
            await _dlcService.AddDlcListEntryAsync(game.GamePath, AppConfig.CustomMapsFolderName);

            map.IsInstalled = true;
            map.InstalledAt = DateTime.UtcNow;

            // Save to library file
            var mapList = await ReadModItemsAsync();
            // Ymap entries all share one folder, so an older entry with the same display name is
            // replaced, as well as any entry with the same Id.
            mapList.RemoveAll(m => m.Id == map.Id || (m.Name == map.Name && m.MapType == MapType.Ymap));
            mapList.Insert(0, map);
            await SaveModItemsAsync(mapList);

            // Record in install history
            try
            {
                // Only bare file names are recorded, since every file sits in the shared maps
                // archive rather than in a folder of its own.
                var historyItem = new ModHistoryItem
                {
                    Id = map.Id,
                    ModName = map.Name,
                    ModType = ModType.Replace,
                    Author = "Dropped File / Manual Ymap Extract",
                    InstalledAt = map.InstalledAt,
                    InstalledFiles = sourceFiles.Select(f => Path.GetFileName(f)).ToList()
                };
                await _historyStore.RecordHistoryAsync(game.GamePath, historyItem);
            }
            catch (Exception logEx)
            {
                _installLog.LogWarning($"[WARN] Failed to log Ymap Map installation: {logEx.Message}");
            }

            _installLog.LogSuccess($"[SUCCESS] Successfully installed Ymap Map Mod '{map.Name}' with {sourceFiles.Count} files into {targetDestination}.");

            return true;
        }
        catch (Exception ex)
        {
            _installLog.LogError($"[ERROR] Failed to move Ymap Map to GTA 5/DLCPacks path: {ex.Message}", ex);
            return false;
        }
    }

    #endregion

    #region Persistent JSON Storage

    /// <summary>Installs a staged map the way its kind needs.</summary>
    public Task<bool> InstallMapAsync(GameInstallInfo game, MapModItem map) => map.MapType switch
    {
        MapType.Ymap => InstallYmapAsync(game, map),
        MapType.MenyooXml => InstallMenyooAsync(game, map),
        _ => InstallAddonDlcAsync(game, map),
    };

    /// <summary>
    /// Loads the persisted list of installed map mods from the map mod library file.
    /// </summary>
    public async Task<List<MapModItem>> LoadModItemsAsync()
    {
        try
        {
            return await ReadModItemsAsync();
        }
        catch (Exception ex)
        {
            // An unreadable or malformed library also yields an empty list here; installs and
            // uninstalls read it through ReadModItemsAsync and fail instead of overwriting it.
            _installLog.LogError($"[ERROR] Failed to load Map Mod library: {ex.Message}", ex);
            return new List<MapModItem>();
        }
    }

    private async Task<List<MapModItem>> ReadModItemsAsync()
    {
        // A missing library file is not an error. It simply means an empty library. A JSON null
        // literal deserializes to null and is treated as empty.
        if (!File.Exists(_mapModLibraryFilePath)) return new List<MapModItem>();
        string json = await File.ReadAllTextAsync(_mapModLibraryFilePath, System.Text.Encoding.UTF8);
        return JsonConvert.DeserializeObject<List<MapModItem>>(json) ?? new List<MapModItem>();
    }

    /// <summary>
    /// Saves the persisted list of installed map mods to the map mod library file.
    /// </summary>
    public async Task SaveModItemsAsync(List<MapModItem> mapList)
    {
        // The whole file is rewritten with indented JSON. Write errors are logged, not thrown, so
        // install and uninstall still report success when the save failed. The library folder must
        // already exist, because the write does not create it.
        try
        {
            string json = JsonConvert.SerializeObject(mapList, Formatting.Indented);
            await File.WriteAllTextAsync(_mapModLibraryFilePath, json, System.Text.Encoding.UTF8);
        }
        catch (Exception ex)
        {
            _installLog.LogError($"[ERROR] Failed to save Map Mod library: {ex.Message}", ex);
        }
    }

    #endregion

    #region Map Mod Uninstall

    /// <summary>
    /// Uninstalls a map mod by removing its installed files and its library entry.
    /// </summary>
    public async Task<bool> UninstallModAsync(GameInstallInfo game, MapModItem map)
    {
        // Only Addon DLC and Menyoo items have files removed here. Types without a case skip file
        // removal and go straight to the library update.
        try
        {
            switch (map.MapType)
            {
                case MapType.AddonDlc:
                    // Delete Addon/DLC map DLCPack folder from GTA DLCPacks path
                    string dlcPathAddon = CombineWithinFolder(game.DlcPacksPath, map.FolderName);
                    if (Directory.Exists(dlcPathAddon))
                    {
                        Directory.Delete(dlcPathAddon, true);
                    }

                    // The result of removing the dlclist entry is not checked. The pack folder is
                    // already gone at this point.
                    await _dlcService.RemoveDlcListEntryAsync(game.GamePath, map.FolderName);
                    break;

                case MapType.MenyooXml:
                    // Delete the XML map files from the game's Menyoo folder
                    string menyooFile = Path.Combine(game.GamePath, AppConfig.MenyooStuffFolderName, AppConfig.MenyooFolderName, Path.GetFileName(map.SourceFilePath));
                    if (File.Exists(menyooFile))
                    {
                        File.Delete(menyooFile);
                    }

                    foreach (string file in map.FileNames ?? new List<string>())
                    {
                        string copiedXml = Path.Combine(game.GamePath, AppConfig.MenyooStuffFolderName, AppConfig.MenyooFolderName, Path.GetFileName(file));
                        if (File.Exists(copiedXml))
                        {
                            File.Delete(copiedXml);
                        }
                    }

                    break;
            }

            // The flag changes only on the caller's object. The stored entry is removed below
            // rather than saved with the flag.
            map.IsInstalled = false;

            // Update library file
            var mapList = await ReadModItemsAsync();
            // Removal here is by Id only, unlike the installs, which also match by folder or name.
            mapList.RemoveAll(m => m.Id == map.Id);
            await SaveModItemsAsync(mapList);

            _installLog.LogSuccess($"[SUCCESS] Map Mod uninstalled cleanly: {map.Name}");

            return true;
        }
        catch (Exception ex)
        {
            _installLog.LogError($"[ERROR] Failed to uninstall Map Mod: {ex.Message}", ex);
            return false;
        }
    }

    #endregion

    #region Game Keys

    /// <summary>
    /// Resolves both paths to full form and computes where the combined path sits relative to the
    /// base. It rejects the base itself ("."), its parent (".."), another root, and anything above
    /// the base. With base "C:\G\dlcpacks", "harbor" gives "harbor" and passes; "..\x" gives "..\x"
    /// and throws; "" gives "." and throws; "D:\y" yields a rooted result and throws. Combining the
    /// base with "." normalizes a trailing separator before comparing.
    /// </summary>
    private static string CombineWithinFolder(string baseDir, string folderName)
    {
        string combined = Path.Combine(baseDir, folderName);
        string basePath = Path.GetFullPath(Path.Combine(baseDir, "."));
        string relative = Path.GetRelativePath(basePath, Path.GetFullPath(combined));
        if (relative == "." || relative == ".." || Path.IsPathRooted(relative) ||
            relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar))
        {
            throw new InvalidOperationException($"Map folder name '{folderName}' does not resolve to a folder inside '{baseDir}'.");
        }

        return combined;
    }

    /// <summary>
    /// A blank or missing game path skips key loading silently instead of throwing. Enhanced here
    /// is decided by whether either configured executable exists, separately from the
    /// game.IsEnhanced flag used for conversion.
    /// </summary>
    private void EnsureKeysLoaded(string gamePath)
    {
        if (string.IsNullOrEmpty(gamePath) || !Directory.Exists(gamePath))
        {
            return;
        }

        bool hasEnhancedExecutable = File.Exists(Path.Combine(gamePath, AppConfig.EnhancedExecutableName)) ||
                                     File.Exists(Path.Combine(gamePath, AppConfig.EnhancedAltExecutableName));
        CodeWalker.GameFiles.GTA5Keys.EnsureLoaded(gamePath, hasEnhancedExecutable, null, LogKeyInfo, LogKeyWarning);
    }

    /// <summary>
    /// Routes key-loading information messages into the install log as info entries.
    /// </summary>
    private void LogKeyInfo(string message)
    {
        _installLog.LogInfo(message);
    }

    /// <summary>
    /// Routes key-loading warnings into the install log as warnings, so they appear with the
    /// install's own messages.
    /// </summary>
    private void LogKeyWarning(string message)
    {
        _installLog.LogWarning(message);
    }

    #endregion
}
