using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using GTA5ModInstaller;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace App.Installer
{
    /// <summary>
    /// Imports, installs and tracks weapon mods (YFT/YDD/YTD).
    /// Files are packed into the DLC archive with the CodeWalker engine.
    /// </summary>
    public class WeaponModManager : IWeaponModService
    {
        #region Fields

        private readonly ILogger _log;
        private readonly IRpfArchiveSync _archiveSync;
        private readonly IDlcListService _dlcService;
        private readonly IModHistoryStore _historyService;
        private readonly IGen9ConversionService _gen9Service;

        private readonly string _weaponModsCacheFile;
        private readonly string _dlcTemplatePath;

        #endregion

        public WeaponModManager(ILogger log, IRpfArchiveSync archiveSync, IDlcListService dlcService, IModHistoryStore historyService, IGen9ConversionService gen9Service)
        {
            _log = log;
            _archiveSync = archiveSync;
            _dlcService = dlcService;
            _historyService = historyService;
            _gen9Service = gen9Service;

            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            _weaponModsCacheFile = Path.Combine(baseDirectory, AppConstants.Paths.WeaponModsCacheFile);
            _dlcTemplatePath = Path.Combine(baseDirectory, AppConstants.Paths.DlcTemplateFolder, "共创者DLC内容文件.rpf");
        }

        #region Analysis Methods

        /// <summary>
        /// Analyze the archives or folders and return the first identified weapon mod
        /// </summary>
        public async Task<WeaponModItem?> ImportWeaponModAsync(string[] pathsOrArchives)
        {
            // Null when nothing is recognised.
            var results = await ImportWeaponModsAsync(pathsOrArchives);
            return results.FirstOrDefault();
        }

        /// <summary>
        /// Analyze the archives or folders and identify one weapon mod per weapon name
        /// </summary>
        public async Task<List<WeaponModItem>> ImportWeaponModsAsync(string[] pathsOrArchives)
        {
            var results = new List<WeaponModItem>();
            if (pathsOrArchives == null || pathsOrArchives.Length == 0)
                return results;

            // Extraction and directory scans run off the caller's thread.
            return await Task.Run(() =>
            {
                try
                {
                    var allFiles = new List<string>();
                    string? sourcePath = null;
                    var fileSources = new Dictionary<string, string>();

                    foreach (var pathOrArchive in pathsOrArchives)
                    {
                        if (Directory.Exists(pathOrArchive))
                        {
                            // Folder Mode
                            sourcePath ??= pathOrArchive;
                            var files = Directory.GetFiles(pathOrArchive, "*.*", SearchOption.AllDirectories)
                                .Where(f => IsSupportedModFile(f))
                                .ToList();
                            allFiles.AddRange(files);
                            foreach (var f in files) fileSources[f] = pathOrArchive;
                        }
                        else if (File.Exists(pathOrArchive))
                        {
                            if (ArchiveExtractor.IsArchive(pathOrArchive))
                            {
                                // Archive Mode - extract to a temporary folder
                                sourcePath ??= pathOrArchive;
                                // This folder is not deleted here, because the returned FilePaths
                                // point into it and must stay readable until they are used.
                                var tempDir = Path.Combine(Path.GetTempPath(), $"CodeWalker_{Guid.NewGuid():N}");
                                Directory.CreateDirectory(tempDir);

                                ArchiveExtractor.ExtractArchive(pathOrArchive, tempDir);

                                var files = Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories)
                                    .Where(f => IsSupportedModFile(f))
                                    .ToList();
                                allFiles.AddRange(files);
                                foreach (var f in files) fileSources[f] = pathOrArchive;
                            }
                            else if (IsSupportedModFile(pathOrArchive))
                            {
                                // Single file mode
                                allFiles.Add(pathOrArchive);
                                fileSources[pathOrArchive] = Path.GetDirectoryName(pathOrArchive) ?? string.Empty;
                                sourcePath ??= Path.GetDirectoryName(pathOrArchive);
                            }
                        }
                    }

                    // No supported files gives an empty list, not an error.
                    if (allFiles.Count == 0)
                        return results;

                    // Group files by weapon name - supports multiple weapons in a single archive
                    var weaponGroups = GroupFilesByWeaponName(allFiles);

                    // Create a WeaponModItem for each weapon group
                    var unknownId = AppConstants.WeaponModIds.Unknown;
                    foreach (var (identifiedName, files) in weaponGroups)
                    {
                        // The same path can arrive twice, for example when a folder and a file
                        // inside it are both passed. The comparison is case-sensitive.
                        var distinctFiles = files.Distinct().ToList();

                        // Calculate the total size
                        var totalSize = distinctFiles.Where(File.Exists).Sum(f => new FileInfo(f).Length);
                        var formattedSize = $"{totalSize / (1024.0 * 1024.0):F1} MB";

                        _log?.LogSuccess($"[{AppConstants.LogTags.CodeWalker}] Recognizing results: {identifiedName} ({distinctFiles.Count} files){unknownId}");

                        results.Add(new WeaponModItem
                        {
                            Name = identifiedName,
                            SourcePath = distinctFiles.Count > 0 && fileSources.TryGetValue(distinctFiles[0], out var itemSource) ? itemSource : sourcePath ?? string.Empty,
                            FilePaths = distinctFiles,
                            FormattedSize = formattedSize,
                            IsValid = true,
                            StatusMessage = $"Normalized Code Walker - {distinctFiles.Count} files"
                        });
                    }

                    return results;
                }
                catch (Exception ex)
                {
                    _log?.LogError($"[{AppConstants.LogTags.CodeWalker}] Analysis failed: {ex.Message}", ex);
                    // Returns the items built before the failure, which may be none.
                    return results;
                }
            });
        }

        #endregion

        #region Install functionality

        /// <summary>
        /// Install the weapon mod into the DLC archive using the code walker engine
        /// </summary>
        public async Task<bool> InstallWeaponModAsync(GameInstallInfo gameInfo, WeaponModItem weaponMod)
        {
            _log?.LogInfo($"[{AppConstants.LogTags.CodeWalker}] Start installing: {weaponMod.Name}");

            try
            {
                // Make sure GTA5Keys is loaded
                EnsureGtaKeysLoaded(gameInfo.GamePath);

                await _archiveSync.EnsureStagingFoldersAsync(gameInfo.GamePath);

                var dlcPackPath = Path.Combine(gameInfo.DlcPacksPath, "patchday28ng");
                if (!Directory.Exists(dlcPackPath))
                {
                    Directory.CreateDirectory(dlcPackPath);
                }

                // Same file name as the template at _dlcTemplatePath.
                var rpfPath = Path.Combine(dlcPackPath, "共创者DLC内容文件.rpf");

                // Make sure the DLC pack exists
                await DlcPackManager.EnsureDlcPackAsync(gameInfo, _log, _dlcService, _dlcTemplatePath);

                // The DLC pack must already exist at this point, so this runs after
                // EnsureDlcPackAsync.
                var rpfFile = new CodeWalker.GameFiles.RpfFile(rpfPath, Path.GetFileName(rpfPath));
                // Fills Root and Children, which the lookups below read. Progress and error
                // messages are discarded.
                rpfFile.ScanStructure(_ => { }, _ => { });

                // Find or create files directory
                var filesDir = rpfFile.Root.Directories
                    .FirstOrDefault(d => string.Equals(d.NameLower, AppConstants.RpfPaths.FilesDirectory, StringComparison.OrdinalIgnoreCase));
                if (filesDir == null)
                {
                    filesDir = CodeWalker.GameFiles.RpfFile.CreateDirectory(rpfFile.Root, AppConstants.RpfPaths.FilesDirectory);
                }

                // Find or create update.rpf
                CodeWalker.GameFiles.RpfFile? modRpfFile = null;
                // Children is null when the archive holds no nested RPF yet.
                if (rpfFile.Children != null)
                {
                    modRpfFile = rpfFile.Children.FirstOrDefault(c => string.Equals(c.NameLower, AppConstants.RpfPaths.UpdateRpf, StringComparison.OrdinalIgnoreCase));
                }

                if (modRpfFile == null)
                {
                    // Created unencrypted (OPEN) under the files directory.
                    modRpfFile = CodeWalker.GameFiles.RpfFile.CreateNew(filesDir, AppConstants.RpfPaths.UpdateRpf, CodeWalker.GameFiles.RpfEncryption.OPEN);
                }

                // Determine the file list to process
                var filesToProcess = new List<string>();
                string? tempExtractedDir = null;

                // When SourcePath is an archive, it is extracted again and the supported files of
                // this item's weapon group in it are packed, not FilePaths.
                if (ArchiveExtractor.IsArchive(weaponMod.SourcePath))
                {
                    // Decompress the archive to a temporary directory
                    tempExtractedDir = Path.Combine(
                        Path.GetTempPath(),
                        $"{AppConstants.TempDirs.AppTempPrefix}{Guid.NewGuid().ToString(AppConstants.Format.GuidFormat)}");
                    Directory.CreateDirectory(tempExtractedDir);
                    ArchiveExtractor.ExtractArchive(weaponMod.SourcePath, tempExtractedDir);

                    var extractedFiles = Directory.GetFiles(tempExtractedDir, "*.*", SearchOption.AllDirectories)
                        .Where(f => IsSupportedModFile(f))
                        .ToList();
                    if (GroupFilesByWeaponName(extractedFiles).TryGetValue(weaponMod.Name, out var weaponFiles))
                        filesToProcess.AddRange(weaponFiles);
                }
                else
                {
                    // Use the file paths stored in the WeaponModItem when scanning
                    filesToProcess.AddRange(weaponMod.FilePaths.Where(File.Exists));
                }

                // Process each file
                foreach (var filePath in filesToProcess)
                {
                    var fileData = await File.ReadAllBytesAsync(filePath);
                    var fileName = Path.GetFileName(filePath);
                    var ext = Path.GetExtension(fileName).ToLowerInvariant();

                    // Enhanced edition: convert the resource before packing
                    if (gameInfo.IsEnhanced && _gen9Service.NeedsGen9Conversion(fileName, fileData))
                    {
                        var converted = _gen9Service.ConvertToLegacy(fileData, ext, fileName, msg => _log?.LogInfo(msg));
                        if (converted != null)
                        {
                            fileData = converted;
                            _log?.LogSuccess($"[{AppConstants.LogTags.CodeWalker}] Trilingual conversion: {fileName}");
                        }
                    }

                    // Only the file name is used, so the folder layout of the source is not kept
                    // inside update.rpf.
                    CodeWalker.GameFiles.RpfFile.CreateFile(modRpfFile.Root, fileName, fileData, true);
                    _log?.LogInfo($"[{AppConstants.LogTags.CodeWalker}] Added: {fileName}");
                }

                // Cleaning temporary files
                if (tempExtractedDir != null && Directory.Exists(tempExtractedDir))
                {
                    try { Directory.Delete(tempExtractedDir, recursive: true); }
                    catch { /* Ignore cleanup errors - temp files will be cleaned by system */ }
                }

                await _dlcService.AddDlcListEntryAsync(gameInfo.GamePath, "patchday28ng");

                _log?.LogSuccess($"[{AppConstants.LogTags.CodeWalker}] Installation completed: {weaponMod.Name} ({filesToProcess.Count} files){AppConstants.WeaponModIds.Unknown}");

                // Put the installed mod at the top of the cached list
                var weaponMods = await ReadWeaponModsAsync();
                // Matching on Name as well as Id replaces an earlier install of the same weapon
                // under another Id. Insert(0) keeps the latest install first.
                weaponMods.RemoveAll(m => m.Id == weaponMod.Id || m.Name == weaponMod.Name);
                weaponMods.Insert(0, weaponMod);
                await SaveWeaponModsAsync(weaponMods);

                // Update installation history (consistent with other mod types)
                var historyInfo = new ModHistoryItem
                {
                    Id = weaponMod.Id,
                    ModName = weaponMod.Name,
                    ModType = ModType.Replace,
                    Author = AppConstants.LogTags.CodeWalker,
                    InstalledAt = DateTime.UtcNow,
                    InstalledFiles = weaponMod.FilePaths != null ? new List<string>(weaponMod.FilePaths) : new List<string>()
                };
                // The install has already succeeded at this point, so a history failure is only
                // logged.
                try
                {
                    await _historyService.RecordHistoryAsync(gameInfo.GamePath, historyInfo);
                }
                catch (Exception histEx)
                {
                    _log?.LogWarning($"[{AppConstants.LogTags.CodeWalker}] Failed to update installation history: {histEx.Message}");
                    // History write failure does not affect overall successful installation
                }

                // True even if the cache save failed, since SaveWeaponModsAsync only logs its
                // errors.
                return true;
            }
            catch (Exception ex)
            {
                _log?.LogError($"[{AppConstants.LogTags.CodeWalker}] Installation failed: {ex.Message}", ex);
                return false;
            }
        }

        #endregion

        #region Verification and caching

        /// <summary>
        /// Check whether the file has a supported weapon mod extension
        /// </summary>
        private static bool IsSupportedModFile(string filePath)
        {
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            return ext == AppConstants.GtaFileFormat.FileExtensionYtd || ext == AppConstants.GtaFileFormat.FileExtensionYtyp ||
                   ext == AppConstants.GtaFileFormat.FileExtensionYdd || ext == AppConstants.GtaFileFormat.FileExtensionYft || ext == AppConstants.GtaFileFormat.FileExtensionRpf;
        }

        /// <summary>
        /// Group files by weapon name - supports multiple weapons in a single archive
        ///
        /// Rules:
        /// 1. Weapon names are the base names of the YTD and YDD files
        /// 2. Each file goes to the longest weapon name it starts with or whose base name it shares
        /// 3. Files that match no weapon name go to the longest weapon name's group
        /// </summary>
        private static Dictionary<string, List<string>> GroupFilesByWeaponName(List<string> filePaths)
        {
            // Case-insensitive keys, so "Gun" and "gun" share one group.
            var groups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // Texture and drawable files define the weapon names
            var packFiles = filePaths
                .Where(f =>
                {
                    var ext = Path.GetExtension(f).ToLowerInvariant();
                    return ext == AppConstants.GtaFileFormat.FileExtensionYtd || ext == AppConstants.GtaFileFormat.FileExtensionYdd;
                })
                .ToList();

            // Without any YTD or YDD files, no weapon names exist, and each file is grouped by its
            // own base name.
            if (packFiles.Count == 0)
            {
                // Fallback: Group by base name
                foreach (var filePath in filePaths)
                {
                    var baseName = GetModBaseName(filePath);
                    if (string.IsNullOrWhiteSpace(baseName))
                    {
                        // Used when stripping suffixes leaves nothing, so every file still gets a
                        // key.
                        baseName = Path.GetFileNameWithoutExtension(filePath); // final fallback
                    }

                    if (!groups.TryGetValue(baseName, out var groupFiles))
                    {
                        groupFiles = new List<string>();
                        groups[baseName] = groupFiles;
                    }

                    groupFiles.Add(filePath);
                }

                return groups;
            }

            // Weapon names, longest first
            var matchedWeaponNames = packFiles
                .Select(GetModBaseName)
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(w => w.Length)
                .ToList();

            // matched weapon name and list of files
            var weaponFileMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (var filePath in filePaths)
            {
                var fileName = Path.GetFileNameWithoutExtension(filePath);

                // Looking for the longest matching weapon name
                string? matchedWeapon = null;
                foreach (var weapon in matchedWeaponNames)
                {
                    // A file matches when its name starts with the weapon name or when its
                    // stripped base name equals it.
                    if (!fileName.StartsWith(weapon, StringComparison.OrdinalIgnoreCase) &&
                        !GetModBaseName(filePath).Equals(weapon, StringComparison.OrdinalIgnoreCase))
                        continue;
                    matchedWeapon = weapon;
                    break;
                }

                // If no weapon name matches, use the first weapon name or the base name as the group key
                if (matchedWeapon == null)
                {
                    // The first entry is the longest weapon name. The base name is only used when
                    // no pack file gave a non-blank name.
                    matchedWeapon = matchedWeaponNames.FirstOrDefault() ?? GetModBaseName(filePath);
                }

                if (!weaponFileMap.TryGetValue(matchedWeapon, out var groupFiles))
                {
                    groupFiles = new List<string>();
                    weaponFileMap[matchedWeapon] = groupFiles;
                }

                groupFiles.Add(filePath);
            }

            return weaponFileMap;
        }

        /// <summary>
        /// Extract core weapon name from filename by removing extensions and common weapon suffixes
        /// </summary>
        public static string GetModBaseName(string filePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);

            // Remove file suffix
            if (fileName.EndsWith(AppConstants.FileSuffixes.HighDetailTextureSuffix, StringComparison.OrdinalIgnoreCase))
            {
                fileName = fileName.Substring(0, fileName.Length - AppConstants.FileSuffixes.HighDetailTextureSuffix.Length);
            }
            else if (fileName.EndsWith(AppConstants.FileSuffixes.HighDetailModelSuffix, StringComparison.OrdinalIgnoreCase))
            {
                fileName = fileName.Substring(0, fileName.Length - AppConstants.FileSuffixes.HighDetailModelSuffix.Length);
            }
            else if (fileName.EndsWith(AppConstants.FileSuffixes.TwoCharSuffix, StringComparison.OrdinalIgnoreCase))
            {
                fileName = fileName.Substring(0, fileName.Length - AppConstants.FileSuffixes.TwoCharSuffix.Length);
            }

            // Removal of weapon suffix (order: specific first, then generic)
            var weaponSuffixes = new[] { AppConstants.Suffix.Pistol, AppConstants.Suffix.Rifle, AppConstants.Suffix.SMG, AppConstants.Suffix.Shotgun, AppConstants.Suffix.Sniper, AppConstants.Suffix.Wep };
            // Only the first matching suffix in this order is removed. A name ending in two
            // suffixes keeps the earlier one.
            foreach (var suffix in weaponSuffixes)
            {
                if (fileName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    fileName = fileName.Substring(0, fileName.Length - suffix.Length);
                    break;
                }
            }

            // Trim drops spaces left in front of a removed suffix.
            return fileName.Trim();
        }

        /// <summary>
        /// Asynchronously load the cached list of weapon mods
        /// </summary>
        public async Task<List<WeaponModItem>> GetInstalledWeaponModsAsync()
        {
            try
            {
                return await ReadWeaponModsAsync();
            }
            catch (Exception ex)
            {
                // An unreadable cache reads as empty here; installs and uninstalls read it through
                // ReadWeaponModsAsync and fail instead of overwriting it.
                _log?.LogError($"[{AppConstants.LogTags.CodeWalker}] Loading cache failed: {ex.Message}", ex);
                return new List<WeaponModItem>();
            }
        }

        private async Task<List<WeaponModItem>> ReadWeaponModsAsync()
        {
            if (!File.Exists(_weaponModsCacheFile)) return new List<WeaponModItem>();
            var json = await File.ReadAllTextAsync(_weaponModsCacheFile, System.Text.Encoding.UTF8);
            // A cache holding JSON null also yields an empty list.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WeaponModItem>>(json) ?? new List<WeaponModItem>();
        }

        /// <summary>
        /// Save the weapon mod list to the JSON cache
        /// </summary>
        public async Task SaveWeaponModsAsync(List<WeaponModItem> mods)
        {
            try
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(mods, Newtonsoft.Json.Formatting.Indented);
                await File.WriteAllTextAsync(_weaponModsCacheFile, json, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers cannot tell whether the cache was
                // written.
                _log?.LogError($"[{AppConstants.LogTags.CodeWalker}] Failed to save cache: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Remove an item from the cached list
        /// </summary>
        public async Task<bool> UninstallWeaponModAsync(GameInstallInfo gameInfo, WeaponModItem weaponMod)
        {
            try
            {
                var weaponMods = await ReadWeaponModsAsync();
                // Matches on Id only. Only the cached list changes; files already packed stay in
                // the DLC archive.
                weaponMods.RemoveAll(m => m.Id == weaponMod.Id);
                await SaveWeaponModsAsync(weaponMods);

                _log?.LogSuccess($"[{AppConstants.LogTags.CodeWalker}] Removed: {weaponMod.Name}");
                return true;
            }
            catch (Exception ex)
            {
                _log?.LogError($"[{AppConstants.LogTags.CodeWalker}] Removal failed: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Load the game keys from the game folder
        /// </summary>
        private void EnsureGtaKeysLoaded(string gamePath)
        {
            if (!string.IsNullOrEmpty(gamePath) && Directory.Exists(gamePath))
            {
                // Enhanced is decided from marker files in the game folder, not from
                // gameInfo.IsEnhanced.
                bool isEnhanced = File.Exists(Path.Combine(gamePath, AppConstants.GameFiles.EnhancedMarkerFile)) ||
                                  File.Exists(Path.Combine(gamePath, AppConstants.GameFiles.EnhancedMarkerFileAlt));
                CodeWalker.GameFiles.GTA5Keys.EnsureLoaded(gamePath, isEnhanced, null, msg => _log.LogInfo(msg), msg => _log.LogWarning(msg));
            }
        }

        #endregion
    }
}
