/*
 * Finds ped (player model) mods among folders, archives, RPF archives and loose files, and
 * installs or removes them in a game folder. ScanPedPaths runs on the thread pool and turns the
 * input paths into PedModItem entries. An RPF that looks like a DLC pack becomes a single
 * standalone item; otherwise ped files are grouped by their cleaned base name. InstallPedModAsync
 * either copies a standalone RPF into its own dlcpacks folder or writes each file into a nested
 * stream RPF inside the shared ped pack, then updates that pack's content file and manifest, the
 * DLC list, the JSON save file, the mod history and the ped list in the game folder.
 * UninstallPedModAsync reverses the shared-pack entries, the ped list entry and the save entry,
 * loading game keys first just as install does.
 */
using System.Linq;
using App.Notifications;
using CodeWalker.GameFiles;
using GTA5ModInstaller;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Bindings;

/// <summary>
/// Service for installing ped models (Players category).
/// A standalone DLC RPF is copied into its own pack folder under dlcpacks;
/// loose ped files are packed into the shared ped DLC pack.
/// Installed peds are kept in a JSON save file.
/// </summary>
public class PedModInstaller : IPedModService
{
    /// <summary>
    /// Collaborators injected through the constructor: logging, staging folder setup, DLC list
    /// edits, install history, and Enhanced-edition conversion of RPFs and single files.
    /// </summary>
    private readonly ILogger _logger;
    private readonly IRpfArchiveSync _archiveSync;
    private readonly IDlcListService _dlcService;
    private readonly IModHistoryStore _historyService;
    private readonly IGen9ConversionService _gen9Service;
    
    /// <summary>
    /// JSON file holding the installed PedModItem list, rewritten whole on every save; install puts
    /// the newest entry first.
    /// </summary>
    private readonly string _saveFilePath;
    /// <summary>
    /// Template RPF handed to DlcPackManager.EnsureDlcPackAsync each time a ped is installed into
    /// the shared pack.
    /// </summary>
    private readonly string _templateRpfPath;
    
    public PedModInstaller(ILogger logger, IRpfArchiveSync archiveSync, IDlcListService dlcService, IModHistoryStore historyService, IGen9ConversionService gen9Service)
    {
        _logger = logger;
        _archiveSync = archiveSync;
        _dlcService = dlcService;
        _historyService = historyService;
        _gen9Service = gen9Service;
        
        // Save file path for persistence (portable)
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        // Both paths are built from the application's base directory, not the working directory,
        // so they do not change with how the program is launched.
        _saveFilePath = System.IO.Path.Combine(baseDir, AppConstants.InstalledPedsSaveFileName);
        _templateRpfPath = System.IO.Path.Combine(baseDir, "Data", AppConstants.FileExtensions.PlayerPedsDlcRpf);
    }
    
    #region Helper Methods
    
    /// <summary>
    /// Returns the first valid ped mod item found in the given paths.
    /// </summary>
    public async Task<PedModItem?> ImportPedModAsync(string[] paths)
    {
        // Runs the full scan and keeps only the first item. For a standalone DLC RPF that is the
        // only item; otherwise it is the first ped group, and GroupBy orders groups by where each
        // name first appears in the scanned file list. Returns null when nothing is found.
        var items = await ImportPedModsAsync(paths);
        return items.FirstOrDefault();
    }
    
    /// <summary>
    /// Scans the provided paths in the background and builds a list of valid Ped mod items.
    /// </summary>
    public async Task<List<PedModItem>> ImportPedModsAsync(string[] paths)
    {
        // Null or empty input returns an empty list without starting a worker task.
        if (paths == null || paths.Length == 0)
            return new List<PedModItem>();

        // The scan does synchronous file, archive and RPF I/O, so it runs on the thread pool and
        // the caller's thread stays free while it awaits.
        return await Task.Run(() => ScanPedPaths(paths));
    }
    
