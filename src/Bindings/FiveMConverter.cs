/*
 * Turns a mod source (a folder, a single .rpf, or another archive) into a FiveM-style resource
 * layout inside a fresh temp directory, then can copy that layout into a server folder or zip it.
 * ConvertFromFiveMAsync does the work: it copies or extracts into a raw folder, unpacks nested
 * RPFs in place, sorts files into flat stream and data folders, picks a resource name and mod
 * category, may generate one extra data file, and writes fxmanifest.lua. The returned
 * FiveMConversionResult is the shared state. InstallConvertedResourceAsync and
 * PackageConvertedResourceAsync read its file lists, source paths and manifest text, so they must
 * run before CleanupConversion deletes TempWorkingDir.
 */
using App.Notifications;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Messages = BindingMetadata.Messages;

namespace Bindings
{
    /// <summary>
    /// Holds no state except the logger, so one instance can serve several conversions; each
    /// conversion gets its own GUID-named temp folder.
    /// </summary>
    public class FiveMConverter : IFiveMConverter
    {
        /// <summary>
        /// Receives info, success, warning and error messages from every stage; only nested-RPF
        /// failures are reported as warnings rather than thrown.
        /// </summary>
        private readonly ILogger _logService;

        public FiveMConverter(ILogger logService)
        {
            _logService = logService;
        }

