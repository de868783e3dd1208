/*
 * Imports and installs vehicle mods in two modes and keeps three records of them: a JSON list
 * beside the application, the game's DLC list, and an XML registry under the game folder.
 * ImportVehicleModAsync turns one pack, folder or archive into a single Addon item, taking its
 * display and spawn names from paths and from metadata read with CodeWalker's RpfFile.
 * ImportVehicleMods groups loose model and data files by NormalizeModName into Replace items.
 * InstallVehicleModAsync copies an Addon pack into its own DLC folder, or writes Replace files
 * into an inner archive of one shared pack, then updates the DLC list, registry, JSON list and
 * history store. UninstallVehicleModAsync removes an Addon's folder and DLC entry and, in either
 * mode, the registry entry, ELS files and list entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;
using GTA5ModInstaller.Models;
using App.Notifications;
using Bindings;
using BindingMetadata;
using CodeWalker.GameFiles;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App.Installer
{
    public class VehicleModInstaller : IVehicleModService
    {
        /// <summary>
        /// Receives import, install and registry messages; its warnings and errors are also where
        /// swallowed failures are reported.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IRpfArchiveSync _archiveSync;
        private readonly IDlcListService _dlcService;
        private readonly IModHistoryStore _historyStore;
        /// <summary>
        /// Used in two ways: Addon installs convert the whole copied pack file, and Replace
        /// installs convert single entries that NeedsGen9Conversion selects.
        /// </summary>
        private readonly IGen9ConversionService _gen9Service;
        /// <summary>
        /// Read only by ImportVehicleModAsync, and only to label the Enhanced status in its log
        /// line; install decisions use GameInstallInfo.IsEnhanced instead.
        /// </summary>
        private readonly IGameLocator _gameLocator;
        /// <summary>
        /// JSON file holding the list of installed VehicleModItem objects, newest first, as written
        /// by SaveModToListAsync and UninstallVehicleModAsync.
        /// </summary>
        private readonly string _modListPath;
        /// <summary>
        /// Template passed to DlcPackManager.EnsureDlcPackAsync, which prepares the shared Replace
        /// pack before files are written into it.
        /// </summary>
        private readonly string _dlcTemplatePath;

        public VehicleModInstaller(ILogger logger, IRpfArchiveSync archiveSync, IDlcListService dlcService, IModHistoryStore historyStore, IGen9ConversionService gen9Service, IGameLocator gameLocator)
        {
            _logger = logger;
            _archiveSync = archiveSync;
            _dlcService = dlcService;
            _historyStore = historyStore;
            _gen9Service = gen9Service;
            _gameLocator = gameLocator;

            // Both paths are anchored to the application's base directory, so the mod list and
            // template stay with the program rather than the current working directory.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;

            _modListPath = Path.Combine(baseDir, Messages.ndq());
            _dlcTemplatePath = Path.Combine(baseDir, Messages.ner(), Messages.ktu());
        }

        /// <summary>
        /// Returns null, not an exception, for blank input, an unusable folder, an unsupported
        /// extension or any failure inside the worker. The blocking file and archive work runs on
        /// the thread pool through Task.Run, so awaiting callers stay responsive.
        /// </summary>
        public async Task<VehicleModItem> ImportVehicleModAsync(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            // A folder is reduced to one file: the first match for the Messages.ktu() pattern
            // anywhere below it, else the first match for Messages.mrm(); a folder with neither
            // yields null.
            if (Directory.Exists(path))
            {
                var archiveFile = Directory.GetFiles(path, Messages.ktu(), SearchOption.AllDirectories).FirstOrDefault();
                if (archiveFile != null) path = archiveFile;
                else
                {
                    var otherFile = Directory.GetFiles(path, Messages.mrm(), SearchOption.AllDirectories).FirstOrDefault();
                    if (otherFile != null) path = otherFile;
                    else return null;
                }
            }
            if (!File.Exists(path)) return null;
            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Only a file ending in Messages.kwv() or one of the three archive extensions
            // Messages.kmz(), Messages.kna() and Messages.knb() gets past this check.
            if (extension != Messages.kwv() && extension != Messages.kmz() && extension != Messages.kna() && extension != Messages.knb()) return null;
            return await Task.Run(() =>
            {
                try
                {
                    // Names start from the file name and are refined in order: parent folder,
                    // inner archive folder, RPF metadata, then fallbacks. spawnName is always
                    // lower case; name keeps its case.
                    string name = Path.GetFileNameWithoutExtension(path);
                    string spawnName = name.ToLowerInvariant();
                    string scanPath = path;
                    string extractDir = null;
                    string elsXmlPath = null;

                    // A file named with the placeholder Messages.neu() says nothing about the mod,
                    // so the parent folder name is used instead unless that folder is one of the
                    // reserved names listed below.
                    if (name.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                    {
                        var parentDir = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(parentDir))
                        {
                            var folderName = Path.GetFileName(parentDir);
                            var reservedNames = new[]
                            {
                                Messages.kpo(),
                                Messages.kqf(),
                                Messages.kpm(),
                                Messages.kpn(),
                                Messages.ojw(),
                                Messages.ojx(),
                                Messages.ojy(),
                                Messages.ojz()
                            };
                            if (!string.IsNullOrEmpty(folderName) &&
                                !reservedNames.Any(reserved => folderName.Equals(reserved, StringComparison.OrdinalIgnoreCase)))
                            {
                                name = folderName;
                                spawnName = folderName.ToLowerInvariant();
                            }
                        }
                    }

                    // Archives are unpacked into a fresh GUID-named temp folder. The first
                    // Messages.ktu() file found inside becomes the file to scan; an archive
                    // without one yields null.
                    if (extension == Messages.kmz() || extension == Messages.kna() || extension == Messages.knb())
                    {
                        extractDir = Path.Combine(Path.GetTempPath(), Messages.oto() + Guid.NewGuid().ToString(Messages.kom()));
                        Directory.CreateDirectory(extractDir);
                        ArchiveExtractor.ExtractArchive(path, extractDir);
                        var innerArchive = Directory.GetFiles(extractDir, Messages.ktu(), SearchOption.AllDirectories).FirstOrDefault();
                        if (innerArchive != null)
                        {
                            scanPath = innerArchive;
                            var innerFolder = Path.GetFileName(Path.GetDirectoryName(innerArchive));
                            // The inner file's folder names the mod unless that folder is
                            // Messages.kpn(), in which case the names chosen earlier are kept.
                            if (!string.IsNullOrEmpty(innerFolder) && !string.Equals(innerFolder, Messages.kpn(), StringComparison.OrdinalIgnoreCase))
                            {
                                name = innerFolder;
                                spawnName = innerFolder.ToLowerInvariant();
                            }
                        }
                        else
                        {
                            return null;
                        }
                        if (Directory.Exists(extractDir))
                        {
                            // ELS candidates in the extracted tree are matched by base name
                            // against spawnName or name ignoring case; if none matches but there
                            // is exactly one candidate, that one is taken. The match is copied to
                            // scratch before the extract folder is deleted below.
                            var candidates = ModFileScanner.FindCandidateFiles(extractDir);
                            if (candidates.Count > 0)
                            {
                                var match = candidates.FirstOrDefault(file => Path.GetFileNameWithoutExtension(file)
                                    .Equals(spawnName, StringComparison.OrdinalIgnoreCase)
                                    || Path.GetFileNameWithoutExtension(file).Equals(name, StringComparison.OrdinalIgnoreCase));
                                if (match == null && candidates.Count == 1) match = candidates[0];
                                if (match != null) elsXmlPath = ModFileScanner.CopyToScratch(match);
                            }
                        }
                    }
                    if (File.Exists(scanPath))
                    {
                        try
                        {
                            // ScanStructure with no-op callbacks fills AllEntries and Children,
                            // which FindModelNameInArchive and ReadModelAndDisplayNames walk. Any
                            // failure here is only a warning, and the names chosen so far stand.
                            var archive = new RpfFile(scanPath, Path.GetFileName(scanPath));
                            archive.ScanStructure(_ => { }, _ => { });
                            string modelName = FindModelNameInArchive(archive);
                            // The model name from FindModelNameInArchive only fills a name or
                            // spawnName that is still empty or the placeholder.
                            if (!string.IsNullOrEmpty(modelName) && !modelName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                            {
                                _logger.LogInfo(Messages.otp() + modelName + Messages.mki());
                                if (string.IsNullOrEmpty(spawnName) || spawnName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                                    spawnName = modelName.ToLowerInvariant();
                                if (string.IsNullOrEmpty(name) || name.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                                    name = modelName;
                            }
                            var metaNames = ReadModelAndDisplayNames(archive);
                            string metaModelName = metaNames.Item1;
                            string metaDisplayName = metaNames.Item2;
                            // Names from the metadata XML override whatever came before, so
                            // metadata wins over file and folder names whenever it holds a
                            // non-placeholder value.
                            if (!string.IsNullOrEmpty(metaModelName) && !metaModelName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                            {
                                spawnName = metaModelName.ToLowerInvariant();
                                _logger.LogInfo(Messages.otq() + metaModelName + Messages.mki());
                            }
                            if (!string.IsNullOrEmpty(metaDisplayName) && !metaDisplayName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                            {
                                name = metaDisplayName;
                                _logger.LogInfo(Messages.otr() + metaDisplayName + Messages.mki());
                            }
                        }
                        catch (Exception ex) { _logger.LogWarning(Messages.ots() + ex.Message + Messages.okf()); }
                    }
                    // Fallback chain for a still-missing name: spawnName, then the parent folder
                    // name, then Messages.ott() plus the current local time formatted with
                    // Messages.okh(). The last step also sets spawnName.
                    if (string.Equals(name, Messages.neu(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(name))
                    {
                        if (!string.IsNullOrEmpty(spawnName) && !spawnName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                        {
                            name = spawnName;
                        }
                        else
                        {
                            string parentDir = Path.GetDirectoryName(path);
                            string folderName = !string.IsNullOrEmpty(parentDir) ? Path.GetFileName(parentDir) : string.Empty;
                            if (!string.IsNullOrEmpty(folderName) && !folderName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                            {
                                name = folderName;
                                spawnName = folderName.ToLowerInvariant();
                            }
                            else
                            {
                                name = Messages.ott() + DateTime.Now.ToString(Messages.okh());
                                spawnName = name.ToLowerInvariant();
                            }
                        }
                    }
                    // A still-missing spawnName is derived from name, lower-cased, with
                    // Messages.npl() replaced by Messages.mvr().
                    if (string.Equals(spawnName, Messages.neu(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(spawnName))
                        spawnName = name.ToLowerInvariant().Replace(Messages.npl(), Messages.mvr());
                    // Without an ELS file from the archive, the source folder is searched next:
                    // first spawnName plus Messages.knv(), then name plus Messages.knv(), then the
                    // first Messages.koh() match that IsSuspiciousFile accepts. Each hit is copied
                    // to scratch.
                    if (string.IsNullOrEmpty(elsXmlPath))
                    {
                        var sourceDir = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(sourceDir) && Directory.Exists(sourceDir))
                        {
                            var bySpawnName = Path.Combine(sourceDir, spawnName + Messages.knv());
                            var byName = Path.Combine(sourceDir, name + Messages.knv());
                            if (File.Exists(bySpawnName) && ModFileScanner.IsSuspiciousFile(bySpawnName)) elsXmlPath = ModFileScanner.CopyToScratch(bySpawnName);
                            else if (File.Exists(byName) && ModFileScanner.IsSuspiciousFile(byName)) elsXmlPath = ModFileScanner.CopyToScratch(byName);
                            else
                            {
                                var foundEls = Directory.GetFiles(sourceDir, Messages.koh())
                                    .FirstOrDefault(file => ModFileScanner.IsSuspiciousFile(file));
                                if (foundEls != null) elsXmlPath = ModFileScanner.CopyToScratch(foundEls);
                            }
                        }
                    }
                    // The ELS file's base name fills spawnName only when spawnName is still
                    // missing; name is then filled too only if it is also missing.
                    if (!string.IsNullOrEmpty(elsXmlPath))
                    {
                        var elsBaseName = Path.GetFileNameWithoutExtension(elsXmlPath).ToLowerInvariant();
                        if (string.IsNullOrEmpty(spawnName) || spawnName.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                        {
                            spawnName = elsBaseName;
                            if (string.IsNullOrEmpty(name) || name.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase))
                                name = elsBaseName;
                        }
                    }
                    // extractDir is deleted right after this. The inner pack is therefore copied
                    // first into its own GUID-named temp folder, so that FilePaths[0] still exists
                    // when InstallVehicleModAsync copies it later. A failed copy is ignored, and
                    // scanPath keeps pointing into the folder about to be deleted.
                    if (extractDir != null && !string.IsNullOrEmpty(scanPath) && File.Exists(scanPath))
                    {
                        try
                        {
                            var tempBase = Path.GetTempPath();
                            var stableDir = Path.Combine(tempBase, Messages.otu() + spawnName + Messages.mvr() + Guid.NewGuid().ToString(Messages.kom()));
                            Directory.CreateDirectory(stableDir);
                            var stableCopy = Path.Combine(stableDir, Path.GetFileName(scanPath));
                            File.Copy(scanPath, stableCopy, true);
                            scanPath = stableCopy;
                        }
                        catch { }
                    }
                    if (extractDir != null && Directory.Exists(extractDir))
                    {
                        try { Directory.Delete(extractDir, true); } catch { }
                    }
                    var fileInfo = new FileInfo(path);
                    // The size is that of the original input file, not the inner pack. 1048576
                    // bytes make one MB. For example, 2,147,483,648 bytes give 2048 MB, which
                    // exceeds 1024 and is shown as 2 using the Messages.nfh() format and the
                    // Messages.nfi() suffix.
                    double sizeMb = fileInfo.Length / 1048576.0;
                    var formattedSize = sizeMb > 1024 ? (sizeMb / 1024).ToString(Messages.nfh()) + Messages.nfi() : sizeMb.ToString(Messages.nfe()) + Messages.nfg();
                    // dlcFolder and metaEntry are only shown in the log line;
                    // InstallVehicleModAsync builds its own folder path and DLC entry from
                    // SpawnName.
                    string dlcFolder = Messages.opn() + spawnName;
                    var metaEntry = Messages.nds() + spawnName + Messages.ndt();
                    bool hasEls = !string.IsNullOrEmpty(elsXmlPath) && File.Exists(elsXmlPath);
                    var elsFileName = hasEls ? Path.GetFileName(elsXmlPath) : string.Empty;
                    var elsStatus = hasEls ? elsFileName + Messages.otw() : Messages.otv();
                    var enhancedStatus = (_gameLocator.SelectedInstall?.IsEnhanced ?? false) ? Messages.oty() : Messages.otx();
                    _logger.LogSuccess(Messages.otz() + Messages.oua() + name + Messages.kyk() + Messages.oub() + spawnName + Messages.kyk() + Messages.ouc() + dlcFolder + Messages.kyk() + Messages.oud() + metaEntry + Messages.kyk() + Messages.oue() + elsStatus + Messages.kyk() + Messages.ouf() + enhancedStatus);
                    // Every item from this path is an Addon, and FilePaths holds just the one pack
                    // file that InstallVehicleModAsync copies.
                    return new VehicleModItem
                    {
                        Name = name,
                        SpawnName = spawnName,
                        InstallMode = VehicleInstallMode.Addon,
                        SourcePath = path,
                        FilePaths = new List<string> { scanPath },
                        FormattedSize = formattedSize,
                        IsValid = true,
                        HasEls = hasEls,
                        ElsXmlFileName = elsFileName,
                        ElsXmlPath = elsXmlPath ?? string.Empty,
                        StatusMessage = hasEls ? Messages.ouh() + elsFileName + Messages.oui() : Messages.oug()
                    };
                }
                catch (Exception ex) { _logger.LogError(Messages.ouj() + ex.Message, ex); return null; }
            });
        }

        /// <summary>
        /// Returns the first Replace item produced from the given paths, or null when none could be
        /// built.
        /// </summary>
        public VehicleModItem ImportVehicleMod(string[] paths)
        {
            return ImportVehicleMods(paths).FirstOrDefault();
        }

        /// <summary>
        /// Builds Replace-mode items from folders, archives, loose model files and loose ELS files.
        /// Files are grouped by NormalizeModName, so one item is produced per normalized name.
        /// SourcePath on an item is the folder or archive its first file came from, or the folder of
        /// that loose file.
        /// </summary>
        public List<VehicleModItem> ImportVehicleMods(string[] paths)
        {
            // A null or empty input gives an empty list rather than null, so callers can always
            // enumerate the result.
            var result = new List<VehicleModItem>();
            if (paths == null || paths.Length == 0) return result;

            var modFiles = new List<string>();
            var elsFiles = new List<string>();
            string primarySourcePath = null;
            var fileSources = new Dictionary<string, string>();

            // Each input is treated as a folder, an archive, a single model or data file, or a
            // loose ELS file. Anything else is ignored.
            foreach (var raw in paths)
            {
                if (Directory.Exists(raw))
                {
                    // primarySourcePath records the first folder, archive or file folder seen. It
                    // is the fallback SourcePath for groups whose first file has no recorded
                    // source.
                    primarySourcePath ??= raw;
                    modFiles.AddRange(Directory.GetFiles(raw, Messages.klk(), SearchOption.AllDirectories)
                        .Where(IsSupportedModFile).ToList());
                    // The loop runs over all of modFiles gathered so far, but TryAdd keeps the
                    // first source recorded for each path, so files from earlier inputs keep their
                    // earlier source.
                    foreach (var file in modFiles) fileSources.TryAdd(file, raw);
                    foreach (var candidate in ModFileScanner.FindCandidateFiles(raw))
                        elsFiles.Add(ModFileScanner.CopyToScratch(candidate));
                }
                else if (File.Exists(raw))
                {
                    var ext = Path.GetExtension(raw).ToLowerInvariant();
                    if (ArchiveExtractor.IsArchive(raw))
                    {
                        // The archive itself, not the temp folder, becomes the source.
                        // InstallVehicleModAsync later sees an archive SourcePath and extracts it
                        // again instead of using these temp paths.
                        primarySourcePath ??= raw;
                        var tempPath = Path.GetTempPath();
                        var tempDir = Path.Combine(tempPath, Messages.njc() + Guid.NewGuid().ToString(Messages.kom()));
                        Directory.CreateDirectory(tempDir);
                        ArchiveExtractor.ExtractArchive(raw, tempDir);
                        modFiles.AddRange(Directory.GetFiles(tempDir, Messages.klk(), SearchOption.AllDirectories).Where(IsSupportedModFile).ToList());
                        foreach (var file in modFiles) fileSources.TryAdd(file, raw);
                        foreach (var candidate in ModFileScanner.FindCandidateFiles(tempDir))
                            elsFiles.Add(ModFileScanner.CopyToScratch(candidate));
                    }
                    else if (IsSupportedModFile(raw))
                    {
                        modFiles.Add(raw);
                        primarySourcePath ??= Path.GetDirectoryName(raw);
                        fileSources.TryAdd(raw, Path.GetDirectoryName(raw));
                        var modDir = Path.GetDirectoryName(raw);
                        // For a single loose file, an ELS sibling is looked for next to it under
                        // the file's normalized name plus Messages.knv(), provided
                        // IsSuspiciousFile accepts it.
                        if (!string.IsNullOrEmpty(modDir) && Directory.Exists(modDir))
                        {
                            var nameRoot = NormalizeModName(raw);
                            if (!string.IsNullOrEmpty(nameRoot))
                            {
                                var sibling = Path.Combine(modDir, nameRoot + Messages.knv());
                                if (File.Exists(sibling) && ModFileScanner.IsSuspiciousFile(sibling) && !elsFiles.Contains(sibling))
                                    elsFiles.Add(ModFileScanner.CopyToScratch(sibling));
                            }
                        }
                    }
                    else if (ext == Messages.knv() && ModFileScanner.IsSuspiciousFile(raw))
                    {
                        elsFiles.Add(ModFileScanner.CopyToScratch(raw));
                    }
                }
            }

            // Only ELS files and no model or data files give an empty result.
            if (modFiles.Count == 0) return result;

            // One item is built per normalized name. A file whose name normalizes to blank is
            // dropped because its group key is blank.
            var groups = modFiles
                .GroupBy(file => NormalizeModName(file))
                .Where(group => !string.IsNullOrWhiteSpace(group.Key))
                .ToList();
            string elsLabel = Messages.njd();

            foreach (var group in groups)
            {
                string modName = group.Key;
                var files = group.Distinct().ToList();
                // An ELS file is paired by base name equal to the group key. When there is exactly
                // one group and exactly one ELS file, they are paired even if the names differ.
                var elsPath = elsFiles.FirstOrDefault(
                    file => Path.GetFileNameWithoutExtension(file).Equals(modName, StringComparison.OrdinalIgnoreCase));

                if (elsPath == null && groups.Count == 1 && elsFiles.Count == 1) elsPath = elsFiles[0];

                var hasEls = !string.IsNullOrEmpty(elsPath) && File.Exists(elsPath);
                var elsFileName = hasEls ? Path.GetFileName(elsPath) : string.Empty;
                // Because && binds tighter than ||, a model file counts as main if its name is the
                // group key plus Messages.kuc() or Messages.kud(), or if its name contains neither
                // Messages.mvp() nor Messages.otn().
                var hasMainModel = files.Any(file =>
                {
                    var fileName = Path.GetFileName(file);
                    var fileExt = Path.GetExtension(file).ToLowerInvariant();
                    return (fileExt == Messages.kuc() || fileExt == Messages.kud())
                        && (fileName.Equals(modName + Messages.kuc(), StringComparison.OrdinalIgnoreCase)
                            || fileName.Equals(modName + Messages.kud(), StringComparison.OrdinalIgnoreCase)
                            || !fileName.Contains(Messages.mvp(), StringComparison.OrdinalIgnoreCase) && !fileName.Contains(Messages.otn(), StringComparison.OrdinalIgnoreCase));
                });
                var hasVariantModel = files.Any(file =>
                {
                    var fileName = Path.GetFileName(file);
                    var fileExt = Path.GetExtension(file).ToLowerInvariant();
                    return (fileExt == Messages.kuc() || fileExt == Messages.kud())
                        && (fileName.Contains(Messages.mvp(), StringComparison.OrdinalIgnoreCase) || fileName.Contains(Messages.otn(), StringComparison.OrdinalIgnoreCase));
                });
                // Messages.kue() files are split by whether the name contains Messages.mvq().
                // ytdStatus picks from three labels: no plain file, plain only, or plain plus
                // tagged.
                var hasPlainData = files.Any(file =>
                    Path.GetExtension(file).ToLowerInvariant() == Messages.kue()
                    && !Path.GetFileName(file).Contains(Messages.mvq(), StringComparison.OrdinalIgnoreCase));
                var hasTaggedData = files.Any(file =>
                    Path.GetExtension(file).ToLowerInvariant() == Messages.kue()
                    && Path.GetFileName(file).Contains(Messages.mvq(), StringComparison.OrdinalIgnoreCase));
                bool isValid = files.Count > 0;
                // Only files that still exist are counted in the size. Unlike the Addon import,
                // there is no switch to a larger unit above 1024 MB.
                double sizeMb = files.Where(File.Exists).Sum(file => new FileInfo(file).Length) / 1048576.0;
                var formattedSize = sizeMb.ToString(Messages.nfe()) + Messages.nfg();

                // Four-way choice: main and variant, main only, variant only, or neither.
                var yftStatus = hasMainModel & hasVariantModel
                    ? Messages.njh()
                    : hasMainModel ? Messages.njg() : hasVariantModel ? Messages.njf() : Messages.nje();
                var ytdStatus = hasPlainData
                    ? (hasTaggedData ? Messages.njk() : Messages.njj())
                    : Messages.nji();
                _logger.LogSuccess(Messages.njl() + modName + Messages.kpx() + files.Count + Messages.njm() + elsLabel + (hasEls ? Messages.njn() + elsFileName + Messages.kqe() : Messages.kll()));

                result.Add(new VehicleModItem
                {
                    Name = modName,
                    SpawnName = modName,
                    InstallMode = VehicleInstallMode.Replace,
                    SourcePath = fileSources.TryGetValue(files[0], out var itemSource) ? itemSource : primarySourcePath ?? string.Empty,
                    FilePaths = files,
                    FormattedSize = formattedSize,
                    IsValid = isValid,
                    HasEls = hasEls,
                    ElsXmlFileName = elsFileName,
                    ElsXmlPath = elsPath ?? string.Empty,
                    ReplaceYftStatus = yftStatus,
                    ReplaceYtdStatus = ytdStatus,
                    StatusMessage = isValid
                        ? Messages.njp() + files.Count + Messages.njq()
                        : Messages.njo()
                });
            }

            return result;
        }

        /// <summary>
        /// Key used everywhere a mod name must match. It takes the file name without its extension,
        /// trims it, removes five case-insensitive patterns in sequence, then trims and lower-cases
        /// the result. Import grouping, the Replace install re-extraction and the model-name
        /// fallback in ReadModelAndDisplayNames all compare against this value.
        /// </summary>
        public static string NormalizeModName(string fileName)
        {
            return Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Path.GetFileNameWithoutExtension(fileName).Trim(), Messages.njr(), Messages.kll(), RegexOptions.IgnoreCase), Messages.njs(), Messages.kll(), RegexOptions.IgnoreCase), Messages.njt(), Messages.kll(), RegexOptions.IgnoreCase), Messages.nju(), Messages.kll(), RegexOptions.IgnoreCase), Messages.njv(), Messages.kll(), RegexOptions.IgnoreCase).Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Returns true once the files and records are written, even if only the history entry then
        /// fails. Any earlier exception is logged and turns into false.
        /// </summary>
        public async Task<bool> InstallVehicleModAsync(GameInstallInfo gameInfo, VehicleModItem mod)
        {
            _logger.LogInfo(Messages.ouk() + mod.Name + Messages.kqd() + mod.ModeDisplay + Messages.oqd());
            try
            {
                // Keys are loaded and staging folders prepared before any RpfFile is opened or
                // written below.
                EnsureKeysLoaded(gameInfo.GamePath);
                await _archiveSync.EnsureStagingFoldersAsync(gameInfo.GamePath);
                if (mod.InstallMode == VehicleInstallMode.Addon)
                {
                    // The DLC folder name is the trimmed, lower-cased spawn name. IsInsideFolder
                    // rejects a name whose path would land outside DlcPacksPath, and the resulting
                    // ArgumentException ends the install through the outer catch.
                    var dlcName = mod.SpawnName.Trim().ToLowerInvariant();
                    var dlcDir = Path.Combine(gameInfo.DlcPacksPath, dlcName);
                    if (!IsInsideFolder(gameInfo.DlcPacksPath, dlcDir)) throw new ArgumentException(dlcName, nameof(mod));
                    if (!Directory.Exists(dlcDir)) Directory.CreateDirectory(dlcDir);
                    var targetArchive = Path.Combine(dlcDir, Messages.ktu());
                    // The source pack is chosen in order: the first existing FilePaths entry
                    // ending in Messages.kwv(), then SourcePath if it is such a file, then a
                    // search of SourcePath as a folder, then extraction of SourcePath as an
                    // archive. If none is found, targetArchive is not written and the steps after
                    // the copy still run.
                    var sourceArchive = mod.FilePaths?.FirstOrDefault(file => File.Exists(file) && file.EndsWith(Messages.kwv(), StringComparison.OrdinalIgnoreCase))
                                ?? (File.Exists(mod.SourcePath) && mod.SourcePath.EndsWith(Messages.kwv(), StringComparison.OrdinalIgnoreCase) ? mod.SourcePath : null);
                    if (sourceArchive != null) { File.Copy(sourceArchive, targetArchive, true); }
                    else if (Directory.Exists(mod.SourcePath))
                    {
                        var foundArchive = Directory.GetFiles(mod.SourcePath, Messages.ktu(), SearchOption.AllDirectories).FirstOrDefault()
                                 ?? Directory.GetFiles(mod.SourcePath, Messages.mrm(), SearchOption.AllDirectories).FirstOrDefault();
                        if (foundArchive != null) File.Copy(foundArchive, targetArchive, true);
                    }
                    else if (ArchiveExtractor.IsArchive(mod.SourcePath))
                    {
                        var tempPath = Path.GetTempPath();
                        var extractDir = Path.Combine(tempPath, Messages.oul() + Guid.NewGuid().ToString(Messages.kom()));
                        Directory.CreateDirectory(extractDir);
                        ArchiveExtractor.ExtractArchive(mod.SourcePath, extractDir);
                        var foundArchive = Directory.GetFiles(extractDir, Messages.ktu(), SearchOption.AllDirectories).FirstOrDefault()
                                 ?? Directory.GetFiles(extractDir, Messages.mrm(), SearchOption.AllDirectories).FirstOrDefault();
                        if (foundArchive != null) File.Copy(foundArchive, targetArchive, true);
                        try { Directory.Delete(extractDir, true); } catch { }
                    }
                    // The copied pack is converted again by the Gen9 conversion service for Enhanced
                    // installs.
                    if (gameInfo.IsEnhanced && File.Exists(targetArchive))
                    {
                        _logger.LogInfo(Messages.oum() + mod.Name + Messages.oku());
                        await _gen9Service.ConvertRpfToLegacyAsync(targetArchive, OnExtractLog, null);
                    }
                    // The DLC list entry and registry entry are added whether or not a pack was
                    // copied.
                    await _dlcService.AddDlcListEntryAsync(gameInfo.GamePath, dlcName);
                    UpdateVehicleRegistry(gameInfo.GamePath, mod.SpawnName, mod.Name);
                    if (mod.HasEls && !string.IsNullOrEmpty(mod.ElsXmlPath) && File.Exists(mod.ElsXmlPath))
                    {
                        if (ModFileScanner.TryCopyToSubfolder(mod.ElsXmlPath, gameInfo.GamePath, out _))
                            _logger.LogSuccess(Messages.oun() + mod.ElsXmlFileName);
                        else _logger.LogWarning(Messages.ouo() + mod.ElsXmlFileName);
                    }
                    var elsStatus = mod.HasEls && !string.IsNullOrEmpty(mod.ElsXmlFileName) ? mod.ElsXmlFileName + Messages.oup() : Messages.otv();
                    var enhancedStatus = gameInfo.IsEnhanced ? Messages.ouq() : Messages.otx();
                    _logger.LogSuccess(Messages.our() + Messages.oua() + mod.Name + Messages.kyk() + Messages.oub() + mod.SpawnName + Messages.kyk() + Messages.oqh() + dlcName + Messages.kyk() + Messages.oqi() + dlcName + Messages.ous() + Messages.oue() + elsStatus + Messages.kyk() + Messages.ouf() + enhancedStatus);
                }
                else
                {
                    // All Replace items share one pack folder named Messages.ktw(). Their files go
                    // into an inner archive named Messages.lwi() under the pack's Messages.kpn()
                    // directory, and each part is created when missing.
                    var packDir = Path.Combine(gameInfo.DlcPacksPath, Messages.ktw());
                    if (!Directory.Exists(packDir)) Directory.CreateDirectory(packDir);
                    var packArchivePath = Path.Combine(packDir, Messages.ktu());
                    await DlcPackManager.EnsureDlcPackAsync(gameInfo, _logger, _dlcService, _dlcTemplatePath);
                    var packArchive = new RpfFile(packArchivePath, Path.GetFileName(packArchivePath));
                    packArchive.ScanStructure(_ => { }, _ => { });
                    var packRootDir = packArchive.Root.Directories.FirstOrDefault(dir => string.Equals(dir.NameLower, Messages.kpn(), StringComparison.OrdinalIgnoreCase))
                                 ?? RpfFile.CreateDirectory(packArchive.Root, Messages.kpn());
                    RpfFile innerArchive = null;
                    if (packArchive.Children != null)
                        innerArchive = packArchive.Children.FirstOrDefault(child => string.Equals(child.NameLower, Messages.lwi(), StringComparison.OrdinalIgnoreCase));
                    if (innerArchive == null)
                        innerArchive = RpfFile.CreateNew(packRootDir, Messages.lwi(), RpfEncryption.OPEN);
                    var files = new List<string>();
                    string extractDir = null;
                    // When SourcePath is an archive, it is extracted again and the model and
                    // data files whose normalized name matches this item are written. FilePaths
                    // is then not used.
                    if (ArchiveExtractor.IsArchive(mod.SourcePath))
                    {
                        var tempPath = Path.GetTempPath();
                        extractDir = Path.Combine(tempPath, Messages.ouu() + Guid.NewGuid().ToString(Messages.kom()));
                        Directory.CreateDirectory(extractDir);
                        ArchiveExtractor.ExtractArchive(mod.SourcePath, extractDir);
                        var extracted = Directory.GetFiles(extractDir, Messages.klk(), SearchOption.AllDirectories)
                            .Where(file =>
                            {
                                var fileExt = Path.GetExtension(file).ToLowerInvariant();
                                return (fileExt == Messages.kuc() || fileExt == Messages.kud() || fileExt == Messages.kue())
                                    && string.Equals(NormalizeModName(file), mod.SpawnName, StringComparison.OrdinalIgnoreCase);
                            }).ToList();
                        files.AddRange(extracted);
                    }
                    else
                    {
                        // For a non-archive SourcePath, only FilePaths entries that still exist
                        // are written, so temp copies removed since import are skipped.
                        files.AddRange(mod.FilePaths.Where(File.Exists));
                    }
                    foreach (var file in files)
                    {
                        var data = await File.ReadAllBytesAsync(file);
                        var entryName = Path.GetFileName(file);
                        // Entries ending in Messages.kud() are stored under the Messages.kuc()
                        // extension. For example, with those two extensions a name like car plus
                        // Messages.kud() is written as car plus Messages.kuc().
                        if (entryName.EndsWith(Messages.kud(), StringComparison.OrdinalIgnoreCase)) { entryName = Path.ChangeExtension(entryName, Messages.kuc()); }
                        var entryExt = Path.GetExtension(entryName).ToLowerInvariant();
                        // Conversion is attempted only for Enhanced installs and only where
                        // NeedsGen9Conversion returns true. A null result keeps the original bytes.
                        if (gameInfo.IsEnhanced && _gen9Service.NeedsGen9Conversion(entryName, data))
                        {
                            var converted = _gen9Service.ConvertToLegacy(data, entryExt, entryName, OnTransformLog);
                            if (converted != null) { data = converted; _logger.LogSuccess(Messages.olo() + entryName + Messages.olp()); }
                        }
                        RpfFile.CreateFile(innerArchive.Root, entryName, data, true);
                        _logger.LogInfo(Messages.ouv() + entryName + Messages.ouw());
                    }
                    if (extractDir != null && Directory.Exists(extractDir))
                    {
                        try { Directory.Delete(extractDir, true); } catch { }
                    }
                    // A failed ELS copy is silent in Replace mode, while the Addon branch logs a
                    // warning for it.
                    if (mod.HasEls && !string.IsNullOrEmpty(mod.ElsXmlPath) && File.Exists(mod.ElsXmlPath)
                        && ModFileScanner.TryCopyToSubfolder(mod.ElsXmlPath, gameInfo.GamePath, out _))
                    {
                        _logger.LogSuccess(Messages.oun() + mod.ElsXmlFileName);
                    }
                    // The shared pack's name is added to the DLC list, not the spawn name.
                    // GetInstalledVehicleModsAsync skips that name when it builds entries from the
                    // DLC list.
                    await _dlcService.AddDlcListEntryAsync(gameInfo.GamePath, Messages.ktw());
                    UpdateVehicleRegistry(gameInfo.GamePath, mod.SpawnName, mod.Name);
                    var elsLabel = Messages.njd();
                    var elsStatus = mod.HasEls && !string.IsNullOrEmpty(mod.ElsXmlFileName) ? mod.ElsXmlFileName + Messages.oup() : Messages.otv();
                    var enhancedStatus = gameInfo.IsEnhanced ? Messages.ouq() : Messages.otx();
                    _logger.LogSuccess(Messages.oux() + Messages.oua() + mod.Name + Messages.kyk() + Messages.oub() + mod.SpawnName + Messages.kyk() + Messages.ouy() + files.Count + Messages.olv() + Messages.ouc() + elsLabel + Messages.kyk() + Messages.oue() + elsStatus + Messages.kyk() + Messages.ouf() + enhancedStatus);
                }
                // The list file is written before the history entry. A history failure below is
                // only a warning and does not undo the list entry.
                await SaveModToListAsync(mod);
                try
                {
                    bool isAddon = mod.InstallMode == VehicleInstallMode.Addon;
                    // Addon history records the relative DLC folder and the DLC list line added.
                    // Replace history records the item's source FilePaths as they were at import,
                    // not the archive entries written.
                    var historyEntry = new ModHistoryItem
                    {
                        Id = mod.Id,
                        ModName = mod.Name,
                        ModType = isAddon
                            ? GTA5ModInstaller.Models.Enums.ModType.VehicleAddon
                            : GTA5ModInstaller.Models.Enums.ModType.VehicleReplace,
                        Author = Messages.ouz(),
                        InstalledAt = DateTime.UtcNow,
                        InstalledFiles = isAddon
                            ? new List<string> { Path.Combine(Messages.kqf(), Messages.kpm(), Messages.kpn(), Messages.kpo(), mod.SpawnName) }
                            : (mod.FilePaths != null ? new List<string>(mod.FilePaths) : new List<string>()),
                        XmlModifications = isAddon
                            ? new List<XmlModificationEntry>
                            {
                                new XmlModificationEntry
                                {
                                    InternalPath = Messages.kxs(),
                                    AddedLine = Messages.nds() + mod.SpawnName + Messages.ndt()
                                }
                            }
                            : new List<XmlModificationEntry>()
                    };
                    if (mod.HasEls && !string.IsNullOrEmpty(mod.ElsXmlFileName))
                    {
                        historyEntry.InstalledFiles.Add(Path.Combine(Messages.koj(), Messages.kok(), mod.ElsXmlFileName));
                    }
                    await _historyStore.RecordHistoryAsync(gameInfo.GamePath, historyEntry);
                }
                catch (Exception ex) { _logger.LogWarning(Messages.ova() + ex.Message); }
                return true;
            }
            catch (Exception ex) { _logger.LogError(Messages.ovb() + ex.Message, ex); return false; }
        }

        public async Task<List<VehicleModItem>> GetInstalledVehicleModsAsync(GameInstallInfo gameInfo)
        {
            var vehicles = new List<VehicleModItem>();
            try
            {
                // An unreadable or missing list file leaves an empty list instead of failing the
                // call.
                vehicles = await ReadVehicleModsAsync();
            }
            catch { }
            if (gameInfo != null && Directory.Exists(gameInfo.DlcPacksPath))
            {
                var entries = await _dlcService.GetDlcEntriesAsync(gameInfo.GamePath);
                // DLC entries not already in the list by spawn name, ignoring case, are added as
                // Addon items. Their InstalledDate falls back to the current time when the entry
                // has no modified date.
                foreach (var entry in entries)
                {
                    if (string.Equals(entry.Name, Messages.ktw(), StringComparison.OrdinalIgnoreCase)) continue;
                    if (!vehicles.Any(vehicle => string.Equals(vehicle.SpawnName, entry.Name, StringComparison.OrdinalIgnoreCase)))
                        vehicles.Add(new VehicleModItem
                        {
                            Name = entry.Name,
                            SpawnName = entry.Name,
                            InstallMode = VehicleInstallMode.Addon,
                            FormattedSize = entry.FormattedSize,
                            InstalledDate = entry.ModifiedDate ?? DateTime.Now
                        });
                }
            }
            return vehicles;
        }

        private async Task<List<VehicleModItem>> ReadVehicleModsAsync()
        {
            // A missing file gives an empty list, and a JSON null also becomes an empty list.
            // Malformed JSON throws to the caller.
            if (!File.Exists(_modListPath)) return new List<VehicleModItem>();
            var json = await File.ReadAllTextAsync(_modListPath, Encoding.UTF8);
            return JsonConvert.DeserializeObject<List<VehicleModItem>>(json) ?? new List<VehicleModItem>();
        }

        private async Task SaveModToListAsync(VehicleModItem mod)
        {
            try
            {
                // Only the saved JSON is read. Entries that GetInstalledVehicleModsAsync synthesises
                // from the DLC scan are therefore never written back into the list file.
                var vehicles = await ReadVehicleModsAsync();
                // Re-installing replaces the earlier record with the same SpawnName and
                // InstallMode, compared case-sensitively, and the new one goes to the front. All
                // errors are swallowed, so a failed save does not fail the install.
                vehicles.RemoveAll(item => item.SpawnName == mod.SpawnName && item.InstallMode == mod.InstallMode);
                vehicles.Insert(0, mod);
                var json = JsonConvert.SerializeObject(vehicles, Newtonsoft.Json.Formatting.Indented);
                await File.WriteAllTextAsync(_modListPath, json, Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// For an Addon, deletes its DLC folder, provided it lies inside DlcPacksPath, and removes
        /// its DLC list entry. In both modes it clears registry entries, deletes matching ELS files
        /// and drops the item from the list file. It returns false only when one of the unguarded
        /// steps throws.
        /// </summary>
        public async Task<bool> UninstallVehicleModAsync(GameInstallInfo gameInfo, VehicleModItem mod)
        {
            _logger.LogInfo(Messages.ovc() + mod.Name + Messages.kqd() + mod.ModeDisplay + Messages.oih());
            try
            {
                if (mod.InstallMode == VehicleInstallMode.Addon)
                {
                    // The folder path uses SpawnName as stored, whereas install trims and
                    // lower-cases it.
                    var dlcDir = Path.Combine(gameInfo.DlcPacksPath, mod.SpawnName);
                    if (IsInsideFolder(gameInfo.DlcPacksPath, dlcDir) && Directory.Exists(dlcDir)) { Directory.Delete(dlcDir, true); _logger.LogInfo(Messages.ovd() + mod.SpawnName); }
                    await _dlcService.RemoveDlcListEntryAsync(gameInfo.GamePath, mod.SpawnName);
                }
                ClearVehicleCache(gameInfo.GamePath, mod.SpawnName, mod.Name);
                try
                {
                    var elsDir = Path.Combine(gameInfo.GamePath, Messages.koj(), Messages.kok());
                    if (Directory.Exists(elsDir))
                    {
                        // Three candidates are tried: spawn name plus Messages.knv(), name plus
                        // Messages.knv(), and the recorded ELS file name. Each is deleted only if
                        // it exists and resolves inside the ELS folder.
                        var elsFiles = new[]
                        {
                            Path.Combine(elsDir, mod.SpawnName + Messages.knv()),
                            Path.Combine(elsDir, mod.Name + Messages.knv()),
                            !string.IsNullOrEmpty(mod.ElsXmlFileName) ? Path.Combine(elsDir, mod.ElsXmlFileName) : null
                        };
                        foreach (var elsFile in elsFiles)
                        {
                            if (!string.IsNullOrEmpty(elsFile) && IsInsideFolder(elsDir, elsFile) && File.Exists(elsFile)) { File.Delete(elsFile); _logger.LogInfo(Messages.ove() + Path.GetFileName(elsFile)); }
                        }
                    }
                }
                catch { }
                var vehicles = await ReadVehicleModsAsync();
                // List entries are removed by Id, or by the same SpawnName and InstallMode, so an
                // entry saved under another Id but the same key also goes.
                vehicles.RemoveAll(vehicle => vehicle.Id == mod.Id || vehicle.SpawnName == mod.SpawnName && vehicle.InstallMode == mod.InstallMode);
                var json = JsonConvert.SerializeObject(vehicles, Newtonsoft.Json.Formatting.Indented);
                await File.WriteAllTextAsync(_modListPath, json, Encoding.UTF8);
                _logger.LogSuccess(Messages.ovf() + mod.Name + Messages.ovg());
                return true;
            }
            catch (Exception ex) { _logger.LogError(Messages.ovh() + ex.Message, ex); return false; }
        }

        /// <summary>
        /// Searches an archive, including nested packs and child archives, for a model name and a
        /// display name; either may come back null. The search stops as soon as both are known.
        /// </summary>
        private (string, string) ReadModelAndDisplayNames(RpfFile archive)
        {
            string modelName = null;
            string displayName = null;
            if (archive?.AllEntries != null)
            {
                foreach (RpfEntry entry in archive.AllEntries)
                {
                    try
                    {
                        if (entry == null || string.IsNullOrEmpty(entry.NameLower)) continue;
                        // First pass: entries whose name equals or ends with Messages.mrr() are
                        // parsed as UTF-8 XML. A later entry's values overwrite earlier ones until
                        // both are found.
                        if (entry.NameLower == Messages.mrr() || entry.NameLower.EndsWith(Messages.mrr()))
                        {
                            if (entry is RpfFileEntry fileEntry)
                            {
                                byte[] data = archive.ExtractFile(fileEntry);
                                if (data != null && data.Length != 0)
                                {
                                    string xml = Encoding.UTF8.GetString(data);
                                    var parsed = ParseNamesFromXml(xml);
                                    if (!string.IsNullOrEmpty(parsed.Item1)) modelName = parsed.Item1;
                                    if (!string.IsNullOrEmpty(parsed.Item2)) displayName = parsed.Item2;
                                    if (modelName != null && displayName != null) return (modelName, displayName);
                                }
                            }
                        }
                    }
                    catch { }
                }
                // With no model name from XML, the first model-file entry whose normalized name is
                // non-empty supplies it.
                if (string.IsNullOrEmpty(modelName))
                {
                    foreach (RpfEntry entry in archive.AllEntries)
                    {
                        if (entry != null && !string.IsNullOrEmpty(entry.NameLower)
                            && (entry.NameLower.EndsWith(Messages.kuc()) || entry.NameLower.EndsWith(Messages.kud())))
                        {
                            string normalized = NormalizeModName(entry.NameLower);
                            if (!string.IsNullOrEmpty(normalized))
                            {
                                modelName = normalized;
                                break;
                            }
                        }
                    }
                }
                // Pack files stored as plain entries are written to a temp file, opened as an
                // RpfFile and searched the same way. The temp file is deleted in finally even when
                // the nested scan throws.
                if (string.IsNullOrEmpty(modelName) || string.IsNullOrEmpty(displayName))
                {
                    foreach (RpfEntry entry in archive.AllEntries)
                    {
                        if (entry is RpfFileEntry fileEntry && entry.NameLower.EndsWith(Messages.kwv()))
                        {
                            try
                            {
                                byte[] data = archive.ExtractFile(fileEntry);
                                if (data != null && data.Length != 0)
                                {
                                    string tempFile = Path.Combine(Path.GetTempPath(), Messages.njw() + Guid.NewGuid().ToString(Messages.kom()) + Messages.kwv());
                                    try
                                    {
                                        File.WriteAllBytes(tempFile, data);
                                        var nested = new RpfFile(tempFile, fileEntry.Name);
                                        nested.ScanStructure(_ => { }, _ => { });
                                        var nestedNames = ReadModelAndDisplayNames(nested);
                                        if (string.IsNullOrEmpty(modelName) && !string.IsNullOrEmpty(nestedNames.Item1)) modelName = nestedNames.Item1;
                                        if (string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(nestedNames.Item2)) displayName = nestedNames.Item2;
                                        if (modelName != null && displayName != null) return (modelName, displayName);
                                    }
                                    finally
                                    {
                                        try
                                        {
                                            if (File.Exists(tempFile)) File.Delete(tempFile);
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            // Child archives that ScanStructure exposed are searched last. They only fill values
            // still missing, and the loop stops once both are known.
            if (archive?.Children != null && (string.IsNullOrEmpty(modelName) || string.IsNullOrEmpty(displayName)))
            {
                foreach (RpfFile child in archive.Children)
                {
                    var childNames = ReadModelAndDisplayNames(child);
                    if (string.IsNullOrEmpty(modelName) && !string.IsNullOrEmpty(childNames.Item1)) modelName = childNames.Item1;
                    if (string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(childNames.Item2)) displayName = childNames.Item2;
                    if (modelName != null && displayName != null) break;
                }
            }
            return (modelName, displayName);
        }

        /// <summary>
        /// Returns the first non-placeholder value captured by group 1 of four patterns. Entries
        /// named Messages.nes() are tried with Messages.net() then Messages.nev(), and only after
        /// all of them are entries named Messages.lws() tried with Messages.nex() then
        /// Messages.ney(). Unreadable entries are skipped, and null means nothing matched.
        /// </summary>
        private string FindModelNameInArchive(RpfFile archive)
        {
            if (archive?.AllEntries == null) return null;
            foreach (RpfEntry entry in archive.AllEntries)
            {
                if (entry != null && string.Equals(entry.NameLower, Messages.nes(), StringComparison.OrdinalIgnoreCase) && entry is RpfFileEntry fileEntry)
                {
                    try
                    {
                        byte[] data = archive.ExtractFile(fileEntry);
                        if (data != null && data.Length != 0)
                        {
                            string text = Encoding.UTF8.GetString(data);
                            Match first = Regex.Match(text, Messages.net(), RegexOptions.IgnoreCase);
                            if (first.Success && !string.IsNullOrWhiteSpace(first.Groups[1].Value))
                            {
                                string value = first.Groups[1].Value.Trim();
                                if (!value.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase)) return value;
                            }
                            Match second = Regex.Match(text, Messages.nev(), RegexOptions.IgnoreCase);
                            if (second.Success && !string.IsNullOrWhiteSpace(second.Groups[1].Value))
                            {
                                string value = second.Groups[1].Value.Trim();
                                if (!value.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase)) return value;
                            }
                        }
                    }
                    catch { }
                }
            }
            foreach (RpfEntry entry in archive.AllEntries)
            {
                if (entry != null && string.Equals(entry.NameLower, Messages.lws(), StringComparison.OrdinalIgnoreCase) && entry is RpfFileEntry fileEntry)
                {
                    try
                    {
                        byte[] data = archive.ExtractFile(fileEntry);
                        if (data != null && data.Length != 0)
                        {
                            string text = Encoding.UTF8.GetString(data);
                            Match first = Regex.Match(text, Messages.nex(), RegexOptions.IgnoreCase);
                            if (first.Success && !string.IsNullOrWhiteSpace(first.Groups[1].Value))
                            {
                                string value = first.Groups[1].Value.Trim();
                                if (!value.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase)) return value;
                            }
                            Match second = Regex.Match(text, Messages.ney(), RegexOptions.IgnoreCase);
                            if (second.Success && !string.IsNullOrWhiteSpace(second.Groups[1].Value))
                            {
                                string value = second.Groups[1].Value.Trim();
                                if (!value.Equals(Messages.neu(), StringComparison.OrdinalIgnoreCase)) return value;
                            }
                        }
                    }
                    catch { }
                }
            }
            return null;
        }

        /// <summary>
        /// XPath lookups through XmlDocument come first. A regex over the raw text only fills
        /// values that are still empty, which also covers text that is not well-formed XML, because
        /// load errors are swallowed. Singleline lets the patterns match across line breaks.
        /// </summary>
        private (string, string) ParseNamesFromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return (null, null);
            string modelName = null;
            string displayName = null;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode modelNode = doc.SelectSingleNode(Messages.njx());
                if (modelNode != null && !string.IsNullOrWhiteSpace(modelNode.InnerText)) modelName = modelNode.InnerText.Trim();
                XmlNode displayNode = doc.SelectSingleNode(Messages.njy());
                if (displayNode != null && !string.IsNullOrWhiteSpace(displayNode.InnerText)) displayName = displayNode.InnerText.Trim();
            }
            catch { }
            if (string.IsNullOrEmpty(modelName))
            {
                Match match = Regex.Match(xml, Messages.njz(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[1].Value)) modelName = match.Groups[1].Value.Trim();
            }
            if (string.IsNullOrEmpty(displayName))
            {
                Match match = Regex.Match(xml, Messages.nka(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[1].Value)) displayName = match.Groups[1].Value.Trim();
            }
            return (modelName, displayName);
        }

        /// <summary>
        /// Adds or updates one element in the registry XML under the game folder. A missing or
        /// unreadable file is replaced by a fresh document, and any failure is only a warning, so
        /// installs continue.
        /// </summary>
        private void UpdateVehicleRegistry(string gamePath, string spawnName, string name)
        {
            if (string.IsNullOrWhiteSpace(spawnName) && string.IsNullOrWhiteSpace(name)) return;
            if (string.IsNullOrWhiteSpace(gamePath)) return;
            try
            {
                string registryDir = Path.Combine(gamePath, Messages.kqi());
                if (!Directory.Exists(registryDir)) Directory.CreateDirectory(registryDir);
                string registryPath = Path.Combine(registryDir, Messages.lyz());
                var doc = new XmlDocument();
                if (File.Exists(registryPath))
                {
                    try { doc.Load(registryPath); }
                    catch { doc = CreateRegistryDocument(); }
                }
                else
                {
                    doc = CreateRegistryDocument();
                }
                XmlElement root = doc.DocumentElement ?? doc.CreateElement(Messages.lza());
                if (doc.DocumentElement == null) doc.AppendChild(root);
                // key prefers the spawn name and label prefers the display name. For example,
                // spawnName "car2" with name "My Car" gives key "car2" and label "My Car", and the
                // hash attribute is computed from "car2".
                string key = !string.IsNullOrWhiteSpace(spawnName) ? spawnName : name;
                string label = !string.IsNullOrWhiteSpace(name) ? name : key;
                string hash = Messages.lzb() + ComputeNameHash(key);
                XmlElement existing = null;
                // The last element whose id equals key or label, or whose label attribute equals
                // label, is updated. IsEmpty = false on each element makes it serialize with a
                // separate end tag rather than as a self-closing tag.
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node is XmlElement element && element.Name == Messages.lzc())
                    {
                        element.IsEmpty = false;
                        string idValue = element.GetAttribute(Messages.lzd());
                        string labelValue = element.GetAttribute(Messages.lze());
                        if (string.Equals(idValue, key, StringComparison.OrdinalIgnoreCase) || string.Equals(idValue, label, StringComparison.OrdinalIgnoreCase) || string.Equals(labelValue, label, StringComparison.OrdinalIgnoreCase))
                            existing = element;
                    }
                }
                if (existing != null)
                {
                    // Both the id and label attributes receive label; only the hash is derived
                    // from key.
                    existing.SetAttribute(Messages.lzd(), label);
                    existing.SetAttribute(Messages.lzf(), hash);
                    existing.SetAttribute(Messages.lze(), label);
                    existing.IsEmpty = false;
                }
                else
                {
                    XmlElement element = doc.CreateElement(Messages.lzc());
                    element.SetAttribute(Messages.lzd(), label);
                    element.SetAttribute(Messages.lzf(), hash);
                    element.SetAttribute(Messages.lze(), label);
                    element.IsEmpty = false;
                    root.AppendChild(element);
                }
                // The whole document is rewritten each time with indentation and an XML
                // declaration.
                var settings = new XmlWriterSettings { Indent = true, IndentChars = Messages.kul(), Encoding = Encoding.UTF8, OmitXmlDeclaration = false };
                using (XmlWriter writer = XmlWriter.Create(registryPath, settings))
                {
                    doc.Save(writer);
                }
                _logger.LogSuccess(Messages.lzg() + label + Messages.nkb() + key + Messages.nkc() + hash + Messages.lzi());
            }
            catch (Exception ex)
            {
                _logger.LogWarning(Messages.lzj() + ex.Message);
            }
        }

        /// <summary>
        /// Removes every registry element matching either name. An element matches when its id,
        /// label or inner text equals the spawn or display name, ignoring case, or when its hash
        /// attribute equals the prefixed hash of either. The file is rewritten only if something
        /// was removed.
        /// </summary>
        public void ClearVehicleCache(string gamePath, string spawnName, string name)
        {
            if (string.IsNullOrWhiteSpace(gamePath)) return;
            try
            {
                string registryPath = Path.Combine(gamePath, Messages.kqi(), Messages.lyz());
                if (!File.Exists(registryPath)) return;
                var doc = new XmlDocument();
                doc.Load(registryPath);
                XmlElement root = doc.DocumentElement;
                if (root == null) return;
                // Null names become Messages.kll() before trimming, and a blank name contributes
                // no hash, so only the names actually supplied can cause a match.
                string spawnKey = (spawnName ?? Messages.kll()).Trim();
                string nameKey = (name ?? Messages.kll()).Trim();
                string spawnHash = !string.IsNullOrWhiteSpace(spawnKey) ? Messages.lzb() + ComputeNameHash(spawnKey) : Messages.kll();
                string nameHash = !string.IsNullOrWhiteSpace(nameKey) ? Messages.lzb() + ComputeNameHash(nameKey) : Messages.kll();
                var toRemove = new List<XmlNode>();
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node is XmlElement element && element.Name.Equals(Messages.lzc(), StringComparison.OrdinalIgnoreCase))
                    {
                        string idValue = element.GetAttribute(Messages.lzd())?.Trim();
                        string labelValue = element.GetAttribute(Messages.lze())?.Trim();
                        string hashValue = element.GetAttribute(Messages.lzf())?.Trim();
                        string text = element.InnerText?.Trim();
                        bool matches = false;
                        if (!string.IsNullOrEmpty(spawnKey))
                        {
                            if (string.Equals(idValue, spawnKey, StringComparison.OrdinalIgnoreCase) || string.Equals(labelValue, spawnKey, StringComparison.OrdinalIgnoreCase) || string.Equals(text, spawnKey, StringComparison.OrdinalIgnoreCase))
                                matches = true;
                        }
                        if (!string.IsNullOrEmpty(nameKey))
                        {
                            if (string.Equals(idValue, nameKey, StringComparison.OrdinalIgnoreCase) || string.Equals(labelValue, nameKey, StringComparison.OrdinalIgnoreCase) || string.Equals(text, nameKey, StringComparison.OrdinalIgnoreCase))
                                matches = true;
                        }
                        if (!string.IsNullOrEmpty(spawnHash) && string.Equals(hashValue, spawnHash, StringComparison.OrdinalIgnoreCase)) matches = true;
                        if (!string.IsNullOrEmpty(nameHash) && string.Equals(hashValue, nameHash, StringComparison.OrdinalIgnoreCase)) matches = true;
                        if (matches) toRemove.Add(node);
                        else element.IsEmpty = false;
                    }
                }
                if (toRemove.Count > 0)
                {
                    foreach (XmlNode node in toRemove) root.RemoveChild(node);
                    var settings = new XmlWriterSettings { Indent = true, IndentChars = Messages.kul(), Encoding = Encoding.UTF8, OmitXmlDeclaration = false };
                    using (XmlWriter writer = XmlWriter.Create(registryPath, settings))
                    {
                        doc.Save(writer);
                    }
                    string removedName = !string.IsNullOrEmpty(nameKey) ? nameKey : spawnKey;
                    _logger.LogSuccess(Messages.nkd() + toRemove.Count + Messages.nke() + removedName + Messages.nek());
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(Messages.nel() + ex.Message);
            }
        }

        /// <summary>
        /// Builds an empty registry with a declaration and a root element named Messages.lza(),
        /// used when the file is missing or fails to load.
        /// </summary>
        private static XmlDocument CreateRegistryDocument()
        {
            var doc = new XmlDocument();
            var decl = doc.CreateXmlDeclaration(Messages.lzk(), Messages.lzl(), null);
            doc.AppendChild(decl);
            var root = doc.CreateElement(Messages.lza());
            doc.AppendChild(root);
            return doc;
        }

        /// <summary>
        /// Jenkins one-at-a-time hash over the lower-cased ASCII bytes, so names that differ only
        /// in letter case get the same hash. For "a" (byte 97), the loop step goes from 97 to 99425
        /// after the shift-add and to 98928 after the xor, before the three final mixing steps.
        /// Non-ASCII characters are encoded as ASCII replacement bytes.
        /// </summary>
        private static string ComputeNameHash(string value)
        {
            if (value == null) value = string.Empty;
            byte[] bytes = Encoding.ASCII.GetBytes(value.ToLowerInvariant());
            uint hash = 0;
            foreach (var b in bytes)
            {
                hash += b;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return hash.ToString(Messages.lzm());
        }

        /// <summary>
        /// Does nothing when the game folder is missing. Otherwise it reports to
        /// GTA5Keys.EnsureLoaded whether either of the two executables is present, along with
        /// callbacks that route key messages and key errors to the logger.
        /// </summary>
        private void EnsureKeysLoaded(string gamePath)
        {
            if (string.IsNullOrEmpty(gamePath) || !Directory.Exists(gamePath)) return;
            bool hasGameExe = File.Exists(Path.Combine(gamePath, Messages.kor()))
                  || File.Exists(Path.Combine(gamePath, Messages.kot()));
            GTA5Keys.EnsureLoaded(gamePath, hasGameExe, null, OnKeysLog, OnKeysError);
        }

        /// <summary>
        /// Both paths are made absolute and the base gets exactly one trailing separator before a
        /// case-insensitive prefix test. For example, with base C:\g\dlc, the candidate
        /// C:\g\dlc\..\x resolves to C:\g\x and fails, and C:\g\dlc2 fails because the prefix is
        /// C:\g\dlc\.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string candidate)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(candidate) ? "." : candidate);
            basePath = Path.TrimEndingDirectorySeparator(basePath) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts the same three extensions that import and Replace install treat as model and
        /// data files, compared in lower case.
        /// </summary>
        internal static bool IsSupportedModFile(string path)
        {
            var extension = Path.GetExtension(path).ToLowerInvariant();
            return extension == Messages.kuc() || extension == Messages.kud() || extension == Messages.kue();
        }

        /// <summary>
        /// Adapters that route conversion and key-loading messages to the logger; only key errors
        /// are raised to warnings.
        /// </summary>
        private void OnExtractLog(string message) { _logger.LogInfo(message); }
        private void OnTransformLog(string message) { _logger.LogInfo(message); }
        private void OnKeysLog(string message) { _logger.LogInfo(message); }
        private void OnKeysError(string message) { _logger.LogWarning(message); }
    }
}
