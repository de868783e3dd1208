/*
 * Finds installed copies of the game and turns each one into a GameInstallInfo carrying path,
 * platform, chosen executable and version data. FindInstallationsAsync runs several searches in a
 * fixed order: a saved path file, launcher registry keys, Steam library files, Epic manifests, and
 * fixed-drive guesses. Every search feeds candidate folders into TryRegisterFullGameFolder, which
 * calls GetInstallInfoForPlatform once per executable found. A single case-insensitive set of keys
 * shared across all searches keeps a folder and executable pair from being added twice. The
 * finished list is cached, reordered so the saved choice comes first, and its first entry becomes
 * SelectedInstall.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using App.Notifications;
using GTA5ModInstaller;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.Services;

namespace Bindings
{
    /// <summary>
    /// Comprehensive detection for Steam, Epic Games, Rockstar Games versions
    /// </summary>
    public class InstallScanner : IGameLocator
    {
        /// <summary>
        /// Receives progress and error messages from every scan step.
        /// </summary>
        private readonly ILogger _logService;
        /// <summary>
        /// Full path of the file holding the last saved game folder. It is read twice: once as the
        /// first search and once to reorder results.
        /// </summary>
        private readonly string _savedPathFile;
        /// <summary>
        /// Full path of the file holding the saved executable name, used only when reordering
        /// results.
        /// </summary>
        private readonly string _savedExeFile;
        /// <summary>
        /// Holds the last scan result. It is reused only when it is non-empty and no refresh is
        /// forced, so an empty result triggers a rescan on every call.
        /// </summary>
        private List<GameInstallInfo>? _cachedDetectedInstalls;
        /// <summary>
        /// Backing field for SelectedInstall. A scan sets it only when something is found, so an
        /// empty scan leaves the earlier selection in place.
        /// </summary>
        private GameInstallInfo? _selectedGame;

        public GameInstallInfo? SelectedInstall
        {
            get => _selectedGame;
            set => _selectedGame = value;
        }

        public InstallScanner(ILogger logService)
        {
            _logService = logService;
            // Both saved files are resolved against the application's base directory, so the
            // result does not depend on the process working directory.
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;
            _savedPathFile = Path.Combine(rootDir, AppConstants.Files.SavedPath);
            _savedExeFile = Path.Combine(rootDir, AppConstants.Files.SavedExe);
        }

        /// <summary>
        /// Advanced game detection with comprehensive multi-platform search
        /// </summary>
        public async Task<List<GameInstallInfo>> FindInstallationsAsync(bool forceRefresh = false)
        {
            // Check in-memory cache first for instant startup
            if (!forceRefresh && _cachedDetectedInstalls != null && _cachedDetectedInstalls.Count > 0)
            {
                // The cached list instance itself is returned, so callers share it with later
                // cached calls, and SelectedInstall is not re-set on this path.
                return _cachedDetectedInstalls;
            }

            _logService.LogInfo(AppConstants.Messages.StartingFullScan);

            var detectedInstalls = new List<GameInstallInfo>();
            // Keys are folder plus executable tags such as "path|play". Sharing one set across
            // every search lets a folder found by both the registry and the drive scan appear
            // once, keeping the platform of the search that found it first.
            var scannedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Run the heavy I/O search on a background thread to prevent UI stuttering
            await Task.Run(() =>
            {
                // Method 1: Scan from saved absolute path (Fastest & Most Reliable)
                if (File.Exists(_savedPathFile))
                {
                    // Any read failure here is swallowed so the remaining searches still run.
                    try
                    {
                        var savedPath = File.ReadAllText(_savedPathFile).Trim();
                        if (!string.IsNullOrEmpty(savedPath) && Directory.Exists(savedPath))
                        {
                        // Platform is passed as Unknown so GetInstallInfoForPlatform infers it
                        // from marker files in the folder.
                        TryRegisterFullGameFolder(detectedInstalls, scannedPaths, savedPath, GamePlatform.Unknown);
                            _logService.LogSuccess($"Priority: Checked saved path: {savedPath}");
                    }
                }
                catch { }
            }

            // Method 2: Check Steam registry install paths
            try
            {
                foreach (var regPath in new[] { AppConstants.Registry.SteamHostx64, AppConstants.Registry.SteamHosx32 })
                {
                    // LocalMachine is tried first, and CurrentUser is tried only when that key is
                    // absent; the using block disposes whichever key was opened.
                    using (var key = Registry.LocalMachine.OpenSubKey(regPath) ?? Registry.CurrentUser.OpenSubKey(regPath))
                    {
                        if (key != null)
                        {
                            // A missing value gives null, and a missing or empty value is skipped
                            // by the check below.
                            var installPath = key.GetValue(AppConstants.Registry.InstallPathValue)?.ToString();
                            if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
                            {
                                TryRegisterFullGameFolder(detectedInstalls, scannedPaths, installPath, GamePlatform.Steam);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) 
            { 
                _logService.LogError($"Error in Steam registry detection: {ex.Message}");
            }

            // Method 3: Native Steam Library Discovery (libraryfolders.vdf)
            try
            {
                var steamLibs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Only ready fixed drives are considered, so removable, network and not-ready
                // drives are never touched.
                var drives = DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed);

                foreach (var drive in drives)
                {
                    var root = drive.RootDirectory.FullName;
                    // Standard locations
                    steamLibs.Add(Path.Combine(root, "Program Files", "Steam"));
                    steamLibs.Add(Path.Combine(root, "Program Files", "Steam", "steamapps", "libraryfolders.vdf"));
                    steamLibs.Add(Path.Combine(root, "Program Files (x86)", "Steam", "steamapps", "libraryfolders.vdf"));
                }

                var scannedVdfPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var vdfPath in steamLibs)
                {
                    // File.Exists drops candidates that are not existing files, and Add returning
                    // false skips a path already parsed.
                    if (File.Exists(vdfPath) && scannedVdfPaths.Add(vdfPath))
                    {
                        try
                        {
                            var lines = File.ReadAllLines(vdfPath);
                            foreach (var line in lines)
                            {
                                // Match "path" " C:\\Library\\SteamLibrary" format
                                var match = Regex.Match(line, AppConstants.Regex.SteamLib);
                                if (match.Success)
                                {
                                    // Doubled backslashes from the file text are collapsed, e.g. a
                                    // captured D:\\SteamLibrary becomes D:\SteamLibrary before the
                                    // common game folder is appended.
                                    var libPath = match.Groups[1].Value.Replace(@"\\", @"\");
                                    var gtaPath = Path.Combine(libPath, "steamapps", "common", "Grand Theft Auto V");
                                    if (Directory.Exists(gtaPath))
                                    {
                                        // Verify it has GTA V files
                                            var subDirs = Directory.GetDirectories(gtaPath);

                                            // The subfolders of the game folder are registered
                                            // here, not the game folder itself. A subfolder
                                            // qualifies by a version-style name or by holding
                                            // either executable.
                                            foreach (var dir in subDirs)
                                            {
                                                var folderName = Path.GetFileName(dir);
                                                // Look for version folders or direct folders in common
                                                if (folderName.Contains(AppConstants.ExecutableDetection.GtaVersionPrefix, StringComparison.OrdinalIgnoreCase) ||
                                                    folderName.Contains(AppConstants.ExecutableDetection.GtaVersionPrefix.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) ||
                                                    File.Exists(Path.Combine(dir, AppConstants.Files.GTA5Exe)) ||
                                                    File.Exists(Path.Combine(dir, AppConstants.Files.PlayGTAV)))
                                                {
                                                    // The shared scannedPaths set stops this from
                                                    // duplicating an entry already added by the registry
                                                    // search.
                                                    TryRegisterFullGameFolder(detectedInstalls, scannedPaths, dir, GamePlatform.Steam);
                                                }
                                            }
                                    }
                                }
                            }
                        }
                        catch 
                        {
                            // Failed to read/parse this vdf, continue to next
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An outer failure, such as drive enumeration throwing, ends only this search; the
                // later searches still run.
                _logService.LogError(AppConstants.Messages.ErrorInScanner + ex.Message);
            }

            // Method 4: Epic Games Manifests
            try
            {
                // CommonApplicationData is the machine-wide data folder, so per-user launcher data
                // is not searched.
                var epicManifestsPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    AppConstants.Paths.EpicFolderName,
                    AppConstants.Paths.EpicLauncherFolderName,
                    AppConstants.Paths.ItemManifestsSub
                );

                if (Directory.Exists(epicManifestsPath))
                {
                    // Each manifest is parsed inside its own try, so one unreadable or malformed
                    // file does not stop the rest.
                    foreach (var file in Directory.GetFiles(epicManifestsPath, AppConstants.Files.ManifestWildcard))
                    {
                        try
                        {
                            var content = File.ReadAllText(file);
                            var json = Newtonsoft.Json.Linq.JObject.Parse(content);
                            // Missing JSON fields become empty strings, so the name test and
                            // Directory.Exists simply fail instead of throwing.
                            var appName = json[AppConstants.Json.EpicAppField]?.ToString() ?? "";
                            var installLocation = json[AppConstants.Json.InstallLoc]?.ToString() ?? "";

                            if (appName.Contains(AppConstants.Detection.AppNameV, StringComparison.OrdinalIgnoreCase) || 
                                appName.Contains(AppConstants.Detection.AppNameVGame, StringComparison.OrdinalIgnoreCase))
                            {
                                if (Directory.Exists(installLocation))
                                {
                                    TryRegisterFullGameFolder(detectedInstalls, scannedPaths, installLocation, GamePlatform.EpicGames);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Error in Epic Games manifest scanning: {ex.Message}");
            }

            // Method 5: Rockstar Games Launcher
            try
            {
                // Three registry locations are checked in turn, each with the same
                // LocalMachine-then-CurrentUser fallback used for Steam.
                foreach (var regPath in new[] { AppConstants.Registry.RockstarLmHosx64, AppConstants.Registry.RockstarLmHosx32, AppConstants.Registry.RockstarUserHosx32 })
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(regPath) ?? Registry.CurrentUser.OpenSubKey(regPath))
                    {
                        if (key != null)
                        {
                            // This reads a different value name than the Steam search.
                            var installPath = key.GetValue(AppConstants.Registry.InstallFolderGTAV)?.ToString();
                            if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
                            {
                                TryRegisterFullGameFolder(detectedInstalls, scannedPaths, installPath, GamePlatform.RockstarGames);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.LogError($"Error in Rockstar Games registry detection: {ex.Message}");
            }

                // Method 6: Brute-Force Hardcore Drive Scanner (Rapid Game Sub-Folder Scan)
                try
                {
                    // Builds a list of parent folders per fixed drive; only their immediate
                    // subfolders are tested below.
                    var drives = DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed);
                    var scanPaths = new List<string>();

                    foreach (var drive in drives)
                    {
                        var rootDir = drive.RootDirectory.FullName;
                        scanPaths.Add(Path.Combine(rootDir, "Steam", "steamapps", "common", "Grand Theft Auto V"));
                        scanPaths.Add(Path.Combine(rootDir, "SteamLibrary", "steamapps", "common", "Grand Theft Auto V"));
                        // Adding the drive root itself means every top-level folder on each fixed
                        // drive is tested as a possible game folder.
                        scanPaths.Add(rootDir);
                        scanPaths.Add(Path.Combine(rootDir, "Grand Theft Auto V"));
                        scanPaths.Add(Path.Combine(rootDir, "GTAV"));
                        scanPaths.Add(Path.Combine(rootDir, "Games", "Grand Theft Auto V"));
                        scanPaths.Add(Path.Combine(rootDir, "Epic Games", "GrandTheftAutoV"));
                        scanPaths.Add(Path.Combine(rootDir, "RockstarGames", "GrandTheftAutoV"));
                        scanPaths.Add(Path.Combine(rootDir, "Program Files", "Rockstar Games", "GrandTheftAutoV"));
                        scanPaths.Add(Path.Combine(rootDir, "Program Files (x86)", "Rockstar Games", "GrandTheftAutoV"));
                    }

                    foreach (var scanPath in scanPaths)
                    {
                        if (Directory.Exists(scanPath))
                        {
                            try
                            {
                                // Only one level below each candidate is listed, so games nested
                                // deeper are not found here.
                                var subDirs = Directory.GetDirectories(scanPath);

                                foreach (var gameFolder in subDirs)
                                {
                                    // A folder passes on a name match or on containing either
                                    // executable; TryRegisterFullGameFolder still requires an
                                    // executable before anything is added.
                                    var folderName = Path.GetFileName(gameFolder);
                                    // Accept version folders, OR direct executable containers, OR Repack game folders
                                    if (folderName.Contains(AppConstants.ExecutableDetection.VersionPrefix, StringComparison.OrdinalIgnoreCase) || 
                                        folderName.Contains(AppConstants.Detection.CrackOrCustomGame, StringComparison.OrdinalIgnoreCase) ||
                                        File.Exists(Path.Combine(gameFolder, AppConstants.Files.GTA5Exe)) ||
                                        File.Exists(Path.Combine(gameFolder, AppConstants.Files.PlayGTAV)))
                                    {
                                        // Unknown platform lets marker files decide, and folders
                                        // already registered by earlier searches are skipped by
                                        // their keys.
                                        TryRegisterFullGameFolder(detectedInstalls, scannedPaths, gameFolder, GamePlatform.Unknown);
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failure here still lets the reordering and caching steps below run on
                    // whatever was already found.
                    _logService.LogError(AppConstants.Messages.ErrorInBruteScanner + ex.Message);
                }
            });

            // Prioritize Saved Path if exists (UI display order)
            if (File.Exists(_savedPathFile))
            {
                try
                {
                    // Reorders only; a saved path that was not detected is not added here.
                    var savedPath = File.ReadAllText(_savedPathFile).Trim();
                    var savedExeName = File.Exists(_savedExeFile) ? File.ReadAllText(_savedExeFile).Trim() : string.Empty;
                    // An entry matches when its path equals the saved path ignoring case and, if a
                    // saved executable name exists, its SelectedExeName matches it too. With no
                    // saved name, the first entry for that path wins.
                    var savedMatchIdx = detectedInstalls.FindIndex(g => 
                        string.Equals(g.GamePath, savedPath, StringComparison.OrdinalIgnoreCase) && 
                        (string.IsNullOrEmpty(savedExeName) || string.Equals(g.SelectedExeName, savedExeName, StringComparison.OrdinalIgnoreCase)));
                    // A result of -1 (no match) or 0 (already first) leaves the order alone. For
                    // example, a saved folder holding both executables is registered play first
                    // then gta5, so a saved GTA5 name matches index 1 and is moved to the front.
                    if (savedMatchIdx > 0)
                    {
                        var savedMatch = detectedInstalls[savedMatchIdx];
                        detectedInstalls.RemoveAt(savedMatchIdx);
                        detectedInstalls.Insert(0, savedMatch);
                    }
                }
                catch { }
            }

            if (detectedInstalls.Count > 0)
            {
                // The first entry becomes the selection, which is why the saved match is moved to
                // index 0 just before this.
                SelectedInstall = detectedInstalls[0];
                _logService.LogSuccess($"Deep scan completed. Found {detectedInstalls.Count} installations.");
            }
            else
            {
                _logService.LogError(AppConstants.Messages.GameNotDetectedInScan);
            }

            // Empty results are stored too, but the cache check at the top ignores an empty list.
            _cachedDetectedInstalls = detectedInstalls;
            return detectedInstalls;
        }

        /// <summary>
        /// Registers each executable found in a game folder as its own installation
        /// </summary>
        private void TryRegisterFullGameFolder(List<GameInstallInfo> detectedInstalls, HashSet<string> scannedPaths, string folderPath, GamePlatform platform = GamePlatform.Unknown)
        {
            // Missing or blank folders are skipped silently.
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath)) return;

            // Trailing backslashes are removed so "D:\Game\" and "D:\Game" produce the same dedup
            // keys.
            var cleanPath = folderPath.TrimEnd('\\');
            var hasGta5Exe = File.Exists(Path.Combine(cleanPath, AppConstants.Files.GTA5Exe));

            // PlayGTAV is checked first, so a folder holding both executables contributes two
            // entries with the PlayGTAV one ahead.
            if (File.Exists(Path.Combine(cleanPath, AppConstants.Files.PlayGTAV)))
            {
                // The "|play" and "|gta5" suffixes let one folder be registered once per
                // executable while still blocking repeats of either.
                var playKey = cleanPath + "|play";
                if (scannedPaths.Add(playKey))
                {
                    var playInfo = GetInstallInfoForPlatform(cleanPath, platform, AppConstants.Files.PlayGTAV);
                    // A null result drops the candidate, but its key stays in the set, so it is
                    // not retried in this scan.
                    if (playInfo != null)
                    {
                        detectedInstalls.Add(playInfo);
                        _logService.LogSuccess($"Found PlayGTAV install: {playInfo.GamePath} (v{playInfo.ProductVersion})");
                    }
                }
            }

            if (hasGta5Exe)
            {
                var gtaKey = cleanPath + "|gta5";
                if (scannedPaths.Add(gtaKey))
                {
                    var gtaInfo = GetInstallInfoForPlatform(cleanPath, platform, AppConstants.Files.GTA5Exe);
                    if (gtaInfo != null)
                    {
                        detectedInstalls.Add(gtaInfo);
                        _logService.LogSuccess($"Found GTA5 install: {gtaInfo.GamePath} (v{gtaInfo.ProductVersion})");
                    }
                }
            }
        }

        /// <summary>
        /// Scan a specific directory for the game with enhanced metadata extraction
        /// </summary>
        public GameInstallInfo? GetInstallInfo(string path)
        {
            // No executable hint is given, so the executable is chosen by what exists in the
            // folder.
            return GetInstallInfoForPlatform(path, GamePlatform.Unknown);
        }

        public GameInstallInfo? GetInstallInfoForPlatform(string directoryPath, GamePlatform platform, string? exeNameHint = null)
        {
            // Accepts either a folder or a full path to one of the two executables; blank input
            // returns null.
            if (string.IsNullOrWhiteSpace(directoryPath)) return null;
            var cleanPath = directoryPath.Trim();
            var desiredExeName = exeNameHint;

            // A file path to a recognised executable is turned into its folder, and the file name
            // becomes the executable choice. Any other file path falls through and fails the
            // directory check.
            if (File.Exists(cleanPath))
            {
                var fileName = Path.GetFileName(cleanPath);
                if (fileName.Equals(AppConstants.Files.GTA5Exe, StringComparison.OrdinalIgnoreCase) || fileName.Equals(AppConstants.Files.PlayGTAV, StringComparison.OrdinalIgnoreCase))
                {
                    desiredExeName = fileName;
                    cleanPath = Path.GetDirectoryName(cleanPath) ?? cleanPath;
                }
            }

            // Anything that is not an existing directory at this point yields null.
            if (!Directory.Exists(cleanPath)) return null;

            // Check if key executables exist
            var exePath = Path.Combine(cleanPath, AppConstants.Files.GTA5Exe);
            // With a PlayGTAV hint, exePath switches to that file only if it exists; otherwise it
            // stays pointed at GTA5Exe.
            if (desiredExeName != null && desiredExeName.Equals(AppConstants.Files.PlayGTAV, StringComparison.OrdinalIgnoreCase))
            {
                var playExePath = Path.Combine(cleanPath, AppConstants.Files.PlayGTAV);
                if (File.Exists(playExePath)) exePath = playExePath;
            }
            else if (!File.Exists(exePath))
            {
                // Without a PlayGTAV hint and with GTA5Exe missing, PlayGTAV is used if present,
                // and a folder with neither executable returns null.
                var playExePath = Path.Combine(cleanPath, AppConstants.Files.PlayGTAV);
                if (File.Exists(playExePath))
                {
                    exePath = playExePath;
                    desiredExeName = AppConstants.Files.PlayGTAV;
                }
                else
                {
                    return null;
                }
            }

            // When no executable name was settled above, SelectedExeName becomes PlayGTAV whenever
            // that file exists, otherwise GTA5Exe. For example, GetInstallInfo on a folder with
            // both gets PlayGTAV as its name while exePath stays at GTA5Exe.
            var info = new GameInstallInfo
            {
                GamePath = cleanPath,
                Platform = platform,
                SelectedExeName = desiredExeName ?? (File.Exists(Path.Combine(cleanPath, AppConstants.Files.PlayGTAV)) && !File.Exists(Path.Combine(cleanPath, AppConstants.Files.GTA5Exe)) ? AppConstants.Files.PlayGTAV : (File.Exists(Path.Combine(cleanPath, AppConstants.Files.PlayGTAV)) ? AppConstants.Files.PlayGTAV : AppConstants.Files.GTA5Exe))
            };

            try
            {
                // Version data is read from exePath, and any failure is logged below and leaves
                // the defaults on the returned info.
                var versionInfo = FileVersionInfo.GetVersionInfo(exePath);
                // Falls back from ProductVersion to FileVersion, then to the Unknown constant.
                info.ProductVersion = versionInfo.ProductVersion ?? versionInfo.FileVersion ?? AppConstants.DefaultValues.Unknown;
                
                // Extract Build Number (e.g. b3095 extracted from 1.0.3095.0 or 3095.0.0.0)
                var match = Regex.Match(info.ProductVersion, AppConstants.Regex.Build);
                if (match.Success && int.TryParse(match.Groups[1].Value, out var bld))
                {
                    info.BuildNumber = bld;
                }
                else
                {
                    // When the build pattern does not match, the third part of FileVersion is
                    // used. For example, "1.0.3095.0" splits into four parts and parts[2] "3095"
                    // becomes 3095; fewer than three parts leaves BuildNumber unset.
                    var fileVer = versionInfo.FileVersion ?? AppConstants.DefaultValues.ZeroVersion;
                    var verParts = fileVer.Split('.');
                    if (verParts.Length >= 3 && int.TryParse(verParts[2], out var bld2))
                    {
                        info.BuildNumber = bld2;
                    }
                }

                // Identify specific platform on the fly if unknown
                if (info.Platform == GamePlatform.Unknown)
                {
                    // The checks run in order, so a folder holding both a Steam marker and an Epic
                    // marker is classed as Steam. A folder with no marker at all becomes
                    // CrackOrCustom.
                    if (File.Exists(Path.Combine(cleanPath, AppConstants.Files.SteamApi64)) || File.Exists(Path.Combine(cleanPath, AppConstants.Files.GameOverlayRenderer)))
                    {
                        info.Platform = GamePlatform.Steam;
                    }
                    else if (File.Exists(Path.Combine(cleanPath, AppConstants.Files.EOSSDKWin64Shipping)) || File.Exists(Path.Combine(cleanPath, AppConstants.Files.GDKDll)))
                    {
                        info.Platform = GamePlatform.EpicGames;
                    }
                    else if (File.Exists(Path.Combine(cleanPath, AppConstants.Files.SocialClubDll)))
                    {
                        info.Platform = GamePlatform.RockstarGames;
                    }
                    else
                    {
                        info.Platform = GamePlatform.CrackOrCustom;
                    }
                }
            }
            catch (Exception ex)
            {
                // Because platform inference sits inside the same try, a version read failure also
                // leaves an Unknown platform unresolved.
                _logService.LogError($"{AppConstants.Messages.ErrorReadingVersionInfo} {cleanPath}: {ex.Message}");
            }

            // Info is returned even when version reading failed, so callers get a path and
            // executable name with default version fields.
            return info;
        }
    }
}