        /// <summary>
        /// Converts a raw game RPF/mod folder into a FiveM streamable resource structure (stream/data)
        /// without packing it, so the user can inspect or modify it first.
        /// </summary>
        public async Task<FiveMConversionResult> ConvertFromFiveMAsync(string sourcePath, Action<string> statusCallback = null)
        {
            // The whole conversion runs on a thread-pool thread, so statusCallback is invoked off
            // the caller's thread, and exceptions such as the FileNotFoundException below surface
            // when the task is awaited.
            return await Task.Run(() =>
            {
                if (!File.Exists(sourcePath) && !Directory.Exists(sourcePath))
                    throw new FileNotFoundException("The selected source file or folder does not exist: " + sourcePath);

                string tempBaseDir = Path.GetTempPath();
                // The "N" GUID format gives 32 hex digits with no hyphens, so parallel conversions
                // never share a folder; this folder becomes TempWorkingDir and the resource root
                // that receives fxmanifest.lua.
                string extractionFolder = Path.Combine(tempBaseDir, $"gta_rpf_ext_{Guid.NewGuid():N}");
                Directory.CreateDirectory(extractionFolder);

                // Unsorted input lands in this subfolder, whose name comes from Messages; sorted
                // copies go to the stream and data siblings created next.
                string rawExtractFolder = Path.Combine(extractionFolder, Messages.nur());
                Directory.CreateDirectory(rawExtractFolder);

                string outputStreamFolder = Path.Combine(extractionFolder, "stream");
                Directory.CreateDirectory(outputStreamFolder);

                string outputDataFolder = Path.Combine(extractionFolder, "data");
                Directory.CreateDirectory(outputDataFolder);

                var result = new FiveMConversionResult
                {
                    OriginalSourcePath = sourcePath,
                    TempWorkingDir = extractionFolder
                };

                // Step 1: Extract all relevant archive contents into a temporary work folder
                statusCallback?.Invoke("Extracting RPF Archives & Folders...");
                _logService.LogInfo("Extracting source file/folder into unique temp working directory: " + Path.GetFileName(sourcePath));

                // A directory is copied as is. A lone .rpf is copied whole and only unpacked by
                // ExtractNestedRpfs below. Anything else is handed to
                // ArchiveExtractor.ExtractArchive with the raw folder as its destination.
                if (Directory.Exists(sourcePath))
                {
                    CopyDirectory(sourcePath, rawExtractFolder);
                }
                else if (Path.GetExtension(sourcePath).ToLowerInvariant() == ".rpf")
                {
                    File.Copy(sourcePath, Path.Combine(rawExtractFolder, Path.GetFileName(sourcePath)), true);
                }
                else
                {
                    ArchiveExtractor.ExtractArchive(sourcePath, rawExtractFolder);
                }

                // Recursively extract any nested RPF files found after the primary extraction phase
                statusCallback?.Invoke("Scanning for Nested RPF Archives...");
                // Afterwards, each .rpf under the raw folder has a sibling "<name>_extracted"
                // folder, so the scan below sees the unpacked contents and skips the .rpf
                // containers themselves.
                ExtractNestedRpfs(rawExtractFolder);

                // Step 2: Categorize every file found into stream, data, and ignored lists
                statusCallback?.Invoke("Analyzing & Categorizing File Types...");
                // Output is flattened by file name. If two files in different subfolders share a
                // name, the later one overwrites the earlier copy in stream or data, but both
                // remain listed.
                string[] allFiles = Directory.GetFiles(rawExtractFolder, "*.*", SearchOption.AllDirectories);

                // Filled by whichever source the loop meets first, either a vehicles.meta
                // modelName or a .yft file name; once set, neither source replaces it. The
                // source-path fallback below applies only if both are absent.
                string resourceBaseName = null;

                foreach (string fullPath in allFiles)
                {
                    string fileName = Path.GetFileName(fullPath);
                    string lowerFileName = fileName.ToLowerInvariant();
                    string ext = Path.GetExtension(lowerFileName);

                    // Skip already compiled FiveM outputs if scanning a folder that has been converted/edited
                    if (ext == ".rpf" || lowerFileName == "fxmanifest.lua" || lowerFileName == "__resource.lua")
                        continue;

                    // Register metadata files (Native XML or GTA V binary meta)
                    if (lowerFileName.EndsWith(".meta") || lowerFileName == "carvariations.xml" || lowerFileName == "vehicles.meta" ||
                        lowerFileName == "vehiclelayouts.meta" || lowerFileName == "carcols.meta" || lowerFileName == "handling.meta" ||
                        lowerFileName == "vehiclemetadata.meta" || lowerFileName == "strings.gxt2" || lowerFileName == "dlctext.meta" ||
                        lowerFileName == "vehicle_names.meta" || lowerFileName == "handling.xml")
                    {
                        string destMetaFile = Path.Combine(outputDataFolder, fileName);
                        File.Copy(fullPath, destMetaFile, true);

                        var convFile = new FiveMConvertedFile
                        {
                            RelativePath = $"data/{fileName}",
                            TargetFolder = "data",
                            FileSizeBytes = new FileInfo(destMetaFile).Length,
                            FileType = "Metadata / Sets",
                            SourceFilePath = destMetaFile
                        };
                        result.DataFiles.Add(convFile);
                        result.MetasCount++;

                        // Read native vehicles.meta to extract modelName if present
                        if (lowerFileName == "vehicles.meta" && string.IsNullOrEmpty(resourceBaseName))
                        {
                            try
                            {
                                string content = File.ReadAllText(fullPath);
                                // The lazy group matches only the first <modelName> in the raw
                                // text, ignoring case. For example, "<modelName> Sabre
                                // </modelName>" yields "sabre". A binary meta simply fails to
                                // match, and a read error is swallowed, so naming falls through to
                                // the later sources.
                                var modelNameMatch = System.Text.RegularExpressions.Regex.Match(content, @"<modelName>(.*?)</modelName>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                if (modelNameMatch.Success && !string.IsNullOrWhiteSpace(modelNameMatch.Groups[1].Value))
                                {
                                    resourceBaseName = modelNameMatch.Groups[1].Value.Trim().ToLowerInvariant();
                                }
                            }
                            catch { }
                        }
                    }
                    // Register model, texture, map, and BSP files
                    else if (IsGtaAssetExtension(ext))
                    {
                        string targetFile = Path.Combine(outputStreamFolder, fileName);
                        File.Copy(fullPath, targetFile, true);

                        // Extensions with no branch below (.yld, .ynd, .ynv, .ymc, .ycd and the
                        // Messages extension) keep this label and increase no counter.
                        string fileType = "Other Asset";
                        if (ext == ".yft")
                        {
                            fileType = "Vehicle Model";
                            result.ModelsCount++;

                            // Derive a clean, simple name from the model file (e.g. "sabre_extra.yft" -> "sabre_extra")
                            if (string.IsNullOrEmpty(resourceBaseName))
                            {
                                // Unlike the source-name fallback, this name is only lowercased
                                // and trimmed, not filtered to [a-z0-9_].
                                string fallbackName = lowerFileName.Replace("_hi.ydr", "").Replace(".yft", "").Trim();
                                if (!string.IsNullOrEmpty(fallbackName))
                                {
                                    resourceBaseName = fallbackName;
                                }
                            }
                        }
                        else if (ext == ".ytd")
                        {
                            fileType = "Texture Dictionary";
                            result.TexturesCount++;
                        }
                        else if (ext == ".ymap" || ext == ".ytyp" || ext == ".ybn")
                        {
                            fileType = "Map / BSP Data";
                            result.MapsCount++;
                        }
                        else if (ext == ".ydr" || ext == ".ydd")
                        {
                            fileType = "Vehicle Model";
                            result.ModelsCount++;
                        }

                        var convFile = new FiveMConvertedFile
                        {
                            RelativePath = $"stream/{fileName}",
                            TargetFolder = "stream",
                            FileSizeBytes = new FileInfo(targetFile).Length,
                            FileType = fileType,
                            SourceFilePath = targetFile
                        };
                        result.StreamFiles.Add(convFile);
                    }
                }

                // Fallback base name if none could be determined
                if (string.IsNullOrEmpty(resourceBaseName))
                {
                    // Replace characters that are not valid in a resource name
                    string rawName = Path.GetFileNameWithoutExtension(sourcePath).ToLowerInvariant();
                    // Example: "Custom (v2).rar" becomes "custom (v2)", then "custom__v2_", then
                    // "custom__v2" after the trim. A name made only of invalid characters, such as
                    // "!!!", trims to empty and gets "fivem_mod".
                    resourceBaseName = System.Text.RegularExpressions.Regex.Replace(rawName, "[^a-z0-9_]", "_").Trim('_');
                    if (string.IsNullOrEmpty(resourceBaseName))
                        resourceBaseName = "fivem_mod";
                }

                result.ResourceName = resourceBaseName;

                // Categorize the mod type by scanning its contents, specifically identifying vehicle mods
                bool hasCarVariations = result.ModelsCount > 0 &&
                    result.DataFiles.Any(f => f.RelativePath.Contains("carvariations.xml") || f.RelativePath.Contains(Messages.nun()));
                if (hasCarVariations)
                {
                    result.ModType = "Vehicle Mod";

                    // Mark the vehicle's additional asset files
                    var vehicleModels = result.StreamFiles.Where(f => IsVehicleAssetFile(Path.GetFileName(f.RelativePath), result.ResourceName)).ToList();

                    foreach (var modelFile in vehicleModels)
                    {
                        modelFile.FileType = "Vehicle Asset";
                        result.VehicleModFiles.Add(modelFile);
                    }

                    result.VehicleModsCount = vehicleModels.Count;
                    // Only flagged .yft files leave the model count, and the result is clamped at
                    // zero. Example: 3 models counted, 2 of them flagged .yft files, leaves
                    // ModelsCount at 1.
                    result.ModelsCount = Math.Max(0, result.ModelsCount - vehicleModels.Count(f => f.RelativePath.EndsWith(".yft", System.StringComparison.OrdinalIgnoreCase)));
                }
                else if (result.MapsCount > 0)
                {
                    result.ModType = "Map Mod";
                }
                else if (result.DataFiles.Any(f => f.RelativePath.Contains(Messages.nuo())))
                {
                    result.ModType = "Script Plugin";
                }
                else if (result.StreamFiles.Any(f => f.RelativePath.EndsWith(".ydd")))
                {
                    result.ModType = "Texture Mod";
                }
                else
                {
                    result.ModType = "Other";
                }

                // This runs for every mod type. The first .ydd in StreamFiles names the generated
                // file's content, and generation is skipped if any data file already ends with the
                // Messages file name.
                var drawableFile = result.StreamFiles.FirstOrDefault(f => f.RelativePath.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase));
                if (drawableFile != null)
                {
                    if (result.DataFiles.All(f => !f.RelativePath.EndsWith(Messages.lwr(), StringComparison.OrdinalIgnoreCase)))
                    {
                        string drawableName = Path.GetFileNameWithoutExtension(drawableFile.RelativePath);
                        string generatedPath = Path.Combine(outputDataFolder, Messages.lwr());
                        string generatedContent = GenerateDataFileContent(drawableName);
                        File.WriteAllText(generatedPath, generatedContent, Encoding.UTF8);

                        // The generated file is written into the temp data folder, so
                        // SourceFilePath points there and Install or Package copy it like any
                        // other data file.
                        result.DataFiles.Add(new FiveMConvertedFile { RelativePath = Messages.nvj(), TargetFolder = "data", FileSizeBytes = new FileInfo(generatedPath).Length, FileType = "Metadata / Sets", SourceFilePath = generatedPath });
                        result.MetasCount++;
                        _logService.LogInfo(Messages.nvk() + drawableName + Messages.nvl());
                    }
                }

                statusCallback?.Invoke("Writing Resource Manifest...");
                // The manifest is built only after DataFiles is final, because its data_file lines
                // are chosen from the names in that list.
                result.FxManifestLuaContent = GenerateDynamicFxManifest(result);

                // The manifest sits at the temp root beside stream, data and the raw folder, which
                // lets the user inspect the whole layout before installing.
                File.WriteAllText(Path.Combine(extractionFolder, "fxmanifest.lua"), result.FxManifestLuaContent, Encoding.UTF8);

                _logService.LogSuccess($"Conversion complete. Found {result.TotalFilesCount} total files ({result.ResourceName}). Detected type: {result.ModType}.");

                return result;
            });
        }