    /// <summary>
    /// Handles folders, archives and RPF files.
    /// For RPF files that are DLC packs, it creates one standalone DLC entry.
    /// For loose files, it groups them by ped name.
    /// </summary>
    private List<PedModItem> ScanPedPaths(string[] paths)
    {
        // Every exit returns this list, the catch included. Items are only added after the scan
        // loop finishes, so an exception inside the loop yields an empty list.
        var result = new List<PedModItem>();
        try
        {
            // validFiles collects loose ped files, files extracted from RPFs and DLC RPF paths
            // alike. The three detected* values record the most recent DLC RPF found; each new
            // detection overwrites them, so the last one wins.
            var validFiles = new List<string>();
            string? sourcePath = null;
            bool detectedDlcRpf = false; // Track if we found a standalone DLC RPF
            string? detectedDlcRpfPath = null;
            string? detectedDlcPackName = null;
            
            // Helper to process a single RPF file
            void ProcessRpfFile(string rpfFilePath, string tempDir)
            {
                // Used for RPFs found in folders and for RPFs passed directly, and it stores the
                // RPF's own path. The archive branch below repeats this logic inline but first
                // copies the RPF out of its extraction folder.
                var moddedFiles = ExtractModdedFilesFromRpf(rpfFilePath, tempDir, out var dlcPackName, out var isDlcRpf);
                if (moddedFiles.Count > 0)
                {
                    validFiles.AddRange(moddedFiles);
                    if (isDlcRpf) // Standalone DLC RPF
                    {
                        detectedDlcRpf = true;
                        detectedDlcRpfPath = rpfFilePath;
                        detectedDlcPackName = dlcPackName;
                    }
                }
            }
            
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                {
                    // Only the first usable input sets sourcePath, and every item built below
                    // shares that one SourcePath.
                    if (sourcePath == null) sourcePath = path;
                    
                    // 1. Scan for RPF files inside the folder (recursively)
                    var rpfFiles = Directory.GetFiles(path, AppConstants.FileFilters.Rpf, SearchOption.AllDirectories);
                    foreach (var rpfPath in rpfFiles)
                    {
                        // Each RPF gets its own GUID-named temp folder, so files with the same
                        // name taken from different RPFs do not overwrite one another.
                        var extractTempDir = Path.Combine(Path.GetTempPath(), $"pedmod_rpf_{Guid.NewGuid()}");
                        Directory.CreateDirectory(extractTempDir);
                        
                        ProcessRpfFile(rpfPath, extractTempDir);
                    }
                    
                    // 2. Scan for loose ped files
                    var looseFiles = Directory.GetFiles(path, AppConstants.FileFilters.PedModFiles, SearchOption.AllDirectories)
                                             .Where(f => IsValidPedFile(f))
                                             .ToList();
                    // Loose files are added next to whatever the folder's RPFs produced.
                    // IsValidPedFile keeps only the four ped extensions, whatever the search
                    // pattern matched.
                    validFiles.AddRange(looseFiles);
                }
                else if (File.Exists(path))
                {
                    // Path.GetExtension keeps the leading dot. Lowercasing makes the comparisons
                    // below ignore the file's letter case.
                    string ext = Path.GetExtension(path).ToLowerInvariant();
                    
                    // Checks run in order: RPF, then supported archive, then single ped file. A
                    // file that matches none of them is skipped without a message.
                    if (ext == AppConstants.FileExtensions.Rpf) // Direct RPF file
                    {
                        if (sourcePath == null) sourcePath = path;
                        
                        var rpfTempDir = Path.Combine(Path.GetTempPath(), $"pedmod_rpf_{Guid.NewGuid()}");
                        Directory.CreateDirectory(rpfTempDir);
                        
                        ProcessRpfFile(path, rpfTempDir);
                    }
                    else if (ArchiveExtractor.IsArchive(path))
                    {
                        if (sourcePath == null) sourcePath = path;
                        
                        // Extract all and process recursively
                        var extractTempDir = Path.Combine(Path.GetTempPath(), $"pedmod_{Guid.NewGuid()}");
                        Directory.CreateDirectory(extractTempDir);
                        
                        // The whole archive is unpacked to a temp folder, then treated like an
                        // input folder: RPFs inside it first, loose ped files after.
                        ArchiveExtractor.ExtractArchive(path, extractTempDir);
                        
                        // Recursively find files in extracted archive
                        var rpfFiles = Directory.GetFiles(extractTempDir, AppConstants.FileFilters.Rpf, SearchOption.AllDirectories);
                        foreach (var rpfPath in rpfFiles)
                        {
                            var rpfTempDir = Path.Combine(Path.GetTempPath(), $"pedmod_rpf_{Guid.NewGuid()}");
                            Directory.CreateDirectory(rpfTempDir);
                            
                            var moddedFiles = ExtractModdedFilesFromRpf(rpfPath, rpfTempDir, out var dlcPackName, out var isDlcRpf);
                            if (moddedFiles.Count > 0)
                            {
                                validFiles.AddRange(moddedFiles);
                                if (isDlcRpf)
                                {
                                    detectedDlcRpf = true;
                                    // Keep a copy of the DLC RPF outside the extraction folder
                                    var rpfCopyPath = Path.Combine(Path.GetTempPath(), $"pedmod_dlc_{Guid.NewGuid()}{AppConstants.FileExtensions.Rpf}");
                                    try
                                    {
                                        File.Copy(rpfPath, rpfCopyPath, true);
                                        detectedDlcRpfPath = rpfCopyPath;
                                    }
                                    catch
                                    {
                                        detectedDlcRpfPath = rpfPath;
                                    }
                                    detectedDlcPackName = dlcPackName;
                                }
                            }
                        }
                        
                        // Loose ped files from the archive are added on top of anything taken from
                        // its RPFs.
                        var files = Directory.GetFiles(extractTempDir, AppConstants.FileFilters.PedModFiles, SearchOption.AllDirectories)
                                             .Where(f => IsValidPedFile(f))
                                             .ToList();
                        validFiles.AddRange(files);
                    }
                    else if (IsValidPedFile(path))
                    {
                        // Loose ped file
                        validFiles.Add(path);
                        if (sourcePath == null) sourcePath = Path.GetDirectoryName(path);
                    }
                }
            }
            
            // Nothing usable was found, so an empty list is returned and nothing is logged.
            if (validFiles.Count == 0)
            {
                return result;
            }
            
            // If we found a standalone DLC RPF
            if (detectedDlcRpf && !string.IsNullOrWhiteSpace(detectedDlcRpfPath) && File.Exists(detectedDlcRpfPath))
            {
                // Use the detected DLC PackName, or fallback to the RPF's parent folder
                string packName = !string.IsNullOrWhiteSpace(detectedDlcPackName) 
                    ? detectedDlcPackName 
                    : Path.GetFileNameWithoutExtension(Path.GetDirectoryName(detectedDlcRpfPath) ?? AppConstants.DlcNaming.FallbackFolderName);
                    
                // A found DLC RPF takes precedence: every other collected file is ignored and
                // exactly one item is returned. The pack name falls back to the RPF's parent
                // folder name, with GetFileNameWithoutExtension cutting anything after a dot in
                // it. A blank or generic name becomes the default generic name.
                if (string.IsNullOrWhiteSpace(packName) || packName.Equals(AppConstants.DlcNaming.GenericDlcName, StringComparison.OrdinalIgnoreCase))
                    packName = AppConstants.DlcNaming.DefaultGeneric;
                
                var fileInfo = new FileInfo(detectedDlcRpfPath);
                // Bytes are converted to MiB and shown with one decimal place: 15,728,640 bytes
                // gives 15.0 MB, and 1,600,000 bytes (about 1.53) gives 1.5 MB.
                double sizeMb = fileInfo.Length / (1024.0 * 1024.0);
                string sizeStr = $"{sizeMb:F1} MB";
                
                // IsFemale for the pack comes from FiveMConverter.IsKnownVehicleName on the pack
                // name. The grouped branch below sets it the same way from the ped name.
                bool isF = FiveMConverter.IsKnownVehicleName(packName);
                // The streaming path string is built only for the log line below and is not stored
                // on the item.
                string streamingSchema = AppConstants.VanillaPeds.PlayersDlcPathPrefix + packName + AppConstants.VanillaPeds.PlayersDlcPathSuffix;
                string genderText = isF ? AppConstants.Defaults.FemaleGender : AppConstants.Defaults.MaleGender;
                
                _logger.LogSuccess($"Playermodel DLC RPF detected: {packName} ({genderText}), Size: {sizeStr}, Target Streaming: {streamingSchema}");
                
                // Return ONE PedModItem for this DLC RPF
                result.Add(new PedModItem
                {
                    Name = packName,
                    SourcePath = sourcePath ?? detectedDlcRpfPath,
                    FilePaths = new List<string> { detectedDlcRpfPath },
                    FormattedSize = sizeStr,
                    IsFemale = isF,
                    IsValid = true,
                    IsStandaloneDlc = true,
                    DlcRpfPath = detectedDlcRpfPath,
                    StatusMessage = $"✓ Playermodel DLC: {packName} ({genderText}, {sizeStr}) - Ready to install ({packName})"
                });
                // Returns at once, so the grouping below never runs when a DLC RPF was found.
                return result;
            }
            
            // Fallback: Grouping by Ped Name (loose files or peds inside another RPF)
            // Filter out any empty or null keys from the grouping
            var groups = validFiles.GroupBy(f => GetCleanPedName(f)).Where(g => !string.IsNullOrWhiteSpace(g.Key)).ToList();

            // GetCleanPedName yields the grouping keys, so hero.ydd, hero.ytd and hero plus the
            // generated suffix all fall into one group named hero. Groups with blank keys were
            // dropped just above.
            foreach (var group in groups)
            {
                string pedName = group.Key;
                // Distinct removes a path added twice, for example a file reached through two
                // overlapping input folders. Comparison uses ordinal, case-sensitive string
                // equality.
                var distinctFiles = group.Distinct().ToList();
                // Paths that no longer exist count as zero bytes. For example, files of 1,048,576
                // and 524,288 bytes add up to 1.5 MB.
                double totalSize = distinctFiles.Where(File.Exists).Sum(f => (double)new FileInfo(f).Length) / (1024.0 * 1024.0);
                
                string formattedSize = $"{totalSize:F1} MB";
                bool isFemale = FiveMConverter.IsKnownVehicleName(pedName);
                // The target tag is fixed and appears only in the log line.
                string genderTag = "GTAO"; // Force GTAO
                string genderText = isFemale ? AppConstants.Defaults.FemaleGender : AppConstants.Defaults.MaleGender;
                
                _logger.LogSuccess($"Ped detected: {pedName} ({genderText}), Files={distinctFiles.Count}, Target={genderTag}");
                
                // Each ped group becomes one item. If no source path was ever set, for instance
                // because a directory name came back null, SourcePath is an empty string.
                result.Add(new PedModItem
                {
                    Name = pedName,
                    SourcePath = sourcePath ?? string.Empty,
                    FilePaths = distinctFiles,
                    FormattedSize = formattedSize,
                    IsFemale = isFemale,
                    IsValid = true,
                    IsStandaloneDlc = false,
                    DlcRpfPath = string.Empty,
                    StatusMessage = $"✓ Ped: {distinctFiles.Count} files ({genderText}) - Ready to install"
                });
            }
            
            return result;
        }
        catch (Exception ex)
        {
            // Any exception during the scan is logged, and the items built so far are returned.
            _logger.LogError($"Error detecting ped mods: {ex.Message}", ex);
            return result;
        }
    }
    
    /// <summary>
    /// Checks whether a file path has one of the ped file extensions.
    /// </summary>
    private static bool IsValidPedFile(string filePath)
    {
        // Both extensions are lowercased before the check, so HERO.YDD and hero.ydd give the same
        // answer.
        string ext = Path.GetExtension(filePath).ToLowerInvariant();
        return IsPedFileExtension(ext);
    }
    
    private static bool IsPedFileExtension(string ext)
    {
        // Exactly four extensions count as ped files: ydd, ytd, yft and ymt as named by the
        // constants.
        return ext == AppConstants.FileExtensions.Ydd || ext == AppConstants.FileExtensions.Ytd || ext == AppConstants.FileExtensions.Yft || ext == AppConstants.FileExtensions.Ymt;
    }
    
    /// <summary>
    /// Opens an RPF file. If it is a DLC pack, returns the RPF itself and its pack name;
    /// otherwise extracts the ped files it contains into the temp folder.
    /// </summary>
    private static List<string> ExtractModdedFilesFromRpf(string rpfPath, string tempDir, out string? dlcPackName, out bool isDlcRpf)
    {
        // Both out values get a value before any return, so callers can read them even when the
        // file is missing or opening it fails.
        var extractedFiles = new List<string>();
        dlcPackName = null;
        isDlcRpf = false;
        
        if (!File.Exists(rpfPath))
            return extractedFiles;
        
        try
        {
            // ScanStructure reads the archive's directory tree so that AllEntries and Children can
            // be queried. Its status and error callbacks are discarded here.
            var rpfFile = new RpfFile(rpfPath, Path.GetFileName(rpfPath));
            rpfFile.ScanStructure(_ => { }, _ => { });
            
            // The RPF counts as a DLC pack when any entry in AllEntries has the setup file name or
            // the root manifest name. Either one is enough.
            bool hasPedMeta = rpfFile.AllEntries.Any(e => string.Equals(e.NameLower, AppConstants.VanillaPeds.SetupXmlFileName, StringComparison.OrdinalIgnoreCase));
            bool hasManifest = rpfFile.AllEntries.Any(e => string.Equals(e.NameLower, AppConstants.RpfPaths.RootManifestFile, StringComparison.OrdinalIgnoreCase));
            
            if (hasPedMeta || hasManifest)
            {
                isDlcRpf = true;
                // The pack name is resolved in order: the name in the setup file, then the RPF's
                // parent folder, then the first .ydd entry whose name does not start with a
                // vanilla component prefix. A later step runs only if the result so far is blank
                // or generic.
                dlcPackName = ExtractPedNameFromRpf(rpfFile);
                
                if (string.IsNullOrWhiteSpace(dlcPackName) || dlcPackName.Equals(AppConstants.DlcNaming.GenericDlcName, StringComparison.OrdinalIgnoreCase))
                {
                    string parentFolder = Path.GetFileName(Path.GetDirectoryName(rpfPath));
                    if (!string.IsNullOrWhiteSpace(parentFolder) && !parentFolder.Equals(AppConstants.DlcNaming.GenericDlcName, StringComparison.OrdinalIgnoreCase))
                        dlcPackName = parentFolder;
                }
                
                if (string.IsNullOrWhiteSpace(dlcPackName) || dlcPackName.Equals(AppConstants.DlcNaming.GenericDlcName, StringComparison.OrdinalIgnoreCase))
                {
                    var modelEntry = rpfFile.AllEntries.FirstOrDefault(e => e.NameLower.EndsWith(AppConstants.FileExtensions.Ydd) && !AppConstants.VanillaPeds.ComponentPrefixes.Any(p => e.NameLower.StartsWith(p)));
                    if (modelEntry != null)
                        dlcPackName = Path.GetFileNameWithoutExtension(modelEntry.Name);
                }
                
                // For a DLC pack, the RPF path itself is the only returned file and nothing is
                // extracted to tempDir.
                extractedFiles.Add(rpfPath);
                return extractedFiles;
            }
            
            // A plain RPF has its ped files written into tempDir, and the written paths are
            // appended to extractedFiles.
            ExtractPedFilesRecursive(rpfFile, tempDir, extractedFiles);
        }
        catch { }
        
        // A failure to open or read the RPF is swallowed, and whatever was collected before it is
        // returned.
        return extractedFiles;
    }
    
    /// <summary>
    /// Extracts ped files from an RPF and all of its nested RPFs into the temp folder.
    /// </summary>
    private static void ExtractPedFilesRecursive(RpfFile rpfFile, string tempDir, List<string> extractedFiles)
    {
        // Guards against an RPF whose entry list was never filled.
        if (rpfFile.AllEntries != null)
        {
            foreach (var entry in rpfFile.AllEntries)
            {
                // Only resource and binary file entries are considered. Directory entries are
                // skipped.
                if (entry is RpfResourceFileEntry || entry is RpfBinaryFileEntry)
                {
                    string ext = Path.GetExtension(entry.NameLower);
                    if (IsPedFileExtension(ext))
                    {
                        try
                        {
                            // Bytes come from RpfResourceHelpers.ExtractFileOrResource. A null or
                            // empty result writes nothing.
                            byte[]? data = entry is RpfFileEntry fileEntry ? RpfResourceHelpers.ExtractFileOrResource(rpfFile, fileEntry) : null;
                            if (data != null && data.Length != 0)
                            {
                                // Only the entry's bare name is used, so files from nested RPFs
                                // all land in one flat folder. Two entries with the same name
                                // overwrite each other on disk, the later one winning, while both
                                // adds put the same path in the list.
                                string outputPath = Path.Combine(tempDir, entry.Name);
                                // The resolved output path must stay below tempDir. A name that
                                // resolves outside it, for instance through "..", is skipped.
                                if (IsPathInsideFolder(tempDir, outputPath))
                                {
                                    File.WriteAllBytes(outputPath, data);
                                    extractedFiles.Add(outputPath);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }
        
        // Nested RPFs are walked the same way, depth-first, and all of them share the same tempDir
        // and result list.
        if (rpfFile.Children != null)
        {
            foreach (var child in rpfFile.Children)
            {
                ExtractPedFilesRecursive(child, tempDir, extractedFiles);
            }
        }
    }
    
    /// <summary>
    /// Extracts ped name from RPF file contents by reading its metadata file.
    /// </summary>
    private static string? ExtractPedNameFromRpf(RpfFile rpfFile)
    {
        // A null RPF or a missing entry list returns null, so the caller moves on to its
        // fallbacks.
        if (rpfFile?.AllEntries == null)
            return null;
        
        foreach (var entry in rpfFile.AllEntries)
        {
            if (entry == null) continue;

            // Only entries with the setup file name are read. The first one that yields a
            // non-generic name wins.
            if (string.Equals(entry.NameLower, AppConstants.VanillaPeds.SetupXmlFileName, StringComparison.OrdinalIgnoreCase))
            {
                if (entry is RpfFileEntry ymtEntry)
                {
                    try 
                    {
                        // Extract and read content
                        var ymtDataDebug = rpfFile.ExtractFile(ymtEntry);
                        if (ymtDataDebug != null && ymtDataDebug.Length > 0)
                        {
                            string content = Encoding.UTF8.GetString(ymtDataDebug);
                            var match = Regex.Match(content, AppConstants.VanillaPeds.DlcNameRegex, RegexOptions.IgnoreCase);
                            if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[1].Value))
                            {
                                string name = match.Groups[1].Value.Trim();
                                // A generic name is ignored, and the search continues with any
                                // later setup entry.
                                if (!name.Equals(AppConstants.DlcNaming.GenericDlcName, StringComparison.OrdinalIgnoreCase))
                                    return name;
                            }
                        }
                    }
                    catch { }
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Checks whether a path resolves to a location below the given folder.
    /// </summary>
    private static bool IsPathInsideFolder(string baseFolder, string path)
    {
        // An empty argument stands for the current directory. Both paths are fully resolved before
        // comparison, so "C:\t\x\..\y" becomes "C:\t\y" and fails against base "C:\t\x".
        string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
        string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
        // The trailing separator stops sibling folders from matching: with base "C:\t\x", the path
        // "C:\t\xy\a" does not start with "C:\t\x\".
        string prefix = Path.EndsInDirectorySeparator(baseFull) ? baseFull : baseFull + Path.DirectorySeparatorChar;
        // Case is ignored, so folders that differ only in letter case match.
        return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
    
    /// <summary>
    /// Strips the generated suffix from a file name to merge duplicates
    /// </summary>
    private static string GetCleanPedName(string filename)
    {
        // When the name ends with the generated suffix, it is cut, then surrounding whitespace is
        // trimmed.
        string name = Path.GetFileNameWithoutExtension(filename);
        // Only one trailing suffix is removed, so a name ending in the suffix twice keeps one copy
        // of it.
        if (name.EndsWith(AppConstants.DlcNaming.GeneratedRemoveSuffix, StringComparison.OrdinalIgnoreCase))
            name = name.Substring(0, name.Length - AppConstants.DlcNaming.GeneratedRemoveSuffix.Length);
        return name.Trim();
    }
    #endregion

    #region Installation Logic
    
    /// <summary>
    /// Installs a ped mod:
    /// - Standalone DLC RPF: copied into its own pack folder
    /// - Otherwise: ped files are added to the shared ped DLC pack
    /// Afterwards the installed peds list, history and ped list are updated.
    /// </summary>
    public async Task<bool> InstallPedModAsync(GameInstallInfo installInfo, PedModItem pedMod)
    {
        // The gender label is used only in log messages.
        var txt = (pedMod.IsFemale ? AppConstants.Defaults.FemaleGender : AppConstants.Defaults.MaleGender);
        _logger.Log($"Installing ped mod: {pedMod.Name} ({txt})");
        
        try
        {
            // Make sure the game keys are loaded before RPF read/write
            EnsureGameKeys(installInfo.GamePath);
            // Staging folders are awaited before any file copy or RPF write below.
            await _archiveSync.EnsureStagingFoldersAsync(installInfo.GamePath);
            
            // When IsStandaloneDlc is set but the RPF no longer exists, the shared-pack branch
            // runs instead, using FilePaths.
            if (pedMod.IsStandaloneDlc && System.IO.File.Exists(pedMod.DlcRpfPath))
            {
                // The pack name is trimmed and lowercased: " MyPed " becomes "myped", giving the
                // folder dlcpacks\myped.
                string cleanPackName = pedMod.Name.Trim().ToLowerInvariant();
                string packFolder = Path.Combine(installInfo.DlcPacksPath, cleanPackName);
                // Blank names and names that resolve outside DlcPacksPath, such as "..\x", are
                // refused. The exception is caught below, so the method returns false.
                if (string.IsNullOrWhiteSpace(cleanPackName) || !IsPathInsideFolder(installInfo.DlcPacksPath, packFolder))
                {
                    throw new InvalidDataException($"Invalid DLC pack name: {pedMod.Name}");
                }
                if (!Directory.Exists(packFolder))
                {
                    Directory.CreateDirectory(packFolder);
                }
                string targetDlcRpfPath = Path.Combine(packFolder, AppConstants.FileExtensions.PlayerPedsDlcRpf);
                // The RPF is copied under the player-peds RPF file name, replacing any copy
                // already in that folder.
                File.Copy(pedMod.DlcRpfPath, targetDlcRpfPath, true);

                // Apply Early Access edits to the copied DLC RPF
                if (installInfo.IsEnhanced && File.Exists(targetDlcRpfPath))
                {
                    // The header edit runs on the copy inside the pack folder, so the RPF found by
                    // the scan is left unchanged.
                    _logger.Log($"✨ Applying Early Access header edits to temporary pack: {pedMod.Name}");
                    await _gen9Service.ConvertRpfToLegacyAsync(targetDlcRpfPath, message => _logger.Log(message), null);
                }
                
                // The standalone pack is registered in the DLC list under the same lowercase name
                // used for its folder.
                await _dlcService.AddDlcListEntryAsync(installInfo.GamePath, cleanPackName);
                
                _logger.LogSuccess($"✅ Ped mod installed successfully: {pedMod.Name} ({txt}) | DLC pack: {cleanPackName} | Registered as: {cleanPackName}");
            }
            else
            {
                // All non-standalone peds share this one pack folder and its single RPF.
                string packFolder = Path.Combine(installInfo.DlcPacksPath, AppConstants.DlcNaming.PedPackFolder);
                if (!Directory.Exists(packFolder))
                {
                    Directory.CreateDirectory(packFolder);
                }
                string targetDlcRpfPath = Path.Combine(packFolder, AppConstants.FileExtensions.PlayerPedsDlcRpf);
                
                // Awaited before the RPF below is opened, so the shared pack is in place before it
                // is read.
                await DlcPackManager.EnsureDlcPackAsync(installInfo, _logger, _dlcService, _templateRpfPath);
                
                // The shared RPF is scanned so its stream directory and nested ped RPF can be
                // found.
                var dlcRpf = new RpfFile(targetDlcRpfPath, Path.GetFileName(targetDlcRpfPath));
                dlcRpf.ScanStructure(_ => { }, _ => { });
                
                // The stream directory is created inside the shared RPF if it is missing.
                var streamDir = dlcRpf.Root.Directories.FirstOrDefault(d => string.Equals(d.NameLower, AppConstants.RpfPaths.StreamDirectory, StringComparison.OrdinalIgnoreCase));
                if (streamDir == null)
                {
                    streamDir = RpfFile.CreateDirectory(dlcRpf.Root, AppConstants.RpfPaths.StreamDirectory);
                }
                
                RpfFile? pedRpf = null;
                if (dlcRpf.Children != null)
                {
                    // Looks for the first nested RPF with the ped stream name. If there is none, a
                    // new one is created in the stream directory with OPEN encryption.
                    pedRpf = dlcRpf.Children.FirstOrDefault(c => string.Equals(c.NameLower, AppConstants.RpfPaths.PedStreamRpf, StringComparison.OrdinalIgnoreCase));
                }
                if (pedRpf == null)
                {
                    pedRpf = RpfFile.CreateNew(streamDir, AppConstants.RpfPaths.PedStreamRpf, RpfEncryption.OPEN);
                }
                
                var filesToAdd = new List<string>();
                string? tempExtractDir = null;
                
                // When the source is an archive, it is extracted again and the ped files in it
                // whose cleaned name is this item's name are added; FilePaths is then not used.
                if (ArchiveExtractor.IsArchive(pedMod.SourcePath))
                {
                    tempExtractDir = Path.Combine(Path.GetTempPath(), $"pedmod_inst_{Guid.NewGuid()}");
                    Directory.CreateDirectory(tempExtractDir);
                    ArchiveExtractor.ExtractArchive(pedMod.SourcePath, tempExtractDir);
                    
                    // For example, an archive holding hero.ydd and villain.ydd adds only hero.ydd
                    // when this item is named hero. The match ignores case and uses the cleaned
                    // name.
                    var extractedFiles = Directory.GetFiles(tempExtractDir, AppConstants.FileFilters.PedModFiles, SearchOption.AllDirectories)
                                                  .Where(f => IsValidPedFile(f) && GetCleanPedName(f).Equals(pedMod.Name, StringComparison.OrdinalIgnoreCase))
                                                  .ToList();
                    filesToAdd.AddRange(extractedFiles);
                }
                else
                {
                    // Listed paths that no longer exist are skipped without a message.
                    filesToAdd.AddRange(pedMod.FilePaths.Where(File.Exists));
                }
                
                foreach (var filePath in filesToAdd)
                {
                    byte[] data = await File.ReadAllBytesAsync(filePath);
                    string fileName = Path.GetFileName(filePath);
                    string ext = Path.GetExtension(fileName).ToLowerInvariant();
                    
                    // Conversion happens only for Enhanced installs and only when the service
                    // reports that this file needs it. A null result keeps the original bytes.
                    if (installInfo.IsEnhanced && _gen9Service.NeedsGen9Conversion(fileName, data))
                    {
                        var converted = _gen9Service.ConvertToLegacy(data, ext, fileName, message => _logger.Log(message));
                        if (converted != null)
                        {
                            data = converted;
                            _logger.LogSuccess($"✨ Converted {fileName} for Enhanced edition");
                        }
                    }
                    
                    // Overwrite is enabled, so reinstalling a ped replaces its files in the ped
                    // RPF instead of adding duplicates.
                    RpfFile.CreateFile(pedRpf.Root, fileName, data, true);
                    _logger.Log($"Added {fileName} to ped archive");
                }
                
                // Removing the re-extracted folder is best-effort; a failed delete is ignored.
                if (tempExtractDir != null && Directory.Exists(tempExtractDir))
                {
                    try
                    {
                        Directory.Delete(tempExtractDir, true);
                    }
                    catch { }
                }
                
                // The content entry is written after the files. AddContentEntry logs its own
                // errors and does not throw, so the install carries on if it fails.
                AddContentEntry(dlcRpf, pedMod.Name, pedMod.IsFemale);
                
                // The shared pack folder is added to the DLC list on every shared-pack install;
                // duplicate handling is left to the DLC list service.
                await _dlcService.AddDlcListEntryAsync(installInfo.GamePath, AppConstants.DlcNaming.PedPackFolder);
                
                string genderTag = "GTAO";
                _logger.LogSuccess($"✅ Ped mod installed successfully: {pedMod.Name} ({txt}) | Files added: {filesToAdd.Count} | Target: {genderTag}");
            }
            
            // Put the new one FIRST in the installed peds list
            var savedMods = await ReadPedModsAsync();
            // A saved entry is dropped when its Id matches or its Name matches exactly with case,
            // and the new item goes to index 0. A read or parse error here reaches the outer
            // catch, so the method returns false even though the files were already written.
            savedMods.RemoveAll(m => m.Id == pedMod.Id || m.Name == pedMod.Name);
            savedMods.Insert(0, pedMod);
            // SavePedModsAsync logs write failures itself and does not throw.
            await SavePedModsAsync(savedMods);
            
            // Record in history
            try
            {
                // History failures are logged and do not fail the install. InstalledFiles copies
                // the item's FilePaths, which are the scanned source paths rather than paths
                // inside the pack.
                var installedRecord = new ModHistoryItem
                {
                    Id = pedMod.Id,
                    ModName = pedMod.Name,
                    ModType = ModType.Replace,
                    Author = AppConstants.Defaults.AuthorCommunity,
                    InstalledAt = DateTime.UtcNow,
                    InstalledFiles = pedMod.FilePaths != null ? new List<string>(pedMod.FilePaths) : new List<string>()
                };
                await _historyService.RecordHistoryAsync(installInfo.GamePath, installedRecord);
            }
            catch (Exception histEx)
            {
                _logger.LogError($"Error recording installation history: {histEx.Message}");
            }

            // Register the ped in the ped list
            try
            {
                // A failed ped list registration is logged only; RegisterContentEntry also catches
                // its own errors.
                RegisterContentEntry(installInfo.GamePath, pedMod.Name, _logger);
            }
            catch (Exception registerEx)
            {
                _logger.LogError($"Error registering ped in ped list: {registerEx.Message}");
            }
            
            // True once the pack step and the save-list step have run, even if the history or ped
            // list step failed.
            return true;
        }
        catch (Exception ex)
        {
            // Any failure before the history step is logged and reported as false. Files already
            // written stay in place.
            _logger.LogError($"Error installing ped mod: {ex.Message}", ex);
            return false;
        }
    }
    
    /// <summary>
    /// Loads the list of installed peds from the save file.
    /// </summary>
    public async Task<List<PedModItem>> GetInstalledPedModsAsync()
    {
        // Unreadable JSON is logged and treated as empty.
        try
        {
            return await ReadPedModsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error loading installed peds: {ex.Message}", ex);
            return new List<PedModItem>();
        }
    }
    
    private async Task<List<PedModItem>> ReadPedModsAsync()
    {
        // A missing file means no peds are installed. A JSON "null" also gives an empty list.
        if (!File.Exists(_saveFilePath)) return new List<PedModItem>();
        string json = await File.ReadAllTextAsync(_saveFilePath, Encoding.UTF8);
        // Read and parse exceptions reach the caller. GetInstalledPedModsAsync catches them, while
        // install and uninstall leave them to their outer catch.
        return JsonConvert.DeserializeObject<List<PedModItem>>(json) ?? new List<PedModItem>();
    }
    
    /// <summary>
    /// Saves the list of installed peds to the save file.
    /// </summary>
    public async Task SavePedModsAsync(List<PedModItem> pedMods)
    {
        try
        {
            // The whole list is written as indented JSON and replaces the file's previous
            // contents.
            string json = JsonConvert.SerializeObject(pedMods, Formatting.Indented);
            await File.WriteAllTextAsync(_saveFilePath, json, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            // A failed save is only logged, so the caller cannot tell that the save file was not
            // updated.
            _logger.LogError($"Error saving installed peds: {ex.Message}", ex);
        }
    }
    
    #endregion

    #region Uninstall Logic

    /// <summary>
    /// Uninstalls a ped by removing its files from the shared ped DLC pack,
    /// its content entry and its ped list entry.
    /// </summary>
    public async Task<bool> UninstallPedModAsync(GameInstallInfo installInfo, PedModItem pedMod)
    {
        try
        {
            // Keys are loaded before the shared RPF is opened, in the same order as install.
            EnsureGameKeys(installInfo.GamePath);
            
            // Only the shared ped pack is edited here. A standalone pack's own folder and its DLC
            // list entry are not touched by this method.
            string dlcRpfPath = Path.Combine(installInfo.DlcPacksPath, AppConstants.DlcNaming.PedPackFolder, AppConstants.FileExtensions.PlayerPedsDlcRpf);
            if (File.Exists(dlcRpfPath))
            {
                var dlcRpf = new RpfFile(dlcRpfPath, Path.GetFileName(dlcRpfPath));
                dlcRpf.ScanStructure(_ => { }, _ => { });
                
                // If the shared pack has no nested ped RPF, no files are removed, but the content
                // entry is still removed below.
                var pedRpf = dlcRpf.Children?.FirstOrDefault(c => string.Equals(c.NameLower, AppConstants.RpfPaths.PedStreamRpf, StringComparison.OrdinalIgnoreCase));
                if (pedRpf != null)
                {
                    // Matching compares the cleaned base name, ignoring case: "hero" removes
                    // "hero.ydd" but not "heroine.ytd".
                    var pedEntries = pedRpf.Root.Files.Where(f => GetCleanPedName(f.Name).Equals(pedMod.Name.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                    foreach (var entry in pedEntries)
                    {
                        try
                        {
                            // Each delete is tried on its own, and an entry that fails to delete
                            // is skipped without a message.
                            RpfFile.DeleteEntry(entry);
                        }
                        catch { }
                    }
                }
                
                // The content entry is removed even when no matching files were found.
                RemoveContentEntry(dlcRpf, pedMod.Name);
            }
            
            // The ped list entry is removed even when the shared pack file does not exist.
            UnregisterContentEntry(installInfo.GamePath, pedMod.Name);
            
            var savedMods = await ReadPedModsAsync();
            // Unlike install, the name match here ignores case, so an entry saved as "Hero" is
            // removed for "hero".
            savedMods.RemoveAll(m => m.Id == pedMod.Id || m.Name.Equals(pedMod.Name, StringComparison.OrdinalIgnoreCase));
            await SavePedModsAsync(savedMods);
            
            _logger.LogSuccess($"✅ Ped completely uninstalled: {pedMod.Name}");
            // Reports success once the save list has been written; RPF and ped list errors inside
            // the helpers are swallowed or logged.
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error uninstalling ped mod: {ex.Message}", ex);
            return false;
        }
    }
    
    #endregion
    
    #region DLC Content Helpers
    
    /// <summary>
    /// Adds (or replaces) the ped's entry in the content file of the DLC RPF.
    /// </summary>
    private void AddContentEntry(RpfFile dlcRpf, string packName, bool isFemale)
    {
        try
        {
            // The meta root and sub directories are created in the RPF when missing, so the
            // content file always has a place to go.
            var metaDir = dlcRpf.Root.Directories.FirstOrDefault(d => string.Equals(d.NameLower, AppConstants.RpfPaths.MetaRootDirectory, StringComparison.OrdinalIgnoreCase))
                          ?? RpfFile.CreateDirectory(dlcRpf.Root, AppConstants.RpfPaths.MetaRootDirectory);
            var subDir = metaDir.Directories.FirstOrDefault(d => string.Equals(d.NameLower, AppConstants.RpfPaths.MetaSubDirectory, StringComparison.OrdinalIgnoreCase))
                         ?? RpfFile.CreateDirectory(metaDir, AppConstants.RpfPaths.MetaSubDirectory);
            
            // Content stays empty when the file is missing or empty, and that leads to the
            // fresh-document branch below.
            string content = string.Empty;
            var metaEntry = subDir.Files.FirstOrDefault(f => string.Equals(f.NameLower, AppConstants.RpfPaths.PedMetaFile, StringComparison.OrdinalIgnoreCase));
            if (metaEntry != null)
            {
                var data = dlcRpf.ExtractFile(metaEntry);
                if (data != null && data.Length != 0)
                    content = Encoding.UTF8.GetString(data);
            }
            
            // The lowercase name is used for the entry path. BuildPedEntryPath trims and
            // lowercases it again, which changes nothing for an already clean name.
            string cleanName = packName.Trim().ToLowerInvariant();
            string entryPath = BuildPedEntryPath(cleanName, isFemale);
            string newContent;
            
            // A blank file, or one without the items tag, is replaced by a new document holding
            // only this ped's entry. Any earlier text in such a file is discarded.
            if (string.IsNullOrWhiteSpace(content) || !content.Contains(AppConstants.PedContent.ItemsTag))
            {
                newContent = AppConstants.PedContent.DocumentStart + entryPath + AppConstants.PedContent.DocumentEnd;
            }
            else
            {
                // When the open form of the items tag is absent, the items tag is first rewritten
                // to ItemsOpenReplacement so there is a list to insert into.
                if (!content.Contains(AppConstants.PedContent.ItemsOpenTag))
                    content = content.Replace(AppConstants.PedContent.ItemsTag, AppConstants.PedContent.ItemsOpenReplacement);
                
                // Remove an existing entry for this ped first
                if (content.IndexOf(AppConstants.PedContent.ItemPrefix + cleanName + AppConstants.PedContent.ItemSuffix, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    content.IndexOf(AppConstants.PedContent.ItemPrefix + packName + AppConstants.PedContent.ItemSuffix, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // An existing entry is removed by a regex built from both the cleaned and the
                    // given name, each escaped so characters such as dots match literally.
                    // Re-adding a ped therefore replaces its entry instead of duplicating it.
                    string existingPattern = $"{AppConstants.PedContent.ExistingItemPatternStart}{Regex.Escape(cleanName)}{AppConstants.PedContent.ExistingItemPatternMiddle}{Regex.Escape(packName)}{AppConstants.PedContent.ExistingItemPatternEnd}";
                    content = Regex.Replace(content, existingPattern, string.Empty, RegexOptions.IgnoreCase);
                }
                
                // The new entry goes before the last closing items tag. If that tag is missing,
                // the empty items tag is replaced by a wrapped list holding the entry.
                int insertIndex = content.LastIndexOf(AppConstants.PedContent.ItemsCloseTag, StringComparison.OrdinalIgnoreCase);
                if (insertIndex >= 0)
                    newContent = content.Insert(insertIndex, entryPath + AppConstants.PedContent.ItemSeparator);
                else
                    newContent = content.Replace(AppConstants.PedContent.EmptyItemsTag, AppConstants.PedContent.ItemsWrapStart + entryPath + AppConstants.PedContent.ItemsWrapEnd);
                
                // Adds the required tag by rewriting the empty items tag when the document lacks
                // it.
                if (!newContent.Contains(AppConstants.PedContent.RequiredTag))
                    newContent = newContent.Replace(AppConstants.PedContent.EmptyItemsTag, AppConstants.PedContent.RequiredTagReplacement);
            }
            
            // The content file is rewritten whole, replacing the previous entry in the RPF.
            RpfFile.CreateFile(subDir, AppConstants.RpfPaths.PedMetaFile, Encoding.UTF8.GetBytes(newContent), true);
            _logger.LogSuccess($"✅ Added {packName} ({(isFemale ? AppConstants.Defaults.FemaleGender : AppConstants.Defaults.MaleGender)}) to the DLC content");
            
            // The manifest is checked only after the content file exists, so the reference it
            // gains points to a real file.
            EnsureSetupEntry(dlcRpf);
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so the install continues.
            _logger.LogError($"Error updating DLC content: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Removes the ped's entry from the content file of the DLC RPF.
    /// </summary>
    private void RemoveContentEntry(RpfFile dlcRpf, string pedName)
    {
        try
        {
            // A missing meta directory, sub directory or content file leaves the RPF untouched.
            var metaDir = dlcRpf.Root.Directories.FirstOrDefault(d => string.Equals(d.NameLower, AppConstants.RpfPaths.MetaRootDirectory, StringComparison.OrdinalIgnoreCase));
            var subDir = metaDir?.Directories.FirstOrDefault(d => string.Equals(d.NameLower, AppConstants.RpfPaths.MetaSubDirectory, StringComparison.OrdinalIgnoreCase));
            var metaEntry = subDir != null
                ? subDir.Files.FirstOrDefault(f => string.Equals(f.NameLower, AppConstants.RpfPaths.PedMetaFile, StringComparison.OrdinalIgnoreCase))
                : null;
            
            if (metaEntry != null && subDir != null)
            {
                var data = dlcRpf.ExtractFile(metaEntry);
                if (data != null && data.Length != 0)
                {
                    string content = Encoding.UTF8.GetString(data);
                    // The name is used as given, not lowercased, and matched without regard to
                    // case. The file is rewritten only when an entry is present.
                    if (content.IndexOf(AppConstants.PedContent.ItemPrefix + pedName + AppConstants.PedContent.ItemSuffix, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The name is regex-escaped so it matches literally inside the removal
                        // pattern.
                        string updated = Regex.Replace(content, AppConstants.PedContent.RemoveItemPatternStart + Regex.Escape(pedName) + AppConstants.PedContent.RemoveItemPatternEnd, string.Empty, RegexOptions.IgnoreCase);
                        RpfFile.CreateFile(subDir, AppConstants.RpfPaths.PedMetaFile, Encoding.UTF8.GetBytes(updated), true);
                        _logger.Log($"🗑️ Removed {pedName} from the DLC content");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error removing DLC content entry: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Makes sure the root manifest of the DLC RPF references the content file.
    /// </summary>
    private void EnsureSetupEntry(RpfFile dlcRpf)
    {
        try
        {
            // The manifest must sit at the RPF root; without it, or when it is empty, nothing is
            // changed.
            var manifestEntry = dlcRpf.Root.Files.FirstOrDefault(f => string.Equals(f.NameLower, AppConstants.RpfPaths.RootManifestFile, StringComparison.OrdinalIgnoreCase));
            if (manifestEntry == null)
                return;
            
            var manifestData = dlcRpf.ExtractFile(manifestEntry);
            if (manifestData == null || manifestData.Length == 0)
                return;
            
            string manifest = Encoding.UTF8.GetString(manifestData);
            // If the manifest already mentions the content file name anywhere, nothing is changed,
            // so repeated installs never add the same reference twice.
            if (manifest.IndexOf(AppConstants.RpfPaths.PedMetaFile, StringComparison.OrdinalIgnoreCase) >= 0)
                return;
            
            // The default device name is used unless the root setup file supplies one through
            // DeviceNameRegex.
            string deviceName = AppConstants.PedContent.DefaultDeviceName;
            var setupEntry = dlcRpf.Root.Files.FirstOrDefault(f => string.Equals(f.NameLower, AppConstants.VanillaPeds.SetupXmlFileName, StringComparison.OrdinalIgnoreCase));
            if (setupEntry != null)
            {
                var setupData = dlcRpf.ExtractFile(setupEntry);
                if (setupData != null)
                {
                    var match = Regex.Match(Encoding.UTF8.GetString(setupData), AppConstants.PedContent.DeviceNameRegex, RegexOptions.IgnoreCase);
                    if (match.Success)
                        deviceName = match.Groups[1].Value.Trim();
                }
            }
            
            string dataFileEntry = AppConstants.PedContent.DataFileEntryStart + deviceName + AppConstants.PedContent.DataFileEntryEnd;
            string changeSetEntry = AppConstants.PedContent.ChangeSetEntryStart + deviceName + AppConstants.PedContent.ChangeSetEntryEnd;
            
            // The two inserts are independent: each runs only if its closing tag exists. The
            // change-set index is searched after the first insert, so its offset already includes
            // the inserted text.
            int dataFilesIndex = manifest.IndexOf(AppConstants.PedContent.DataFilesCloseTag, StringComparison.OrdinalIgnoreCase);
            if (dataFilesIndex >= 0)
                manifest = manifest.Insert(dataFilesIndex, dataFileEntry + AppConstants.PedContent.DataFileSeparator);
            
            int changeSetsIndex = manifest.IndexOf(AppConstants.PedContent.ChangeSetsCloseTag, StringComparison.OrdinalIgnoreCase);
            if (changeSetsIndex >= 0)
                manifest = manifest.Insert(changeSetsIndex, changeSetEntry + AppConstants.PedContent.ChangeSetSeparator);
            
            // The manifest entry is rewritten whole, even if only one of the two inserts found its
            // tag.
            RpfFile.CreateFile(dlcRpf.Root, AppConstants.RpfPaths.RootManifestFile, Encoding.UTF8.GetBytes(manifest), true);
            _logger.LogSuccess("✅ DLC manifest updated with the ped content");
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error updating DLC manifest: {ex.Message}");
        }
    }
    
    private static string BuildPedEntryPath(string pedName, bool isFemale)
    {
        // The entry path is the prefix, the lowercase name and a suffix chosen by gender, so
        // "Hero" gives prefix + "hero" + the female or male suffix.
        string cleanName = pedName.Trim().ToLowerInvariant();
        if (isFemale)
            return AppConstants.PedContent.EntryPathPrefix + cleanName + AppConstants.PedContent.FemaleEntryPathSuffix;
        return AppConstants.PedContent.EntryPathPrefix + cleanName + AppConstants.PedContent.MaleEntryPathSuffix;
    }
    
    #endregion
    
    #region Ped List Helpers
    
    /// <summary>
    /// Removes the ped's entry from the ped list in the game folder.
    /// </summary>
    private static void UnregisterContentEntry(string gamePath, string pedName)
    {
        // A blank game path or name returns without touching anything.
        if (string.IsNullOrWhiteSpace(gamePath) || string.IsNullOrWhiteSpace(pedName))
            return;
        
        try
        {
            string listPath = Path.Combine(gamePath, AppConstants.PedContent.ListFolder, AppConstants.PedContent.ListFileName);
            if (!File.Exists(listPath))
                return;
            
            string content = File.ReadAllText(listPath);
            // The entry is found by the JenkHash of the lowercase name together with the name
            // itself; both must appear in the same pattern, in escaped form, for a match.
            uint hash = JenkHash.GenHash(pedName.ToLowerInvariant());
            string hashText = AppConstants.PedContent.HashPrefix + hash.ToString(AppConstants.PedContent.HashFormat);
            string pattern = $"{AppConstants.PedContent.ListItemPatternStart}{Regex.Escape(hashText)}{AppConstants.PedContent.ListItemPatternMiddle}{Regex.Escape(pedName)}{AppConstants.PedContent.ListItemPatternEnd}";
            string updated = Regex.Replace(content, pattern, string.Empty, RegexOptions.IgnoreCase);
            
            // The file is rewritten only when the replacement actually removed text. Any I/O or
            // regex error is swallowed.
            if (updated.Length != content.Length)
                File.WriteAllText(listPath, updated, Encoding.UTF8);
        }
        catch { }
    }
    
    /// <summary>
    /// Loads the game keys for the given game folder.
    /// </summary>
    private void EnsureGameKeys(string gamePath)
    {
        // A missing or empty game path loads no keys. The RPF work that follows then runs with
        // whatever keys are already loaded.
        if (!string.IsNullOrEmpty(gamePath) && Directory.Exists(gamePath))
        {
            // Either marker file marks the build as Enhanced, which selects which keys GTA5Keys
            // loads.
            bool isEnhancedBuild = File.Exists(Path.Combine(gamePath, AppConstants.GameFiles.EnhancedMarkerFile)) ||
                                   File.Exists(Path.Combine(gamePath, AppConstants.GameFiles.EnhancedMarkerFileAlt));
            // Key loading reports through the two forwarding methods below, so its messages reach
            // this class's logger.
            GTA5Keys.EnsureLoaded(gamePath, isEnhancedBuild, null, LogKeyInfo, LogKeyError);
        }
    }
    
    /// <summary>
    /// Adds the ped to the ped list in the game folder, creating the list if needed.
    /// </summary>
    public static void RegisterContentEntry(string gamePath, string pedName, ILogger? logger = null)
    {
        // A blank game path or name returns without creating anything.
        if (string.IsNullOrWhiteSpace(gamePath) || string.IsNullOrWhiteSpace(pedName))
            return;
        
        try
        {
            string listFolder = Path.Combine(gamePath, AppConstants.PedContent.ListFolder);
            // The list folder is created on first use so the file write below cannot fail for a
            // missing folder.
            if (!Directory.Exists(listFolder))
                Directory.CreateDirectory(listFolder);
            
            string listPath = Path.Combine(listFolder, AppConstants.PedContent.ListFileName);
            // The hash is computed from the lowercase name, so "Hero" and "hero" give the same
            // hash text.
            uint hash = JenkHash.GenHash(pedName.ToLowerInvariant());
            string hashText = AppConstants.PedContent.HashPrefix + hash.ToString(AppConstants.PedContent.HashFormat);
            string entry = $"{AppConstants.PedContent.ListItemStart}{hashText}{AppConstants.PedContent.ListItemMiddle}{pedName}{AppConstants.PedContent.ListItemEnd}";
            
            void LogRegistered() => logger?.LogSuccess($"✅ Registered ped {pedName}, {hashText} in the ped list");
            
            // With no list file yet, a new document containing only this entry is written.
            if (!File.Exists(listPath))
            {
                File.WriteAllText(listPath, AppConstants.PedContent.ListDocumentStart + entry + AppConstants.PedContent.ListDocumentEnd, Encoding.UTF8);
                LogRegistered();
                return;
            }
            
            string content = File.ReadAllText(listPath);
            // The ped counts as already listed when either its name or its hash appears in the
            // file, ignoring case, and nothing is written.
            if (content.IndexOf(AppConstants.PedContent.ListNamePrefix + pedName + AppConstants.PedContent.ListValueSuffix, StringComparison.OrdinalIgnoreCase) >= 0 ||
                content.IndexOf(AppConstants.PedContent.ListHashPrefix + hashText + AppConstants.PedContent.ListValueSuffix, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                logger?.Log($"ℹ️ Ped already registered: {pedName}, {hashText}");
                return;
            }
            
            // A list in its empty form is replaced by one holding just this entry.
            if (content.Contains(AppConstants.PedContent.EmptyListMarker) || content.Contains(AppConstants.PedContent.EmptyListMarkerAlt))
            {
                content = Regex.Replace(content, AppConstants.PedContent.EmptyListPattern, AppConstants.PedContent.ListReplacementStart + entry + AppConstants.PedContent.ListReplacementEnd);
                File.WriteAllText(listPath, content, Encoding.UTF8);
                LogRegistered();
                return;
            }
            
            // Otherwise the entry goes before the last closing list tag. With no such tag, an
            // opening wrapper, the entry and the document end are appended.
            int insertIndex = content.LastIndexOf(AppConstants.PedContent.ListCloseTag, StringComparison.OrdinalIgnoreCase);
            if (insertIndex >= 0)
            {
                File.WriteAllText(listPath, content.Insert(insertIndex, entry + AppConstants.PedContent.ListItemSeparator), Encoding.UTF8);
                LogRegistered();
            }
            else
            {
                File.WriteAllText(listPath, content + AppConstants.PedContent.ListAppendStart + entry + AppConstants.PedContent.ListDocumentEnd, Encoding.UTF8);
                LogRegistered();
            }
        }
        catch (Exception ex)
        {
            // Errors are logged only when a logger was passed; the method never throws.
            logger?.LogError($"Error registering ped in the ped list: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Passed to GTA5Keys.EnsureLoaded as its info callback and forwards messages to the injected
    /// logger.
    /// </summary>
    private void LogKeyInfo(string message)
    {
        _logger.Log(message);
    }
    
    /// <summary>
    /// Passed to GTA5Keys.EnsureLoaded as its error callback and forwards messages to the logger's
    /// error channel.
    /// </summary>
    private void LogKeyError(string message)
    {
        _logger.LogError(message);
    }
    
    #endregion
}
