/*
 * Packages a game's mod setup into a zip archive and restores it on another install.
 * SaveModProfileAsync stages the profile as JSON, copies of the listed DLC folders and the
 * top-level script files in a fresh temp folder, zips that folder and then deletes it.
 * LoadModProfileAsync extracts an archive into its own temp folder and reads profile.json if
 * present. It then optionally reinstalls core mods, hands each DLC folder to the DLC service,
 * copies the scripts into the game's scripts folder and records a history entry. Exceptions raised
 * during the main work of either method are logged and turned into a false result. The archive
 * layout written by export (profile.json, DLC_Packages, Scripts) is exactly what import looks for.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using App.Notifications;
 
namespace Bindings
{
    /// <summary>
    /// Service responsible for exporting configured mods, DLCs, and core files as
    /// shareable profile presets and importing them on other machines.
    /// </summary>
    public class PresetInstaller : IModProfileService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Used only on import, and only when the loaded profile has IncludesCoreMods set.
        /// </summary>
        private readonly ICoreModService _coreModService;
        private readonly IDlcListService _dlcListService;
        private readonly IModHistoryStore _historyStore;
        /// <summary>
        /// Installs each DLC folder found in an imported archive.
        /// </summary>
        private readonly IDlcService _dlcService;

        public PresetInstaller(ILogger logger, ICoreModService coreModService, IDlcListService dlcListService, IModHistoryStore historyStore, IDlcService dlcService)
        {
            _logger = logger;
            _coreModService = coreModService;
            _dlcListService = dlcListService;
            _historyStore = historyStore;
            _dlcService = dlcService;
        }

        /// <summary>
        /// Exports a ModProfile with its DLCs and script files to an archive.
        /// </summary>
        /// <param name="gameInfo">The game installation info</param>
        /// <param name="outputArchivePath">Path to save the resulting archive</param>
        /// <param name="profile">The profile to export</param>
        /// <returns>True if export succeeded, false otherwise</returns>
        public async Task<bool> SaveModProfileAsync(GameInstallInfo gameInfo, string outputArchivePath, ModProfile profile)
        {
            _logger.LogInfo($"Generating mod profile package: {profile.Name}");
            // The file copying and zipping are synchronous, so they run on a thread-pool thread;
            // the lambda's bool becomes the task's result.
            return await Task.Run(() =>
            {
                // The GUID suffix gives every export its own staging folder, so two exports
                // running at once cannot mix their files.
                string tempExportDir = Path.Combine(Path.GetTempPath(), "Nexus_ExportProfile_" + Guid.NewGuid());
                try
                {
                    Directory.CreateDirectory(tempExportDir);
                    
                    // 1. Write profile manifest
                    string manifestContent = JsonConvert.SerializeObject(profile, Formatting.Indented);
                    // The name profile.json at the archive root must match the name
                    // LoadModProfileAsync reads, or imports fall back to a default profile.
                    File.WriteAllText(Path.Combine(tempExportDir, "profile.json"), manifestContent, Encoding.UTF8);

                    // 2. Package the DLCs into a 'DLC_Packages' subdirectory
                    string dlcStorageDir = Path.Combine(tempExportDir, "DLC_Packages");
                    Directory.CreateDirectory(dlcStorageDir);
                    
                    // A listed DLC with no folder under DlcPacksPath is skipped without an error.
                    // For example, with IncludedDlcs of "cars" and "missing", where only cars
                    // exists, the package holds DLC_Packages/cars alone.
                    foreach (string dlcName in profile.IncludedDlcs)
                    {
                        string sourceDlcPath = Path.Combine(gameInfo.DlcPacksPath, dlcName);
                        if (Directory.Exists(sourceDlcPath))
                        {
                            string targetDlcPath = Path.Combine(dlcStorageDir, dlcName);
                            Directory.CreateDirectory(targetDlcPath);
                            
                            // Copy directory contents recursively
                            foreach (string sourceFile in Directory.GetFiles(sourceDlcPath, "*", SearchOption.AllDirectories))
                            {
                                // Keeping the path relative to the DLC folder preserves nesting,
                                // so dlcpacks/cars/data/x.meta becomes
                                // DLC_Packages/cars/data/x.meta.
                                string relativePath = Path.GetRelativePath(sourceDlcPath, sourceFile);
                                string targetFile = Path.Combine(targetDlcPath, relativePath);
                                string? targetDir = Path.GetDirectoryName(targetFile);
                                // File.Copy does not create parent folders, so nested subfolders
                                // must exist before each copy.
                                if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
                                {
                                    Directory.CreateDirectory(targetDir);
                                }
                                File.Copy(sourceFile, targetFile, true);
                            }
                            _logger.LogInfo($"Included DLC '{dlcName}' in preset package.");
                        }
                    }

                    // 3. Package script files into a 'Scripts' subdirectory
                    string coreStorageDir = Path.Combine(tempExportDir, "Scripts");
                    // The Scripts folder is staged even when the game has no scripts folder.
                    Directory.CreateDirectory(coreStorageDir);
                    
                    if (Directory.Exists(gameInfo.ScriptsPath))
                    {
                        // Only files directly inside ScriptsPath are exported; its subfolders and
                        // their contents are not.
                        foreach (string file in Directory.GetFiles(gameInfo.ScriptsPath))
                        {
                            string targetPath = Path.Combine(coreStorageDir, Path.GetFileName(file));
                            File.Copy(file, targetPath, true);
                        }
                    }

                    // 4. Zip the entire directory
                    if (File.Exists(outputArchivePath))
                    {
                        // ZipFile.CreateFromDirectory throws if the target file already exists, so
                        // an earlier archive at the same path is removed first.
                        File.Delete(outputArchivePath);
                    }
                    
                    // Passing false for includeBaseDirectory puts profile.json, DLC_Packages and
                    // Scripts at the archive root, which is where import looks for them.
                    ZipFile.CreateFromDirectory(tempExportDir, outputArchivePath, CompressionLevel.Optimal, false);
                    _logger.LogSuccess($"Mod profile archive exported to: {outputArchivePath}");
                    
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Failed to export profile archive: {ex.Message}", ex);
                    return false;
                }
                finally
                {
                    // Cleanup errors are swallowed so that a locked temp file cannot replace the
                    // result already chosen or throw out of the finally block.
                    try
                    {
                        if (Directory.Exists(tempExportDir))
                        {
                            Directory.Delete(tempExportDir, true);
                        }
                    }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Imports a mod profile preset from an archive file, extracting DLCs, core mods, and script files.
        /// </summary>
        /// <param name="gameInfo">The game installation info</param>
        /// <param name="inputArchivePath">Path to the preset archive</param>
        /// <returns>True if import succeeded, false otherwise</returns>
        public async Task<bool> LoadModProfileAsync(GameInstallInfo gameInfo, string inputArchivePath)
        {
            _logger.LogInfo($"Importing mod preset package: {Path.GetFileName(inputArchivePath)}");

            // This check runs before any temp folder is created, so a missing archive leaves
            // nothing to clean up.
            if (!File.Exists(inputArchivePath))
            {
                _logger.LogError($"Preset archive not found: {inputArchivePath}", null);
                return false;
            }

            string tempExtractDir = Path.Combine(Path.GetTempPath(), "Nexus_ImportProfile_" + Guid.NewGuid());
            try
            {
                Directory.CreateDirectory(tempExtractDir);
                
                // Extract archive
                ArchiveExtractor.ExtractArchive(inputArchivePath, tempExtractDir);

                // 1. Read the profile.json
                string jsonPath = Path.Combine(tempExtractDir, "profile.json");
                // This default profile is used when profile.json is missing or deserializes to
                // null; its name comes from the archive, so MyPreset.zip gives "MyPreset".
                ModProfile loadedProfile = new ModProfile { Name = Path.GetFileNameWithoutExtension(inputArchivePath) };
                
                if (File.Exists(jsonPath))
                {
                    string jsonContent = await File.ReadAllTextAsync(jsonPath, Encoding.UTF8);
                    // The ?? keeps the default profile when the JSON text is the literal null.
                    loadedProfile = JsonConvert.DeserializeObject<ModProfile>(jsonContent) ?? loadedProfile;
                }
                
                _logger.LogInfo($"Found preset profile '{loadedProfile.Name}' by '{loadedProfile.Author}'");

                // 2. Install Core Files first
                if (loadedProfile.IncludesCoreMods)
                {
                    // All core mods the service loads for this game are installed, not a list
                    // stored in the profile. This runs before the DLC and script steps.
                    var allCoreMods = await _coreModService.LoadCoreModsAsync(gameInfo);
                    await _coreModService.InstallCoreModsAsync(gameInfo, allCoreMods);
                }

                // 3. Install Configured DLC Folders
                string dlcExtractedDir = Path.Combine(tempExtractDir, "DLC_Packages");
                if (Directory.Exists(dlcExtractedDir))
                {
                    // Each immediate subfolder is treated as one DLC, and the folder's name is
                    // passed on as the DLC name.
                    foreach (string dlcFolder in Directory.GetDirectories(dlcExtractedDir))
                    {
                        string dlcName = Path.GetFileName(dlcFolder);
                        await _dlcService.InstallFolderAsync(gameInfo, dlcFolder, dlcName);
                    }
                }

                // 4. Install Scripts/Mods
                string scriptsExtractedDir = Path.Combine(tempExtractDir, "Scripts");
                if (Directory.Exists(scriptsExtractedDir))
                {
                    if (!Directory.Exists(gameInfo.ScriptsPath))
                    {
                        // The target scripts folder may not exist on a fresh install, and
                        // File.Copy below would fail without it.
                        Directory.CreateDirectory(gameInfo.ScriptsPath);
                    }
                    foreach (string file in Directory.GetFiles(scriptsExtractedDir))
                    {
                        string destFile = Path.Combine(gameInfo.ScriptsPath, Path.GetFileName(file));
                        // Overwriting replaces any existing script of the same name with the
                        // archived copy.
                        File.Copy(file, destFile, true);
                        _logger.LogInfo($"Restored mod script: {Path.GetFileName(file)}");
                    }
                }

                // 5. Update Mod History
                var historyItem = new ModHistoryItem
                {
                    ModName = "Preset: " + loadedProfile.Name,
                    Author = loadedProfile.Author,
                    ModType = GTA5ModInstaller.Models.Enums.ModType.PresetPackage,
                    InstalledAt = DateTime.UtcNow,
                    ExtraNotes = loadedProfile.Description
                };

                // A history entry is written only after every earlier step succeeded; an exception
                // in any step skips it. The entry is stored against the game path.
                await _historyStore.RecordHistoryAsync(gameInfo.GamePath, historyItem);
                _logger.LogSuccess($"Preset profile '{loadedProfile.Name}' successfully imported.");

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to import preset archive: {ex.Message}", ex);
                return false;
            }
            finally
            {
                // Same cleanup as in export: the extraction folder is removed whether the import
                // succeeded or failed, and errors while deleting are ignored.
                try
                {
                    if (Directory.Exists(tempExtractDir))
                    {
                        Directory.Delete(tempExtractDir, true);
                    }
                }
                catch { }
            }
        }
    }
}