        /// <summary>
        /// Copies the converted files into outputPath/&lt;name&gt;, overwriting any files of the
        /// same name and leaving other existing files in place. Entries whose source file no longer
        /// exists are skipped silently. Any exception is logged and turned into a false return
        /// instead of being thrown.
        /// </summary>
        public async Task<bool> InstallConvertedResourceAsync(FiveMConversionResult result, string outputPath, string customResourceName = null)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // A custom name is trimmed but not filtered, so it becomes the folder name
                    // exactly as given.
                    string resourceName = string.IsNullOrWhiteSpace(customResourceName) ? result.ResourceName : customResourceName.Trim();
                    string resourceFolder = Path.Combine(outputPath, resourceName);
                    Directory.CreateDirectory(resourceFolder);

                    string streamFolder = Path.Combine(resourceFolder, "stream");
                    string dataFolder = Path.Combine(resourceFolder, "data");
                    Directory.CreateDirectory(streamFolder);
                    Directory.CreateDirectory(dataFolder);

                    foreach (var file in result.StreamFiles)
                    {
                        if (!string.IsNullOrEmpty(file.SourceFilePath) && File.Exists(file.SourceFilePath))
                        {
                            string fileName = Path.GetFileName(file.SourceFilePath);
                            File.Copy(file.SourceFilePath, Path.Combine(streamFolder, fileName), true);
                        }
                    }

