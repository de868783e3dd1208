/*
 * Imports script mod files, folders or archives as ScriptModItem descriptions, copies them into a
 * game folder, and keeps a JSON list of installed items in the application's base directory.
 * Import extracts archives into temporary folders and classifies each file by extension, and for
 * one extension by the assembly references in its PE metadata, then gives each item a primary
 * target folder, badge and type. Install routes each file into the game path and replaces the
 * item's FilePaths with the copied paths. Install and uninstall each read, filter and rewrite the
 * whole JSON list, matching entries by Id or by Name plus ScriptType; install also records a
 * history entry.
 */
using App.Notifications;
using Bindings;
using BindingMetadata;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace App.Installer
{
    /// <summary>
    /// Installeert, verwijdert en beheert Script Mods
    /// </summary>
    public class ScriptModInstaller : IScriptModService
    {
        private readonly ILogger _logger;
        private readonly IModHistoryStore _historyService;
        /// <summary>
        /// Full path of the JSON list of installed mods, fixed at construction; ReadScriptModsAsync
        /// and SaveScriptModsAsync are its only readers and writers.
        /// </summary>
        private readonly string _databasePath;

        public ScriptModInstaller(ILogger logger, IModHistoryStore historyService)
        {
            _logger = logger;
            _historyService = historyService;
            
            // The list lives next to the executable rather than in the game folder, so one list is
            // shared by every game this installer serves.
            var appDir = AppDomain.CurrentDomain.BaseDirectory;
            _databasePath = Path.Combine(appDir, Messages.ndy());
        }

        /// <summary>
        /// Importeert een Script Mod bestand, map of archief
        /// </summary>
        public async Task<ScriptModItem> ImportScriptModAsync(string[] sourcePaths, string targetCategory = "AUTO")
        {
            // Delegates to the bulk import and keeps only the first item, so it returns null when
            // no path produced an item and drops any further items.
            var bulkItems = await ImportScriptModsAsync(sourcePaths, targetCategory);
            return bulkItems.FirstOrDefault();
        }

        /// <summary>
        /// Builds one item per usable source path: a folder or an extracted archive yields at most
        /// one grouped item, and a loose file yields an item only if its extension is supported.
        /// </summary>
        public async Task<List<ScriptModItem>> ImportScriptModsAsync(string[] sourcePaths, string targetCategory = "AUTO")
        {
            var result = new List<ScriptModItem>();
            // Returns before any background work is started, so null or empty input costs nothing.
            if (sourcePaths == null || sourcePaths.Length == 0) return result;

            // Archive extraction and file scanning are synchronous, so the whole loop runs on a
            // pool thread to keep the caller responsive.
            return await Task.Run(() =>
            {
                try
                {
                    var extractedTempDirs = new List<string>();

                    foreach (var p in sourcePaths)
                    {
                        if (string.IsNullOrWhiteSpace(p)) continue;
                        var scanPath = p;

                        // An archive is unpacked into a fresh temporary folder and scanned there
                        // in its place; a regular folder is scanned where it is.
                        if (File.Exists(p) && ArchiveExtractor.IsArchive(p))
                        {
                            var toolsDir = Path.GetTempPath();
                            // The folder name is a fixed prefix plus a new Guid, so parallel
                            // imports never share a folder; GenerateMultiCategoryScriptItems tests
                            // for the same prefix to avoid naming an item after the temp folder.
                            var extractDir = Path.Combine(toolsDir, Messages.nht() + Guid.NewGuid().ToString(Messages.kom()));
                            Directory.CreateDirectory(extractDir);
                            ArchiveExtractor.ExtractArchive(p, extractDir);
                            extractedTempDirs.Add(extractDir);
                            scanPath = extractDir;
                        }

                        if (Directory.Exists(scanPath))
                        {
                            // Lists files recursively; a folder with no files yields no item.
                            var fileList = Directory.GetFiles(scanPath, Messages.klk(), SearchOption.AllDirectories).ToList();
                            if (fileList.Count > 0)
                            {
                                // The original path p is passed rather than scanPath, so an item
                                // built from an archive is named after the archive and keeps the
                                // archive as its SourcePath.
                                var bulkGroupItems = GenerateMultiCategoryScriptItems(scanPath, fileList, p);
                                result.AddRange(bulkGroupItems);
                            }
                        }
                        else if (File.Exists(scanPath))
                        {
                            // A single file gives null for an unsupported extension and is then
                            // skipped.
                            var item = GenerateSingleScriptItem(scanPath);
                            if (item != null)
                            {
                                result.Add(item);
                            }
                        }
                    }

                    // Temporary folders are removed only once every source has been scanned.
                    // Installing an archive item does not use these files: InstallScriptModAsync
                    // extracts again from SourcePath, which is the archive.
                    foreach (var dir in extractedTempDirs)
                    {
                        // Delete errors are ignored so a locked leftover folder cannot fail an
                        // import that already succeeded.
                        try { Directory.Delete(dir, true); } catch { }
                    }

                    foreach (var item in result)
                    {
                        _logger.LogSuccess(Messages.ote() + item.Name + Messages.otf() + item.CategoryBadge + Messages.otg() + item.DestinationPath + Messages.kqd() + item.FilePaths.Count + Messages.oju());
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    // The items gathered before the failure are still returned, so a bad source
                    // late in the list does not lose earlier results.
                    _logger.LogError(Messages.oth() + ex.Message, ex);
                    return result;
                }
            });
        }

        /// <summary>
        /// Combines all files under one root into a single item whose folder, badge and type come
        /// from the highest-ranked classification among its files; non-script files travel along as
        /// extra files.
        /// </summary>
        private List<ScriptModItem> GenerateMultiCategoryScriptItems(string rootFolder, List<string> fileList, string originalSourcePath)
        {
            var result = new List<ScriptModItem>();

            // The three extensions accepted here are the same three that GenerateSingleScriptItem
            // accepts and DetermineScriptFileMetadata distinguishes.
            var scriptFiles = fileList.Where(f => 
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                return ext == Messages.kln() || ext == Messages.klm() || ext == Messages.mnb();
            }).ToList();

            // Files with this extension count only when their text contains a marker string; a
            // file that cannot be read is left out instead of failing the import.
            var textDocxFiles = fileList.Where(f => 
            {
                if (!f.EndsWith(Messages.knv(), StringComparison.OrdinalIgnoreCase)) return false;
                try
                {
                    var content = File.ReadAllText(f);
                    return content.Contains(Messages.knw(), StringComparison.OrdinalIgnoreCase);
                }
                catch { return false; }
            }).ToList();

            // With neither kind of file the folder yields no item, even if it holds other files.
            if (scriptFiles.Count == 0 && textDocxFiles.Count == 0)
            {
                return result;
            }

            var baseName = Path.GetFileNameWithoutExtension(originalSourcePath);
            // An empty name, or one beginning with the temp-folder prefix from the import loop, is
            // replaced by the first script file's name, else the first text file's name, else a
            // fixed default.
            if (string.IsNullOrWhiteSpace(baseName) || baseName.StartsWith(Messages.nht()))
            {
                var anyFile = scriptFiles.FirstOrDefault() ?? textDocxFiles.FirstOrDefault();
                baseName = anyFile != null ? Path.GetFileNameWithoutExtension(anyFile) : Messages.nhu();
            }

            // Keyed by full path; files found in neither list have no entry and take the primary
            // folder in the per-file loop below.
            var fileMetadataMap = new Dictionary<string, (string TargetFolder, string Category, string ScriptType)>();
            foreach (var sf in scriptFiles)
            {
                var (tFolder, cBadge, sType) = DetermineScriptFileMetadata(sf);
                fileMetadataMap[sf] = (tFolder, cBadge, sType);
            }
            foreach (var tf in textDocxFiles)
            {
                // Marked text files all get one fixed triple, which the fourth rule below looks
                // for.
                fileMetadataMap[tf] = (Messages.koj(), Messages.nhw(), Messages.koj());
            }

            // Defaults are the same triple DetermineScriptFileMetadata returns when nothing is
            // recognised.
            string primaryFolder = Messages.kqg();
            string primaryBadge = Messages.mfd();
            string primaryType = Messages.nhv();

            // The rules are checked in a fixed order and the first match wins. Example: file a
            // classified (kll, nic, nid) and file b classified (kqh, nia, nib) make the second
            // rule match on b's folder, so the item takes the kqh triple although a also matches
            // the third rule.
            if (fileMetadataMap.Values.Any(m => m.TargetFolder.Contains(Messages.nhz(), StringComparison.OrdinalIgnoreCase)))
            {
                primaryFolder = Messages.nhx();
                primaryBadge = Messages.nhy();
                primaryType = Messages.nhz();
            }
            else if (fileMetadataMap.Values.Any(m => m.TargetFolder.Equals(Messages.kqh(), StringComparison.OrdinalIgnoreCase)))
            {
                primaryFolder = Messages.kqh();
                primaryBadge = Messages.nia();
                primaryType = Messages.nib();
            }
            else if (fileMetadataMap.Values.Any(m => m.ScriptType == Messages.nid()))
            {
                primaryFolder = Messages.kll();
                primaryBadge = Messages.nic();
                primaryType = Messages.nid();
            }
            else if (fileMetadataMap.Values.Any(m => m.ScriptType == Messages.koj()))
            {
                primaryFolder = Messages.koj();
                primaryBadge = Messages.nhw();
                primaryType = Messages.koj();
            }

            // One detail row per file in the tree, script or not; the install step looks these
            // rows up to pick each file's destination folder.
            var detailedFiles = new List<ScriptFileDetail>();
            foreach (var filePath in fileList)
            {
                var relativePath = Path.GetRelativePath(rootFolder, filePath);

                var fType = primaryFolder;
                if (fileMetadataMap.TryGetValue(filePath, out var fileMeta))
                {
                    fType = fileMeta.TargetFolder;
                }

                // A file that disappeared after listing is shown as zero bytes instead of
                // throwing.
                var size = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
                detailedFiles.Add(new ScriptFileDetail
                {
                    FileName = Path.GetFileName(filePath),
                    RelativePath = relativePath,
                    DestinationFolder = string.IsNullOrEmpty(fType) ? Messages.nii() : fType,
                    SizeDisplay = FormatFileSize(size)
                });
            }

            // Under 1 MB the total is shown in KB, otherwise in MB; for example 524288 bytes gives
            // 0.5 MB, so it is shown as 512 in KB format with the KB suffix.
            long totalSize = fileList.Where(File.Exists).Sum(f => new FileInfo(f).Length);
            double totalMb = totalSize / (1024.0 * 1024.0);
            // A display string only; the folders actually used at install come from
            // TargetSubfolder and the detail rows.
            var destinationPath = string.IsNullOrEmpty(primaryFolder) ? Messages.nik() : Messages.nij() + primaryFolder + Messages.kwf();

            var item = new ScriptModItem
            {
                Name = baseName,
                ScriptType = primaryType,
                CategoryBadge = primaryBadge,
                TargetSubfolder = primaryFolder,
                SourcePath = originalSourcePath,
                FilePaths = fileList,
                DetailedFiles = detailedFiles,
                DestinationPath = destinationPath,
                FormattedSize = totalMb < 1 ? (totalSize / 1024.0).ToString(Messages.nil()) + Messages.nff() : totalMb.ToString(Messages.nfe()) + Messages.nfg(),
                IsValid = true,
                StatusMessage = Messages.nim() + detailedFiles.Count + Messages.nin() + destinationPath
            };

            result.Add(item);
            return result;
        }

        /// <summary>
        /// Builds an item for one supported file, adding same-named companion files that sit beside
        /// it.
        /// </summary>
        private ScriptModItem GenerateSingleScriptItem(string filePath)
        {
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            // Null tells the caller that the extension is not supported.
            if (ext != Messages.kln() && ext != Messages.klm() && ext != Messages.mnb()) return null;

            var (targetFolder, categoryBadge, scriptType) = DetermineScriptFileMetadata(filePath);
            var baseName = Path.GetFileNameWithoutExtension(filePath);
            var fileList = new List<string> { filePath };

            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                // Companion files share the base name and use two fixed extensions; each is added
                // only if it exists, so the list holds one to three paths.
                var xmlPath = Path.Combine(dir, baseName + Messages.nee());
                if (File.Exists(xmlPath) && !fileList.Contains(xmlPath)) fileList.Add(xmlPath);

                var yamlPath = Path.Combine(dir, baseName + Messages.neg());
                if (File.Exists(yamlPath) && !fileList.Contains(yamlPath)) fileList.Add(yamlPath);
            }

            // There is no root folder here, so the relative path is just the file name and all
            // files share the main file's destination folder.
            var detailedFiles = fileList.Select(f => new ScriptFileDetail
            {
                FileName = Path.GetFileName(f),
                RelativePath = Path.GetFileName(f),
                DestinationFolder = string.IsNullOrEmpty(targetFolder) ? Messages.nii() : targetFolder,
                SizeDisplay = FormatFileSize(File.Exists(f) ? new FileInfo(f).Length : 0)
            }).ToList();

            long totalSize = fileList.Where(File.Exists).Sum(f => new FileInfo(f).Length);
            double totalMb = totalSize / (1024.0 * 1024.0);
            var destinationPath = string.IsNullOrEmpty(targetFolder) ? Messages.nik() : Messages.nij() + targetFolder + Messages.kwf();

            var item = new ScriptModItem
            {
                Name = baseName,
                ScriptType = scriptType,
                CategoryBadge = categoryBadge,
                TargetSubfolder = targetFolder,
                SourcePath = filePath,
                FilePaths = fileList,
                DetailedFiles = detailedFiles,
                DestinationPath = destinationPath,
                FormattedSize = totalMb < 1 ? (totalSize / 1024.0).ToString(Messages.nil()) + Messages.nff() : totalMb.ToString(Messages.nfe()) + Messages.nfg(),
                IsValid = true,
                StatusMessage = Messages.nio() + fileList.Count + Messages.nip() + destinationPath
            };

            return item;
        }

        /// <summary>
        /// Returns (target folder, category badge, script type) for one file. Two extensions map to
        /// fixed triples; the third is decided first by exact file name and then by inspecting the
        /// file's .NET metadata.
        /// </summary>
        private (string TargetFolder, string Category, string ScriptType) DetermineScriptFileMetadata(string filePath)
        {
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            
            if (ext == Messages.kln())
            {
                return (Messages.kll(), Messages.nic(), Messages.nid());
            }
            if (ext == Messages.mnb())
            {
                return (Messages.kqg(), Messages.niq(), Messages.nir());
            }
            if (ext == Messages.klm())
            {
                var fileName = Path.GetFileName(filePath);
                // Three known file names get the same folder and type as the first extension, with
                // their own badge, without opening the file.
                if (fileName.Equals(Messages.kqt(), StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals(Messages.kqu(), StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals(Messages.nis(), StringComparison.OrdinalIgnoreCase))
                {
                    return (Messages.kll(), Messages.nit(), Messages.nid());
                }
                // Three further known names take the default folder and type with their own badge.
                if (fileName.Equals(Messages.niu(), StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals(Messages.niv(), StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals(Messages.niw(), StringComparison.OrdinalIgnoreCase))
                {
                    return (Messages.kqg(), Messages.nix(), Messages.nhv());
                }

                try
                {
                    // PEReader reads headers from the open stream; a file that is not a valid PE
                    // image throws and ends in the default triple below.
                    using var fs = File.OpenRead(filePath);
                    using var peReader = new PEReader(fs);
                    // A PE image without CLI metadata (a native binary) goes to the same folder as
                    // the first extension, with its own badge.
                    if (!peReader.HasMetadata)
                    {
                        return (Messages.kll(), Messages.niy(), Messages.nid());
                    }

                    var reader = peReader.GetMetadataReader();
                    bool hasOpenIV = false;
                    bool hasRPFRender = false;
                    bool hasCS = false;

                    // Each referenced assembly name is tested against three groups in order and
                    // sets at most one flag, but flags from different references add up, so the
                    // checks after the loop decide which one wins.
                    foreach (var asmRefHandle in reader.AssemblyReferences)
                    {
                        var asmRef = reader.GetAssemblyReference(asmRefHandle);
                        var name = reader.GetString(asmRef.Name);

                        if (name.Contains(Messages.kqm(), StringComparison.OrdinalIgnoreCase) || 
                            name.Contains(Messages.nhz(), StringComparison.OrdinalIgnoreCase))
                        {
                            hasOpenIV = true;
                        }
                        else if (name.Contains(Messages.mlo(), StringComparison.OrdinalIgnoreCase) || 
                                 name.StartsWith(Messages.niz(), StringComparison.OrdinalIgnoreCase))
                        {
                            hasRPFRender = true;
                        }
                        else if (name.Contains(Messages.mdq(), StringComparison.OrdinalIgnoreCase))
                        {
                            hasCS = true;
                        }
                    }

                    // Precedence is the first group, then the second, then the third; a file
                    // referencing assemblies from two groups is classified by the higher one.
                    if (hasOpenIV)
                    {
                        return (Messages.nhx(), Messages.nhy(), Messages.nhz());
                    }
                    else if (hasRPFRender)
                    {
                        return (Messages.kqh(), Messages.nia(), Messages.nib());
                    }
                    else if (hasCS)
                    {
                        return (Messages.kqg(), Messages.nja(), Messages.nir());
                    }
                    
                    // A managed image matching no group gets the default triple, as do read
                    // failures and other extensions.
                    return (Messages.kqg(), Messages.mfd(), Messages.nhv());
                }
                catch { }

                return (Messages.kqg(), Messages.mfd(), Messages.nhv());
            }

            return (Messages.kqg(), Messages.mfd(), Messages.nhv());
        }

        /// <summary>
        /// Verwijdert een Script Mod en ruimt de DB op
        /// </summary>
        public async Task<bool> UninstallScriptModAsync(GameInstallInfo game, ScriptModItem item)
        {
            // Task.Run with an async lambda returns the inner Task<bool> unwrapped, so awaiting it
            // yields the bool itself.
            return await Task.Run<bool>(async () =>
            {
                try
                {
                    foreach (var file in item.FilePaths)
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                            _logger.LogInfo(Messages.pcx() + file);
                        }
                    }

                    var dbMods = await ReadScriptModsAsync();
                    // Uses the same matching rule as installing, so an entry under another Id but
                    // the same Name and ScriptType is removed too.
                    dbMods.RemoveAll(m => m.Id == item.Id || (m.Name == item.Name && m.ScriptType == item.ScriptType));
                    // SaveScriptModsAsync logs its own errors and does not throw, so a failed
                    // write does not change the result reported here.
                    await SaveScriptModsAsync(dbMods);

                    _logger.LogSuccess(Messages.pcy() + item.Name);
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(Messages.pcz() + item.Name + Messages.kwr() + ex.Message, ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Installeert Script Mod bestanden direct naar de game met routering
        /// </summary>
        public async Task<bool> InstallScriptModAsync(GameInstallInfo game, ScriptModItem item)
        {
            _logger.LogInfo(Messages.oti() + item.Name + Messages.otj() + item.CategoryBadge + Messages.otk());

            var result = await Task.Run<bool>(async () =>
            {
                try
                {
                    var installedPaths = new List<string>();

                    // 1. Kopieer fysieke bestanden naar de schijf
                    if (!string.IsNullOrEmpty(item.SourcePath) && File.Exists(item.SourcePath) && ArchiveExtractor.IsArchive(item.SourcePath))
                    {
                        // The archive is extracted again into a separate temporary folder under a
                        // different prefix from import's, and removed in the finally block even if
                        // copying fails.
                        var toolsDir = Path.GetTempPath();
                        var extractDir = Path.Combine(toolsDir, Messages.pda() + Guid.NewGuid().ToString(Messages.kom()));
                        Directory.CreateDirectory(extractDir);
                        try
                        {
                            ArchiveExtractor.ExtractArchive(item.SourcePath, extractDir);
                            var fileList = Directory.GetFiles(extractDir, Messages.klk(), SearchOption.AllDirectories).ToList();

                            var scanDir = extractDir;
                            var subDirs = Directory.GetDirectories(extractDir);
                            // If the archive holds just one top-level folder and no loose files,
                            // paths are taken relative to that folder, so a wrapper folder is not
                            // copied into the game. This is skipped when that folder is one of
                            // three known target folder names, which are kept as part of the path.
                            if (Directory.GetFiles(extractDir).Length == 0 && subDirs.Length == 1)
                            {
                                var dirName = Path.GetFileName(subDirs[0]);
                                if (!dirName.Equals(Messages.kqg(), StringComparison.OrdinalIgnoreCase) &&
                                    !dirName.Equals(Messages.kqh(), StringComparison.OrdinalIgnoreCase) &&
                                    !dirName.Equals(Messages.koj(), StringComparison.OrdinalIgnoreCase))
                                {
                                    scanDir = subDirs[0];
                                }
                            }

                            foreach (var filePath in fileList)
                            {
                                var fileName = Path.GetFileName(filePath);
                                // Files whose names begin with one fixed prefix or equal one of
                                // two fixed names are not installed.
                                if (fileName.StartsWith(Messages.pdb()) || fileName.Equals(Messages.pdc(), StringComparison.OrdinalIgnoreCase) || fileName.Equals(Messages.pdd(), StringComparison.OrdinalIgnoreCase)) continue;

                                var rawRelativePath = Path.GetRelativePath(scanDir, filePath);
                                // Separators are unified to backslashes so the prefix checks and
                                // the combined paths use one style.
                                var relativePath = rawRelativePath.Replace('/', '\\');
                                var routedPath = Messages.kll();
                                
                                // Paths starting with one of three prefixes already mirror the
                                // game layout and are copied to the same relative path under the
                                // game folder.
                                if (relativePath.StartsWith(Messages.pde(), StringComparison.OrdinalIgnoreCase) || 
                                    relativePath.StartsWith(Messages.pdf(), StringComparison.OrdinalIgnoreCase) || 
                                    relativePath.StartsWith(Messages.pdg(), StringComparison.OrdinalIgnoreCase))
                                {
                                    routedPath = Path.Combine(game.GamePath, relativePath);
                                }
                                else
                                {
                                    // Matches the detail row by file name or relative path; the
                                    // first match wins, so same-named files in different folders
                                    // all use the first row's folder.
                                    var fileEntry = item.DetailedFiles?.FirstOrDefault(d => string.Equals(d.FileName, fileName, StringComparison.OrdinalIgnoreCase) || string.Equals(d.RelativePath, rawRelativePath, StringComparison.OrdinalIgnoreCase));
                                    // The row's folder is used unless it is empty or contains a
                                    // fixed marker; otherwise the item's TargetSubfolder, or kll
                                    // when that is empty.
                                    var destFolder = fileEntry != null && !string.IsNullOrEmpty(fileEntry.DestinationFolder) && !fileEntry.DestinationFolder.Contains(Messages.pdh(), StringComparison.OrdinalIgnoreCase) ? fileEntry.DestinationFolder : string.IsNullOrEmpty(item.TargetSubfolder) ? Messages.kll() : item.TargetSubfolder;

                                    // Subfolders inside the mod are kept under the chosen folder.
                                    // Example: relative path x\y\a.asi with folder F becomes
                                    // GamePath\F\x\y\a.asi.
                                    var subDir = Path.GetDirectoryName(relativePath);
                                    if (!string.IsNullOrEmpty(subDir))
                                    {
                                        destFolder = string.IsNullOrEmpty(destFolder) ? subDir : Path.Combine(destFolder, subDir);
                                    }
                                    
                                    routedPath = string.IsNullOrEmpty(destFolder) ? Path.Combine(game.GamePath, fileName) : Path.Combine(game.GamePath, destFolder, fileName);
                                }

                                var targetDir = Path.GetDirectoryName(routedPath);
                                if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
                                {
                                    Directory.CreateDirectory(targetDir);
                                }

                                // Overwrites an existing file, so reinstalling replaces the
                                // previous copy.
                                File.Copy(filePath, routedPath, true);
                                installedPaths.Add(routedPath);
                                _logger.LogInfo(Messages.pdi() + fileName + Messages.kvz() + routedPath);
                            }
                        }
                        finally
                        {
                            // Cleanup errors are ignored so they cannot hide the copy result.
                            try { Directory.Delete(extractDir, true); } catch { }
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.SourcePath) && Directory.Exists(item.SourcePath))
                    {
                        // Same routing as the archive branch but relative to SourcePath itself,
                        // without unwrapping a single top-level folder.
                        var fileList = Directory.GetFiles(item.SourcePath, Messages.klk(), SearchOption.AllDirectories).ToList();
                        foreach (var filePath in fileList)
                        {
                            var fileName = Path.GetFileName(filePath);
                            if (fileName.StartsWith(Messages.pdb()) || fileName.Equals(Messages.pdc(), StringComparison.OrdinalIgnoreCase)) continue;

                            var relativePath = Path.GetRelativePath(item.SourcePath, filePath).Replace('/', '\\');
                            var routedPath = Messages.kll();

                            if (relativePath.StartsWith(Messages.pde(), StringComparison.OrdinalIgnoreCase) ||
                                relativePath.StartsWith(Messages.pdf(), StringComparison.OrdinalIgnoreCase) ||
                                relativePath.StartsWith(Messages.pdg(), StringComparison.OrdinalIgnoreCase))
                            {
                                routedPath = Path.Combine(game.GamePath, relativePath);
                            }
                            else
                            {
                                // The detail row is looked up by relative path first and by file
                                // name second, the reverse of the archive branch.
                                var fileEntry = item.DetailedFiles?.FirstOrDefault(d => string.Equals(d.RelativePath, Path.GetRelativePath(item.SourcePath, filePath), StringComparison.OrdinalIgnoreCase) || string.Equals(d.FileName, fileName, StringComparison.OrdinalIgnoreCase));
                                var targetDir = fileEntry != null && !string.IsNullOrEmpty(fileEntry.DestinationFolder) && !fileEntry.DestinationFolder.Contains(Messages.pdh(), StringComparison.OrdinalIgnoreCase) ? fileEntry.DestinationFolder : string.IsNullOrEmpty(item.TargetSubfolder) ? Messages.kll() : item.TargetSubfolder;
                                var subDir = Path.GetDirectoryName(relativePath);
                                if (!string.IsNullOrEmpty(subDir))
                                {
                                    targetDir = string.IsNullOrEmpty(targetDir) ? subDir : Path.Combine(targetDir, subDir);
                                }
                                
                                routedPath = string.IsNullOrEmpty(targetDir) ? Path.Combine(game.GamePath, fileName) : Path.Combine(game.GamePath, targetDir, fileName);
                            }

                            var outputDir = Path.GetDirectoryName(routedPath);
                            if (!string.IsNullOrEmpty(outputDir) && !Directory.Exists(outputDir))
                            {
                                Directory.CreateDirectory(outputDir);
                            }

                            File.Copy(filePath, routedPath, true);
                            installedPaths.Add(routedPath);
                            _logger.LogInfo(Messages.pdj() + fileName + Messages.kvz() + routedPath);
                        }
                    }
                    else if (item.DetailedFiles != null && item.DetailedFiles.Count > 0)
                    {
                        // DetailedFiles and FilePaths are paired by index, which holds because
                        // both generators build the rows from the file list in the same order.
                        // Rows with no matching path, or whose file no longer exists, are skipped.
                        for (int i = 0; i < item.DetailedFiles.Count; i++)
                        {
                            var fileEntry = item.DetailedFiles[i];
                            var sourcePath = i < item.FilePaths.Count ? item.FilePaths[i] : null;
                            if (sourcePath == null || !File.Exists(sourcePath)) continue;

                            // Here there is no relative-path handling: each file goes flat into
                            // its row's folder, or into kll when the folder carries the marker.
                            var destFolder = fileEntry.DestinationFolder.Contains(Messages.pdh(), StringComparison.OrdinalIgnoreCase) ? Messages.kll() : fileEntry.DestinationFolder;
                            var targetDir = string.IsNullOrEmpty(destFolder) ? game.GamePath : Path.Combine(game.GamePath, destFolder);
                            if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                            var destPath = Path.Combine(targetDir, fileEntry.FileName);
                            File.Copy(sourcePath, destPath, true);
                            installedPaths.Add(destPath);
                            _logger.LogInfo(Messages.pdk() + fileEntry.FileName + Messages.kvz() + destPath);
                        }
                    }
                    else
                    {
                        // Without detail rows every existing file goes flat into TargetSubfolder,
                        // or into the game root when it is empty.
                        var targetDir = string.IsNullOrEmpty(item.TargetSubfolder) ? game.GamePath : Path.Combine(game.GamePath, item.TargetSubfolder);
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }

                        foreach (var srcPath in item.FilePaths)
                        {
                            if (File.Exists(srcPath))
                            {
                                var fileName = Path.GetFileName(srcPath);
                                var destPath = Path.Combine(targetDir, fileName);

                                File.Copy(srcPath, destPath, true);
                                installedPaths.Add(destPath);
                                _logger.LogInfo(Messages.pdl() + fileName + Messages.kvz() + destPath);
                            }
                        }
                    }

                    // Nothing copied counts as failure, and neither the JSON list nor the history
                    // is touched.
                    if (installedPaths.Count == 0)
                    {
                        _logger.LogWarning(Messages.pdm());
                        return false;
                    }

                    // 2. Bijwerk interne items lijst met daadwerkelijke geïnstalleerde paden
                    item.InstalledDate = DateTime.Now;
                    // FilePaths now holds the game copies, so a later uninstall deletes those
                    // instead of the import sources.
                    item.FilePaths = installedPaths;

                    // 3. Update de script mods database op schijf
                    var dbMods = await ReadScriptModsAsync();
                    // Any earlier entry for the same mod is removed and the new one is inserted
                    // first, so the list has no duplicates and is ordered newest first.
                    dbMods.RemoveAll(m => m.Id == item.Id || (m.Name == item.Name && m.ScriptType == item.ScriptType));
                    dbMods.Insert(0, item);
                    await SaveScriptModsAsync(dbMods);

                    // 4. Sla op in de installatiegeschiedenis
                    try
                    {
                        // The badge is stored as the author. Rooted paths are made relative to the
                        // game folder for the history entry.
                        var historyItem = new ModHistoryItem
                        {
                            Id = item.Id,
                            ModName = item.Name,
                            ModType = ModType.Script,
                            Author = item.CategoryBadge,
                            InstalledAt = item.InstalledDate,
                            InstalledFiles = installedPaths.Select(path =>
                                Path.IsPathRooted(path) ? Path.GetRelativePath(game.GamePath, path) : path).ToList()
                        };
                        // A history failure is only logged as a warning; the files and JSON list
                        // are already updated and the install still reports success.
                        await _historyService.RecordHistoryAsync(game.GamePath, historyItem);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(Messages.pdn() + ex.Message);
                    }

                    _logger.LogSuccess(Messages.pdo() +
                                     Messages.pdp() + item.Name + Messages.kyk() +
                                     Messages.pdq() + item.CategoryBadge + Messages.kyk() +
                                     Messages.pdr() + installedPaths.Count + Messages.olv() +
                                     Messages.pds() + item.DestinationPath);
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(Messages.pdt() + item.Name + Messages.kwr() + ex.Message, ex);
                    return false;
                }
            });

            return result;
        }

        /// <summary>
        /// Laadt alle geïnstalleerde script mods van schijf
        /// </summary>
        public async Task<List<ScriptModItem>> GetInstalledScriptModsAsync()
        {
            try
            {
                return await ReadScriptModsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(Messages.otl() + ex.Message, ex);
                return new List<ScriptModItem>();
            }
        }

        /// <summary>
        /// A missing file counts as no installed mods. Unlike the public wrapper, parse and read
        /// errors propagate, and the install and uninstall callers turn them into a false result.
        /// </summary>
        private async Task<List<ScriptModItem>> ReadScriptModsAsync()
        {
            if (!File.Exists(_databasePath)) return new List<ScriptModItem>();
            var json = await File.ReadAllTextAsync(_databasePath, Encoding.UTF8);
            // A file containing JSON null gives an empty list instead of null.
            return JsonConvert.DeserializeObject<List<ScriptModItem>>(json) ?? new List<ScriptModItem>();
        }

        /// <summary>
        /// Slaat script mods op naar schijf
        /// </summary>
        public async Task SaveScriptModsAsync(List<ScriptModItem> items)
        {
            try
            {
                var json = JsonConvert.SerializeObject(items, Formatting.Indented);
                await File.WriteAllTextAsync(_databasePath, json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                _logger.LogError(Messages.otm() + ex.Message, ex);
            }
        }

        /// <summary>
        /// Chooses the unit by size: 1048576 bytes or more in MB, 1024 or more in KB, else whole
        /// bytes. Example: 1536 bytes is at least 1024 but under 1048576, so it is shown as 1.5 in
        /// KB format with the KB suffix.
        /// </summary>
        private static string FormatFileSize(long bytes)
        {
            if (bytes >= 1048576) return (bytes / 1048576.0).ToString(Messages.nfe()) + Messages.nfg();
            if (bytes >= 1024) return (bytes / 1024.0).ToString(Messages.nil()) + Messages.nff();
            return bytes + Messages.nfd();
        }
    }
}