                    foreach (var file in result.DataFiles)
                    {
                        if (!string.IsNullOrEmpty(file.SourceFilePath) && File.Exists(file.SourceFilePath))
                        {
                            string fileName = Path.GetFileName(file.SourceFilePath);
                            File.Copy(file.SourceFilePath, Path.Combine(dataFolder, fileName), true);
                        }
                    }

                    // The stored manifest text is written unchanged, so its header keeps the
                    // ResourceName from conversion even when customResourceName differs.
                    File.WriteAllText(Path.Combine(resourceFolder, "fxmanifest.lua"), result.FxManifestLuaContent, Encoding.UTF8);
                    _logService.LogSuccess(Messages.nvr() + resourceFolder);
                    return true;
                }
                catch (Exception ex)
                {
                    _logService.LogError(Messages.nvs() + ex.Message, null);
                    return false;
                }
            });
        }

        /// <summary>
        /// Builds the same layout in a separate staging folder and zips it with
        /// includeBaseDirectory false, so the archive root holds just the resource folder. Unlike
        /// Install, exceptions propagate to the caller, while the finally block still removes the
        /// staging folder.
        /// </summary>
        public async Task<string> PackageConvertedResourceAsync(FiveMConversionResult result, string zipPath, string customResourceName = null)
        {
            return await Task.Run(() =>
            {
                string resourceName = string.IsNullOrWhiteSpace(customResourceName) ? result.ResourceName : customResourceName.Trim();
                string stagingFolder = Path.Combine(Path.GetTempPath(), $"{Messages.nvt()}{Guid.NewGuid():N}");
                Directory.CreateDirectory(stagingFolder);

                try
                {
                    string resourceFolder = Path.Combine(stagingFolder, resourceName);
                    Directory.CreateDirectory(resourceFolder);

                    string streamFolder = Path.Combine(resourceFolder, "stream");
                    string dataFolder = Path.Combine(resourceFolder, "data");
                    Directory.CreateDirectory(streamFolder);
                    Directory.CreateDirectory(dataFolder);

                    foreach (var file in result.StreamFiles)
                    {
                        if (!string.IsNullOrEmpty(file.SourceFilePath) && File.Exists(file.SourceFilePath))
                        {
                            File.Copy(file.SourceFilePath, Path.Combine(streamFolder, Path.GetFileName(file.SourceFilePath)), true);
                        }
                    }

                    foreach (var file in result.DataFiles)
                    {
                        if (!string.IsNullOrEmpty(file.SourceFilePath) && File.Exists(file.SourceFilePath))
                        {
                            File.Copy(file.SourceFilePath, Path.Combine(dataFolder, Path.GetFileName(file.SourceFilePath)), true);
                        }
                    }

                    File.WriteAllText(Path.Combine(resourceFolder, "fxmanifest.lua"), result.FxManifestLuaContent, Encoding.UTF8);

                    // ZipFile.CreateFromDirectory throws if the destination already exists, so an
                    // old zip is deleted first.
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }

                    // A bare file name has an empty directory part, so there is nothing to create,
                    // and the zip is written relative to the current directory.
                    string zipFolder = Path.GetDirectoryName(zipPath);
                    if (!string.IsNullOrEmpty(zipFolder) && !Directory.Exists(zipFolder))
                    {
                        Directory.CreateDirectory(zipFolder);
                    }

                    ZipFile.CreateFromDirectory(stagingFolder, zipPath, CompressionLevel.Optimal, false);
                    _logService.LogSuccess(Messages.nvu() + zipPath);
                    return zipPath;
                }
                finally
                {
                    try
                    {
                        // Failures to delete the staging folder are swallowed so they cannot
                        // replace the returned path or the original exception.
                        Directory.Delete(stagingFolder, true);
                    }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Deletes the whole temp tree, including every SourceFilePath. After this, Install and
        /// Package skip all missing sources and would write only the manifest and empty folders.
        /// Deletion errors are ignored.
        /// </summary>
        public void CleanupConversion(FiveMConversionResult result)
        {
            try
            {
                if (!string.IsNullOrEmpty(result.TempWorkingDir) && Directory.Exists(result.TempWorkingDir))
                {
                    Directory.Delete(result.TempWorkingDir, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Depth-first recursive copy that recreates the folder tree and overwrites existing files
        /// of the same name.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir)
        {
            Directory.CreateDirectory(destinationDir);

            // Copy files
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                string destFile = Path.Combine(destinationDir, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            // Recursively copy subdirectories
            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                string destSubDir = Path.Combine(destinationDir, Path.GetFileName(subDir));
                CopyDirectory(subDir, destSubDir);
            }
        }

        /// <summary>
        /// Streamable GTA V asset extensions: models, textures, maps, collisions and navigation data.
        /// </summary>
        private bool IsGtaAssetExtension(string ext)
        {
            // Exact comparison, so the caller must pass the extension already lowercased, as the
            // scan loop does.
            return ext == ".yft" || ext == ".ydr" || ext == ".ydd" || ext == ".ytd" ||
                   ext == ".yld" || ext == ".ymap" || ext == ".ybn" || ext == ".ynd" ||
                   ext == ".ytyp" || ext == ".ynv" || ext == ".ymc" || ext == ".ycd" ||
                   ext == Messages.mse();
        }

        /// <summary>
        /// Matching is by substring on the lowercased name, so any name containing one of the
        /// listed values counts. If none matches, the Messages regex gets a second chance.
        /// </summary>
        public static bool IsKnownVehicleName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            string lowerName = name.ToLowerInvariant();
            string[] knownNames =
            {
                Messages.mtj(), Messages.mtk(), Messages.mtl(), Messages.mtm(), Messages.mtn(), Messages.mto(),
                Messages.mtp(), Messages.mtq(), Messages.mtr(), Messages.mts(), Messages.mtt(), Messages.mtu(),
                Messages.mtv(), Messages.mtw(), Messages.mtx(), Messages.mty(), Messages.mtz(), Messages.mua(),
                Messages.mub(), Messages.muc(), Messages.mud(), Messages.mue(), Messages.muf(), Messages.mug(),
                Messages.muh(), Messages.mui(), Messages.muj(), Messages.muk(), Messages.mul(), Messages.mum(),
                Messages.mun(), Messages.muo(), Messages.mup(), Messages.muq(), Messages.mur(), Messages.mus(),
                Messages.mut(), Messages.muu(), Messages.muv(), Messages.muw(), Messages.mux(), Messages.muy(),
                Messages.muz(), Messages.mva(), Messages.mvb(), Messages.mvc(), Messages.mvd(), Messages.mve(),
                Messages.mvf(), Messages.mvg(), Messages.mvh(), Messages.mvi()
            };

            if (knownNames.Any(known => lowerName.Contains(known)))
                return true;

            if (Regex.IsMatch(lowerName, Messages.mvj()))
                return true;

            return false;
        }

        /// <summary>
        /// Builds the content from fixed Messages fragments around the trimmed, lowercased name.
        /// Only the fragment after the name changes, depending on whether IsKnownVehicleName
        /// accepts the name.
        /// </summary>
        private string GenerateDataFileContent(string name)
        {
            bool isVehicle = IsKnownVehicleName(name);
            string lowerName = name.Trim().ToLowerInvariant();
            string entry;
            if (isVehicle)
            {
                entry = Messages.mvk() + lowerName + Messages.mvl();
            }
            else
            {
                entry = Messages.mvk() + lowerName + Messages.mvm();
            }
            return Messages.mvn() + entry + Messages.mvo();
        }

        /// <summary>
        /// Decides which .yft and .ytd stream files count as extra vehicle assets rather than the
        /// main model. Example with resource "sabre": "sabre.yft" and "sabre_hi.yft" give false,
        /// "sabre_wheels.ytd" gives true by prefix, "other.ytd" gives true only if it contains a
        /// marker, and "other.yft" gives true by the last rule.
        /// </summary>
        private bool IsVehicleAssetFile(string fileName, string resourceName)
        {
            string nameWithoutExt = Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            string lowerResourceName = (resourceName ?? string.Empty).ToLowerInvariant();

            if (ext != ".yft" && ext != ".ytd")
                return false;

            // The main model and its high-detail variants are excluded before any other rule is
            // tried.
            if (nameWithoutExt == lowerResourceName || nameWithoutExt == lowerResourceName + "_hi" || nameWithoutExt == lowerResourceName + "_high")
                return false;

            if (nameWithoutExt.StartsWith(lowerResourceName + "_") && nameWithoutExt != lowerResourceName + "_hi")
                return true;

            string[] assetMarkers =
            {
                Messages.mvs(), Messages.mvt(), Messages.mvu(), Messages.mvv(), Messages.mvw(), Messages.mvx(),
                Messages.mvy(), Messages.mvz(), Messages.mwa(), Messages.mwb(), Messages.mwc(), Messages.mwd(),
                Messages.mwe(), Messages.mwf(), Messages.mwg(), Messages.mwh(), Messages.mwi(), Messages.mwj()
            };

            // Markers match as substrings of the lowercased name without its extension.
            if (assetMarkers.Any(marker => nameWithoutExt.Contains(marker)))
                return true;

            // By this point the main names have already returned false, so every other .yft is an
            // asset. Only a .ytd with neither the prefix nor a marker reaches the final false.
            if (ext == ".yft" && nameWithoutExt != lowerResourceName && nameWithoutExt != lowerResourceName + "_hi")
                return true;

            return false;
        }

        /// <summary>
        /// Writes a comment header with a local timestamp, fx_version and game, then fixed Messages
        /// lines. Next come one data_file line per recognized data file name present, and finally a
        /// map section when maps exist.
        /// </summary>
        private string GenerateDynamicFxManifest(FiveMConversionResult result)
        {
            var manifest = new StringBuilder();
            manifest.AppendLine(Messages.msf());
            manifest.AppendLine("-- Generated by GTA5NM: FiveM Native Converter");
            manifest.AppendLine($"-- Resource Name: {result.ResourceName}");
            manifest.AppendLine($"-- Detected Mod Category: {result.ModType}");
            manifest.AppendLine($"-- Generated On: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            manifest.AppendLine(Messages.msf());
            manifest.AppendLine();
            manifest.AppendLine("fx_version 'cerulean'");
            manifest.AppendLine("game 'gta5'");
            manifest.AppendLine();
            manifest.AppendLine(Messages.msn());
            manifest.AppendLine(Messages.mso() + result.ModType + Messages.msp());
            manifest.AppendLine(Messages.msq());
            manifest.AppendLine();
            manifest.AppendLine(Messages.msr());
            manifest.AppendLine(Messages.mss());
            manifest.AppendLine(Messages.mst());
            manifest.AppendLine(Messages.msu());
            manifest.AppendLine();

            // Names are lowercased into a set, so duplicates collapse and each data_file line is
            // written at most once.
            HashSet<string> dataFileNames = result.DataFiles.Select(f => Path.GetFileName(f.RelativePath).ToLowerInvariant()).ToHashSet();

            if (dataFileNames.Contains("carvariations.xml"))
                manifest.AppendLine("data_file 'VEHICLE_VARIATION_FILE' 'data/carvariations.xml'");
            if (dataFileNames.Contains("vehicles.meta"))
                manifest.AppendLine(Messages.msw());
            if (dataFileNames.Contains("carcols.meta"))
                manifest.AppendLine("data_file 'VEHICLE_SHOP_FILE' 'data/carcols.meta'");
            if (dataFileNames.Contains("vehiclelayouts.meta"))
                manifest.AppendLine("data_file 'VEHICLE_LAYOUTS_FILE' 'data/vehiclelayouts.meta'");
            if (dataFileNames.Contains("handling.meta"))
                manifest.AppendLine("data_file 'HANDLING_FILE' 'data/handling.meta'");
            if (dataFileNames.Contains("handling.xml"))
                manifest.AppendLine("data_file 'HANDLING_FILE' 'data/handling.xml'");
            if (dataFileNames.Contains("vehicle_names.meta"))
                manifest.AppendLine("data_file 'VEHICLE_NAMES_FILE' 'data/vehicle_names.meta'");
            if (dataFileNames.Contains("vehiclemetadata.meta"))
                manifest.AppendLine("data_file 'VEHICLE_METADATA_FILE' 'data/vehiclemetadata.meta'");
            if (dataFileNames.Contains("strings.gxt2"))
                manifest.AppendLine(Messages.mte());
            if (dataFileNames.Contains("dlctext.meta"))
                manifest.AppendLine(Messages.mtf());
            if (dataFileNames.Contains(Messages.lwr()))
                manifest.AppendLine(Messages.mtg());

            // MapsCount already covers .ymap, .ytyp and .ybn files. The section registers all data
            // .meta files by wildcard and adds one DLC_ITYP_REQUEST line per .ytyp in stream.
            if (result.MapsCount > 0 || result.StreamFiles.Any(f => f.RelativePath.EndsWith(".ymap", StringComparison.OrdinalIgnoreCase)))
            {
                manifest.AppendLine();
                manifest.AppendLine("data_file 'DLC_SETTINGS_FILE' 'data/*.meta'");
                foreach (var file in result.StreamFiles.Where(f => f.RelativePath.EndsWith(".ytyp", StringComparison.OrdinalIgnoreCase)))
                {
                    string fileName = Path.GetFileName(file.RelativePath);
                    manifest.AppendLine($"data_file 'DLC_ITYP_REQUEST' 'stream/{fileName}'");
                }
            }

            return manifest.ToString();
        }

        /// <summary>
        /// For each .rpf below the directory, opens it with RpfFile, writes every file entry flat
        /// into a sibling "&lt;name&gt;_extracted" folder, then recurses into that folder to handle
        /// archives found inside. Entry-level errors are swallowed, while archive-level errors are
        /// logged as warnings and the loop continues.
        /// </summary>
        private void ExtractNestedRpfs(string directory)
        {
            // The list is taken before anything is extracted, so .rpf files written during this
            // loop are handled by the recursive call, not by this loop.
            var nestedRpfs = Directory.GetFiles(directory, "*.rpf", SearchOption.AllDirectories).ToList();

            foreach (string rpfPath in nestedRpfs)
            {
                try
                {
                    RpfFile rpfFile = new RpfFile(rpfPath, Path.GetFileName(rpfPath));
                    // The empty callbacks discard scan progress and error messages; only
                    // AllEntries is used afterwards.
                    rpfFile.ScanStructure(status => { }, error => { });

                    if (rpfFile.AllEntries != null)
                    {
                        string extractDir = Path.Combine(Path.GetDirectoryName(rpfPath) ?? directory, Path.GetFileNameWithoutExtension(rpfPath) + "_extracted");
                        Directory.CreateDirectory(extractDir);
                        string extractRoot = Path.GetFullPath(extractDir);
                        // The trailing separator makes the prefix check exact. For example, with
                        // the root "C:\t\a_extracted\", the path "C:\t\a_extracted2\f" is
                        // rejected.
                        if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            extractRoot += Path.DirectorySeparatorChar;

                        foreach (var entry in rpfFile.AllEntries)
                        {
                            if (entry is RpfFileEntry fileEntry)
                            {
                                try
                                {
                                    byte[] data = RpfResourceHelpers.ExtractFileOrResource(rpfFile, fileEntry);
                                    // Empty or null entries are skipped. Entries that share a Name
                                    // overwrite each other, because only the name and not the
                                    // archive path is used.
                                    if (data != null && data.Length > 0)
                                    {
                                        string outPath = Path.GetFullPath(Path.Combine(extractDir, fileEntry.Name));
                                        // An entry whose resolved path falls outside the
                                        // extraction folder is not written.
                                        if (!outPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                                            continue;
                                        File.WriteAllBytes(outPath, data);
                                    }
                                }
                                catch { }
                            }
                        }

                        // Recurse into extracted directories in case of additional nesting (e.g. nested folders)
                        ExtractNestedRpfs(extractDir);
                    }
                }
                catch (Exception ex)
                {
                    _logService.LogWarning($"Warning: Could not dynamically extract nested RPF '{Path.GetFileName(rpfPath)}': {ex.Message}");
                }
            }
        }
    }
}
