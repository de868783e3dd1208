/*
 * Moves mod content out of a game install folder into an isolation subfolder and later moves it
 * back. CaptureIsolationAsync calls ReadIsolationState, which uses IsGameInstallFolder and
 * FindExecutablePath to locate and parse a list of managed entries. Anything at the install root
 * that is not protected and not in that list is moved aside; if no list could be read, only names
 * from the built-in IsKnownModDirectory and IsKnownModFile sets are moved. RestoreIsolationAsync
 * reverses the layout, and both operations go through MoveDirectory and MoveFile, which retry,
 * fall back to per-file moves or copies, and collect failures in a shared skippedItems list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BindingMetadata;

namespace App.Notifications
{
    /// <summary>
    /// Moves mod content between a game install folder and its isolation folder.
    /// </summary>
    public static class IsolationFiles
    {
        public const string IsolationFolderName = "_Nexus_Mods_Isolated";

        // Directory names that are never moved out of the install folder
        private static readonly HashSet<string> ProtectedDirectories = new(StringComparer.OrdinalIgnoreCase)
        {
            Messages.koq(), Messages.ksp(), Messages.ksq(), Messages.ksr(), Messages.kss(), Messages.kst(), Messages.ksu(), Messages.kpm(), Messages.kpn()
        };

        // File names that are never moved out of the install folder
        private static readonly HashSet<string> ProtectedFiles = new(StringComparer.OrdinalIgnoreCase)
        {
            Messages.ksv(), Messages.kor(), Messages.kos(), Messages.ksw(), Messages.ksx(), Messages.ksy(), Messages.ksz(), Messages.kta(), Messages.ktb(), Messages.ktc(),
            Messages.ktd(), Messages.kte(), Messages.ktf(), Messages.ktg(), Messages.kth(), Messages.kti(), Messages.ktj(), Messages.ktk(), Messages.ktl(), Messages.ktm(),
            Messages.ktn(), Messages.kto(), Messages.ktp(), Messages.ktq()
        };

        /// <summary>
        /// Returns the path to the isolated mods folder inside the given folder.
        /// </summary>
        public static string GetIsolationFolder(string folder)
        {
            // Path.Combine does not check that the folder exists; callers create it or test for it
            // themselves.
            return Path.Combine(folder, Messages.koq());
        }

        /// <summary>
        /// Checks whether the isolation folder of the given directory exists and holds any entries.
        /// </summary>
        /// <param name="folder">The game directory to check.</param>
        /// <returns>True if isolated content exists, false otherwise.</returns>
        public static bool HasIsolatedContent(string folder)
        {
            // A null or blank folder gives false without touching the file system.
            if (string.IsNullOrWhiteSpace(folder)) return false;

            var isolatedPath = GetIsolationFolder(folder);
            // Any() stops at the first entry, so even a large folder costs one enumeration step; a
            // folder that exists but is empty counts as having no isolated content.
            return Directory.Exists(isolatedPath) && Directory.EnumerateFileSystemEntries(isolatedPath).Any();
        }

        /// <summary>
        /// Checks a directory for the presence of known client files or a marker in its path.
        /// </summary>
        /// <param name="folder">The directory path to check.</param>
        /// <returns>True if the directory matches, false otherwise.</returns>
        public static bool IsGameInstallFolder(string folder)
        {
            // A missing folder is rejected here, so the marker test below only ever sees paths of
            // existing directories.
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                return false;

            // Only the folder itself is probed, not its subfolders; one of the three files is
            // enough.
            var hasFiveMExecutable = File.Exists(Path.Combine(folder, Messages.kor())) ||
                                    File.Exists(Path.Combine(folder, Messages.kos())) ||
                                    File.Exists(Path.Combine(folder, Messages.kot()));

            var fivemMarkers = new[] { Messages.kou() };
            // The marker may appear anywhere in the full path, including a parent folder, and
            // matches in any letter case, so a folder passes even without any of the files above.
            var hasFiveMPath = fivemMarkers.Any(marker => folder.Contains(marker, StringComparison.OrdinalIgnoreCase));

            return hasFiveMExecutable || hasFiveMPath;
        }

        /// <summary>
        /// Finds the file listing the managed mod files for a game.
        /// </summary>
        /// <param name="isGameFolder">Selects which set of file names is searched for.</param>
        /// <returns>Full path to the file, or null if not found.</returns>
        public static string? FindExecutablePath(bool isGameFolder)
        {
            // The name order matters: every search directory is tried for the first name before
            // the second name is considered.
            string[] gameFileNames = isGameFolder
                ? [Messages.koz(), Messages.kpa(), Messages.kpb()]
                : [Messages.kov(), Messages.kow(), Messages.kox(), Messages.koy()];

            // Relative entries are resolved against the application base directory; the last four
            // are taken as given, so Path.GetFullPath in the loops below resolves them against the
            // process's current directory if they are relative.
            string[] searchDirs =
            [
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Messages.kpc()),
                AppDomain.CurrentDomain.BaseDirectory,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Messages.kpd(), Messages.kpd(), Messages.kpd(), Messages.kpd(), Messages.kpe(), Messages.kpf(), Messages.kpc()),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Messages.kpd(), Messages.kpd(), Messages.kpd(), Messages.kpc()),
                Messages.kpg(),
                Messages.kph(),
                Messages.kpi(),
                Messages.kpj()
            ];

            // The first existing candidate wins, with name order taking priority over directory
            // order.
            foreach (var fileName in gameFileNames)
            {
                foreach (var dir in searchDirs)
                {
                    try
                    {
                        // Any exception from an invalid path or a file check is swallowed, so one
                        // bad candidate does not stop the search.
                        var filePath = Path.GetFullPath(Path.Combine(dir, fileName));
                        if (File.Exists(filePath))
                            return filePath;
                    }
                    catch { }
                }
            }

            // Since kox is already in the non-game name list, this extra pass can only find
            // something new when isGameFolder is true.
            foreach (var dir in searchDirs)
            {
                try
                {
                    var filePath = Path.GetFullPath(Path.Combine(dir, Messages.kox()));
                    if (File.Exists(filePath))
                        return filePath;
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Parses the managed file list to find the entries, root files, root directories
        /// and mod folder names that belong to managed mods.
        /// </summary>
        public static IsolationState ReadIsolationState(string installRoot, ILogger logger = null)
        {
            // IsLoaded stays false unless the whole file is read and parsed, which tells
            // CaptureIsolationAsync to fall back to the built-in name sets.
            var state = new IsolationState();
            state.IsGameFolder = IsGameInstallFolder(installRoot);
            // IsGameFolder is set before the lookup, so it is reported even when no list file is
            // found.
            var nexusFilePath = FindExecutablePath(state.IsGameFolder);

            // On a missing file the state is returned empty with IsLoaded false, and only a
            // warning is logged.
            if (!string.IsNullOrEmpty(nexusFilePath) && File.Exists(nexusFilePath))
            {
                try
                {
                    state.SourceFileName = Path.GetFileName(nexusFilePath);

                    // The file is read fully before parsing; a read error lands in the catch below
                    // and leaves IsLoaded false, though sets filled by earlier lines would remain.
                    foreach (var line in File.ReadAllLines(nexusFilePath))
                    {
                        var path = line.Trim();
                        // Blank lines and lines beginning with either the kpk or kpl prefix are
                        // not entries. The prefixes are compared after trimming, so leading spaces
                        // do not hide them.
                        if (string.IsNullOrWhiteSpace(path) || path.StartsWith(Messages.kpk()) || path.StartsWith(Messages.kpl()))
                            continue;

                        // Normalize to backslashes for consistency
                        var normalized = path.TrimStart('\\', '/').Replace('/', '\\');
                        // Entries keeps the full normalized relative path; CaptureIsolationAsync
                        // later compares files under the kpm folder against it in the same
                        // backslash form.
                        state.Entries.Add(normalized);

                        // RemoveEmptyEntries collapses doubled separators, so "a\\\\b" still
                        // yields two segments.
                        var segments = normalized.Split('\\', StringSplitOptions.RemoveEmptyEntries);
                        // A one-segment entry could be a file or a folder, so it is added to both
                        // sets and protects a root item of either kind with that name.
                        if (segments.Length == 1)
                        {
                            // Single entry at root level
                            state.RootFiles.Add(segments[0]);
                            state.RootDirectories.Add(segments[0]);
                        }
                        else
                        {
                            // First segment is the top-level folder
                            state.RootDirectories.Add(segments[0]);

                            // For example, an entry made of the kpm, kpn and kpo names followed by
                            // MyMod\file gives five segments, and MyMod is recorded. An entry of
                            // exactly three such segments names no mod folder and adds nothing
                            // here.
                            if (segments.Length >= 4 &&
                                segments[0].Equals(Messages.kpm(), StringComparison.OrdinalIgnoreCase) &&
                                segments[1].Equals(Messages.kpn(), StringComparison.OrdinalIgnoreCase) &&
                                segments[2].Equals(Messages.kpo(), StringComparison.OrdinalIgnoreCase))
                            {
                                // The mod folder is the 4th segment (index 3)
                                state.ModFolderNames.Add(segments[3]);
                            }
                        }
                    }

                    // Set only after every line has been processed, so a partial parse never
                    // counts as loaded.
                    state.IsLoaded = true;

                    // The summary reports the source name, the folder kind, the number of entries
                    // and the number of mod folder names.
                    logger?.LogSuccess($"{Messages.kpp()}{state.SourceFileName}{Messages.kpq()}{(state.IsGameFolder ? Messages.kps() : Messages.kpr())}{Messages.kpt()}{state.Entries.Count}{Messages.kpu()}{state.ModFolderNames.Count}{Messages.kpv()}");
                }
                catch (Exception ex)
                {
                    // Read or parse failures are logged rather than thrown, so capture continues
                    // with IsLoaded false.
                    logger?.LogWarning(Messages.kpw() + nexusFilePath + Messages.kpx() + ex.Message);
                }
            }
            else
            {
                // The warning names the first candidate for the detected folder kind, koz or kov,
                // not every name that was searched.
                logger?.LogWarning(Messages.kpy() + (state.IsGameFolder ? Messages.koz() : Messages.kov()) + Messages.kpz());
            }

            return state;
        }

        /// <summary>
        /// Moves mod content that is not managed from the install folder to <see cref="IsolationFolderName"/>.
        /// </summary>
        public static async Task<(bool, string, int, int)> CaptureIsolationAsync(string installRoot, ILogger logger = null)
        {
            // The blocking file moves and retry sleeps run on a thread-pool thread through
            // Task.Run. The tuple holds success, a message, and the folder and file counts.
            return await Task.Run(() =>
            {
                try
                {
                    // An invalid root returns failure before anything is created.
                    if (string.IsNullOrWhiteSpace(installRoot) || !Directory.Exists(installRoot))
                    {
                        return (false, Messages.lvg(), 0, 0);
                    }

                    // An existing isolation folder is reused, so a second capture merges into it;
                    // MoveFile overwrites files that have the same name.
                    var isolatedFolder = GetIsolationFolder(installRoot);
                    if (!Directory.Exists(isolatedFolder))
                    {
                        Directory.CreateDirectory(isolatedFolder);
                    }

                    var movedFolders = 0;
                    var movedFiles = 0;
                    var skippedItems = new List<string>();
                    // The managed list is read once and drives every pass below.
                    var state = ReadIsolationState(installRoot, logger);

                    // Only top-level folders are checked here; the passes for the mods tree and
                    // the kpm folder run afterwards.
                    foreach (var dir in Directory.GetDirectories(installRoot))
                    {
                        var name = Path.GetFileName(dir);
                        // The checks run in order: protected names always stay, listed names stay
                        // when a list is loaded, and without a list only known mod folders are
                        // moved.
                        if (ProtectedDirectories.Contains(name)) continue;
                        if (state.IsLoaded && state.RootDirectories.Contains(name)) continue;
                        if (!state.IsLoaded && !IsKnownModDirectory(name)) continue;

                        try
                        {
                            var target = Path.Combine(isolatedFolder, name);
                            // MoveDirectory returns false when the source disappeared or its
                            // fallback failed; such a folder is not counted.
                            if (MoveDirectory(dir, target, skippedItems, logger))
                            {
                                movedFolders++;
                                logger?.LogInfo(Messages.lvt() + name + Messages.kwe());
                            }
                        }
                        catch (Exception ex)
                        {
                            logger?.LogWarning(Messages.lvu() + name + Messages.lvv() + ex.Message);
                        }
                    }

                    // Files follow the same three-step filter as folders, using ProtectedFiles,
                    // RootFiles and IsKnownModFile.
                    foreach (var file in Directory.GetFiles(installRoot))
                    {
                        var name = Path.GetFileName(file);
                        if (ProtectedFiles.Contains(name)) continue;
                        if (state.IsLoaded && state.RootFiles.Contains(name)) continue;
                        if (!state.IsLoaded && !IsKnownModFile(name)) continue;

                        try
                        {
                            var target = Path.Combine(isolatedFolder, name);
                            if (MoveFile(file, target, skippedItems, logger))
                            {
                                movedFiles++;
                                logger?.LogInfo(Messages.lvw() + name);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger?.LogWarning(Messages.lvx() + name + Messages.lvv() + ex.Message);
                        }
                    }

                    // This nested mods folder sits inside the protected kpm folder, so it is only
                    // reached by this pass.
                    var modsPath = Path.Combine(installRoot, Messages.kpm(), Messages.kpn(), Messages.kpo());
                    // Requiring at least one listed mod folder name keeps this pass from moving
                    // every mod folder when the list names none.
                    if (Directory.Exists(modsPath) && state.IsLoaded && state.ModFolderNames.Count > 0)
                    {
                        foreach (var modDir in Directory.GetDirectories(modsPath))
                        {
                            var modName = Path.GetFileName(modDir);
                            if (state.ModFolderNames.Contains(modName)) continue;

                            try
                            {
                                // Moved mod folders go to the lvi subfolder, which
                                // RestoreIsolationAsync maps back to the same nested path.
                                var target = Path.Combine(isolatedFolder, Messages.lvi(), modName);
                                if (MoveDirectory(modDir, target, skippedItems, logger))
                                {
                                    movedFolders++;
                                    logger?.LogInfo(Messages.lvy() + modName + Messages.kwe());
                                }
                            }
                            catch (Exception ex)
                            {
                                logger?.LogWarning(Messages.lvz() + modName + Messages.kpx() + ex.Message);
                            }
                        }
                    }

                    // Only files directly in the kpm folder are considered; GetFiles is not
                    // recursive here.
                    var moddataPath = Path.Combine(installRoot, Messages.kpm());
                    if (Directory.Exists(moddataPath) && state.IsLoaded && state.Entries.Count > 0)
                    {
                        foreach (var dataFile in Directory.GetFiles(moddataPath))
                        {
                            // The relative path is converted to backslashes so it matches the
                            // normalized form stored in Entries; for example a file B directly
                            // under kpm becomes the kpm name, a backslash, then B.
                            var relativePath = Path.GetRelativePath(installRoot, dataFile).Replace('/', '\\');
                            if (state.Entries.Contains(relativePath)) continue;

                            try
                            {
                                var fileName = Path.GetFileName(dataFile);
                                // Data files go to the lvk subfolder, which RestoreIsolationAsync
                                // moves back into the kpm folder.
                                var target = Path.Combine(isolatedFolder, Messages.lvk(), fileName);
                                if (MoveFile(dataFile, target, skippedItems, logger))
                                {
                                    movedFiles++;
                                    logger?.LogInfo(Messages.lwa() + fileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger?.LogWarning(Messages.lwb() + Path.GetFileName(dataFile) + Messages.kwr() + ex.Message);
                            }
                        }
                    }

                    // Record what was moved next to the isolated content
                    try
                    {
                        // The record holds a formatted timestamp, the root, a folder-kind label,
                        // the list file name, both counts and the skipped paths.
                        var manifest = new IsolationManifest<string, string, string, string, int, int, List<string>>(
                            DateTime.Now.ToString(Messages.ljz()),
                            installRoot,
                            state.IsGameFolder ? Messages.kou() : Messages.kty(),
                            state.SourceFileName,
                            movedFolders,
                            movedFiles,
                            skippedItems);
                        // Written as indented JSON under the lvn name. Any failure is ignored, so
                        // a missing record does not turn a completed capture into a failure.
                        File.WriteAllText(Path.Combine(isolatedFolder, Messages.lvn()),
                            JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true }));
                    }
                    catch { }

                    // skippedItems can include files that MoveFile copied but could not delete, so
                    // this count is not only of items left behind.
                    if (skippedItems.Count > 0)
                    {
                        logger?.LogWarning($"{Messages.lwc()}{skippedItems.Count}{Messages.lwd()}");
                    }

                    // The counts combine every pass, so mod folders from the nested tree are
                    // included in movedFolders.
                    return (true, $"{Messages.lwe()}{movedFolders}{Messages.lwf()}{movedFiles}{Messages.lwg()}", movedFolders, movedFiles);
                }
                catch (Exception ex)
                {
                    // Any exception that escapes the per-item handlers ends the capture and
                    // reports zero counts, even if some items were already moved.
                    logger?.LogError(Messages.lwh() + ex.Message, ex);
                    return (false, ex.Message, 0, 0);
                }
            });
        }

        /// <summary>
        /// Moves mod content from <see cref="IsolationFolderName"/> back to the install folder.
        /// </summary>
        public static async Task<(bool, string)> RestoreIsolationAsync(string installRoot, ILogger logger = null)
        {
            // Runs on a thread-pool thread and returns success plus a message; no counts are
            // returned.
            return await Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(installRoot) || !Directory.Exists(installRoot))
                        return (false, Messages.lvg());
                    var isolatedFolder = GetIsolationFolder(installRoot);
                    // Without an isolation folder there is nothing to restore, and the lvh message
                    // is returned as a failure.
                    if (!Directory.Exists(isolatedFolder))
                        return (false, Messages.lvh());

                    int restoredFolders = 0;
                    int restoredFiles = 0;
                    var skippedItems = new List<string>();

                    // The lvi and lvk subfolders are handled first because their contents go into
                    // nested targets rather than the install root.
                    var isolatedModsPath = Path.Combine(isolatedFolder, Messages.lvi());
                    if (Directory.Exists(isolatedModsPath))
                    {
                        var targetModsFolder = Path.Combine(installRoot, Messages.kpm(), Messages.kpn(), Messages.kpo());
                        if (!Directory.Exists(targetModsFolder))
                        {
                            Directory.CreateDirectory(targetModsFolder);
                        }
                        // The target mods folder is created above, so a restore works even if the
                        // nested path was removed after capture.
                        foreach (var item in Directory.GetDirectories(isolatedModsPath))
                        {
                            var folderName = Path.GetFileName(item);
                            var targetItem = Path.Combine(targetModsFolder, folderName);
                            if (MoveDirectory(item, targetItem, skippedItems, logger))
                            {
                                restoredFolders++;
                                logger?.LogInfo(Messages.lvj() + folderName + Messages.kwe());
                            }
                        }
                        try
                        {
                            // The recursive delete also removes anything MoveDirectory left in the
                            // subfolder; a failure is ignored.
                            Directory.Delete(isolatedModsPath, true);
                        }
                        catch { }
                    }

                    // Data files from lvk are returned directly into the kpm folder.
                    var isolatedDataPath = Path.Combine(isolatedFolder, Messages.lvk());
                    if (Directory.Exists(isolatedDataPath))
                    {
                        var targetDataFolder = Path.Combine(installRoot, Messages.kpm());
                        if (!Directory.Exists(targetDataFolder))
                        {
                            Directory.CreateDirectory(targetDataFolder);
                        }
                        // Each file uses MoveFile, so an existing file of the same name in kpm is
                        // replaced.
                        foreach (var file in Directory.GetFiles(isolatedDataPath))
                        {
                            var fileName = Path.GetFileName(file);
                            var targetFile = Path.Combine(targetDataFolder, fileName);
                            if (MoveFile(file, targetFile, skippedItems, logger))
                            {
                                restoredFiles++;
                                logger?.LogInfo(Messages.lvl() + fileName);
                            }
                        }
                        try
                        {
                            // As with lvi, the subfolder is deleted with any leftover content and
                            // errors are ignored.
                            Directory.Delete(isolatedDataPath, true);
                        }
                        catch { }
                    }

                    // Top-level folders left in the isolation folder came from the install root
                    // during capture and go back there.
                    foreach (var dir in Directory.GetDirectories(isolatedFolder))
                    {
                        var name = Path.GetFileName(dir);

                        // Skip the folders handled above
                        if (name.Equals(Messages.lvi(), StringComparison.OrdinalIgnoreCase) ||
                            name.Equals(Messages.lvk(), StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // If the target already exists, MoveDirectory merges the contents file by
                        // file instead of moving the folder whole.
                        var target = Path.Combine(installRoot, name);

                        if (MoveDirectory(dir, target, skippedItems, logger))
                        {
                            restoredFolders++;
                            logger?.LogInfo(Messages.lvm() + name + Messages.kwe());
                        }
                    }

                    // An exception in these unguarded loops reaches the outer catch and fails the
                    // whole restore.
                    foreach (var filePath in Directory.GetFiles(isolatedFolder))
                    {
                        var name = Path.GetFileName(filePath);

                        // The manifest file is deleted, not restored
                        if (name.Equals(Messages.lvn(), StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch { }
                            continue;
                        }

                        // Root files are returned beside the original install files, overwriting
                        // any file of the same name.
                        var targetPath = Path.Combine(installRoot, name);

                        if (MoveFile(filePath, targetPath, skippedItems, logger))
                        {
                            restoredFiles++;
                            logger?.LogInfo(Messages.lvo() + name);
                        }
                    }

                    // Remove the isolation folder when it is empty or only holds the manifest
                    try
                    {
                        // The manifest is deleted in the loop above, but if that delete failed it
                        // may still be the only item left, which the second condition below
                        // allows.
                        if (Directory.Exists(isolatedFolder))
                        {
                            // Any other remaining item, such as something MoveDirectory could not
                            // move, keeps the folder in place.
                            var remainingItems = Directory.EnumerateFileSystemEntries(isolatedFolder).ToList();
                            if (remainingItems.Count == 0 ||
                                remainingItems.Count == 1 && Path.GetFileName(remainingItems[0]).Equals(Messages.lvn(), StringComparison.OrdinalIgnoreCase))
                            {
                                Directory.Delete(isolatedFolder, true);
                            }
                        }
                    }
                    catch { }

                    // The message reports the restored folder and file counts, which include the
                    // items from the lvi and lvk subfolders.
                    return (true, $"{Messages.lvp()}{restoredFolders}{Messages.lvq()}{restoredFiles}{Messages.lvr()}");
                }
                catch (Exception ex)
                {
                    logger?.LogError(Messages.lvs() + ex.Message, ex);
                    return (false, ex.Message);
                }
            });
        }

        /// <summary>
        /// Moves a directory with retry logic and smart fallback.
        /// </summary>
        /// <param name="sourceDir">Source directory path.</param>
        /// <param name="targetDir">Target directory path.</param>
        /// <param name="skippedItems">List to track items that couldn't be moved.</param>
        /// <returns>True if directory was successfully moved.</returns>
        private static bool MoveDirectory(string sourceDir, string targetDir, List<string> skippedItems, ILogger logger = null)
        {
            // A missing source returns false without adding anything to skippedItems.
            if (!Directory.Exists(sourceDir)) return false;

            // Try to move the entire directory first
            if (!Directory.Exists(targetDir))
            {
                // A whole-folder move is only tried when the target does not exist; otherwise the
                // contents are merged file by file below. There are three attempts, with a 200 ms
                // pause after each failure. Other exception types are not caught and leave the
                // method.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        Directory.Move(sourceDir, targetDir);
                        return true;
                    }
                    catch (IOException)
                    {
                        System.Threading.Thread.Sleep(200);
                        continue;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        System.Threading.Thread.Sleep(200);
                        continue;
                    }
                }
            }

            // Directory move failed (usually due to locked files) - move files individually
            try
            {
                // This point is reached either after three failed moves or because the target
                // already existed.
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }

                // Files are collected recursively from every subfolder before any of them is
                // moved.
                var files = Directory.GetFiles(sourceDir, Messages.kqa(), SearchOption.AllDirectories);
                var allMoved = true;
                foreach (var file in files)
                {
                    var relativePath = Path.GetRelativePath(sourceDir, file);
                    var targetFile = Path.Combine(targetDir, relativePath);
                    var targetFileDir = Path.GetDirectoryName(targetFile);

                    if (!string.IsNullOrEmpty(targetFileDir) && !Directory.Exists(targetFileDir))
                    {
                        Directory.CreateDirectory(targetFileDir);
                    }

                    // A file that fails to move is recorded in skippedItems by MoveFile, and the
                    // directory still counts as moved.
                    if (!MoveFile(file, targetFile, skippedItems, logger))
                    {
                        allMoved = false;
                    }
                }

                // Remove the source directory with whatever is left in it, but only when every file was moved or copied
                try
                {
                    // If any file failed, the source folder is kept so the remaining files are not
                    // lost by the recursive delete.
                    if (allMoved && Directory.Exists(sourceDir))
                    {
                        Directory.Delete(sourceDir, true);
                    }
                }
                catch
                {
                    // If we can't delete, that's OK - files were copied
                }

                // True is returned even when some files failed, so callers count the folder as
                // moved.
                return true;
            }
            catch (Exception ex)
            {
                // Only failures outside the per-file moves, such as creating the target or listing
                // the source, land here and record the whole folder as skipped.
                logger?.LogWarning($"{Messages.kqb()}{Path.GetFileName(sourceDir)}{Messages.kpx()}{ex.Message}");
                skippedItems?.Add(sourceDir);
                return false;
            }
        }

        /// <summary>
        /// Moves a file with retry logic and fallback to copy + delete.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="targetPath">Target file path.</param>
        /// <param name="skippedItems">List to track items that couldn't be moved.</param>
        /// <returns>True if file was successfully moved or copied.</returns>
        private static bool MoveFile(string sourcePath, string targetPath, List<string> skippedItems, ILogger logger = null)
        {
            // A missing source returns false without adding anything to skippedItems.
            if (!File.Exists(sourcePath)) return false;

            // Ensure the target directory exists
            var targetDir = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // Try to move, retry if file is in use
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // Three attempts, with a 150 ms pause after each IOException or
                // UnauthorizedAccessException; other exception types leave the method.
                try
                {
                    // If target exists, try to delete it first, otherwise move will fail
                    if (File.Exists(targetPath))
                    {
                        try
                        {
                            // An earlier delete is tried, but File.Move with overwrite set to true
                            // still replaces the target if that delete fails.
                            File.Delete(targetPath);
                        }
                        catch
                        {
                            // If we can't delete, try move anyway
                        }
                    }

                    File.Move(sourcePath, targetPath, true);
                    return true;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(150);
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    System.Threading.Thread.Sleep(150);
                    continue;
                }
            }

            // If move failed, try copy + delete as fallback
            try
            {
                // The copy overwrites the target and runs after all three move attempts have
                // failed.
                File.Copy(sourcePath, targetPath, true);
                try
                {
                    File.Delete(sourcePath);
                    return true;
                }
                catch
                {
                    // Copy succeeded but couldn't delete source - track it as partially moved
                    skippedItems?.Add(sourcePath);
                    // The source path is in skippedItems yet the result is true, so the caller
                    // counts the file as moved while a copy remains at the source.
                    return true; // File was copied, functionally moved
                }
            }
            catch (Exception ex)
            {
                // Reached when the copy itself fails; the file is then both logged and added to
                // skippedItems, and the result is false.
                logger?.LogWarning($"{Messages.kqc()}{Path.GetFileName(sourcePath)}{Messages.kqd()}{ex.Message}{Messages.kqe()}");
                skippedItems?.Add(sourcePath);
                return false;
            }
        }

        /// <summary>
        /// Determines if a directory is a known mod directory that is moved when no file list is loaded
        /// </summary>
        /// <param name="dirName">The directory name to check</param>
        /// <returns>True if this is a known mod directory</returns>
        private static bool IsKnownModDirectory(string dirName)
        {
            // The set is rebuilt on each call and compared case-insensitively; it is only used
            // when no managed list was loaded.
            var modFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Messages.kqf(), Messages.kqg(), Messages.kqh(), Messages.kqi(), Messages.kqj(), Messages.kqk(),
                Messages.kql(), Messages.kqm(), Messages.koj(), Messages.kqn(), Messages.kqo(), Messages.kqp(),
                Messages.kqq(), Messages.kqr()
            };
            return modFolders.Contains(dirName);
        }

        /// <summary>
        /// Determines if a file is a known mod file that is moved when no file list is loaded
        /// </summary>
        /// <param name="fileName">The file name to check</param>
        /// <returns>True if this is a known mod file</returns>
        private static bool IsKnownModFile(string fileName)
        {
            // Path.GetExtension keeps the leading dot, and an empty string is returned when there
            // is no extension. Files with either of the two extensions match regardless of the
            // name set below.
            var ext = Path.GetExtension(fileName).ToLowerInvariant();
            if (ext == Messages.kln() || ext == Messages.kqs()) return true;

            // Exact file names, compared case-insensitively and rebuilt on each call.
            var modFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Messages.kqt(), Messages.kqu(), Messages.kqv(), Messages.kqw(), Messages.kqx(), Messages.kqy(),
                Messages.kqz(), Messages.kra(), Messages.krb(), Messages.krc(), Messages.krd(), Messages.kre(),
                Messages.krf(), Messages.krg(), Messages.krh(), Messages.kri(), Messages.krj(), Messages.krk(),
                Messages.krl(), Messages.krm(), Messages.krn(), Messages.kro(), Messages.krp(), Messages.krq(),
                Messages.krr(), Messages.krs(), Messages.krt(), Messages.kru(), Messages.krv(), Messages.krw(),
                Messages.krx(), Messages.kry(), Messages.krz(), Messages.ksa(), Messages.ksb(), Messages.ksc(),
                Messages.ksd(), Messages.kse(), Messages.ksf(), Messages.ksg(), Messages.ksh(), Messages.ksi(),
                Messages.ksj(), Messages.ksk(), Messages.ksl(), Messages.ksm(), Messages.ksn(), Messages.kso()
            };

            return modFiles.Contains(fileName);
        }

        /// <summary>
        /// Contents of the managed file list for an install folder.
        /// </summary>
        public class IsolationState
        {
            /// <summary>
            /// Every normalized entry from the list, in backslash form without leading separators;
            /// all four sets ignore letter case.
            /// </summary>
            public HashSet<string> Entries { get; } = new(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Single-segment entries, which may name files or folders at the install root.
            /// </summary>
            public HashSet<string> RootFiles { get; } = new(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// The first segment of every entry, plus single-segment entries, which keeps those
            /// root folders in place during capture.
            /// </summary>
            public HashSet<string> RootDirectories { get; } = new(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// The fourth segment of entries under the kpm, kpn and kpo path; mod folders named
            /// here stay in place during capture.
            /// </summary>
            public HashSet<string> ModFolderNames { get; } = new(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// True only after the list file was read and parsed without an exception.
            /// </summary>
            public bool IsLoaded { get; set; }

            /// <summary>
            /// Set from IsGameInstallFolder whether or not a list file is found.
            /// </summary>
            public bool IsGameFolder { get; set; }

            /// <summary>
            /// The list file's name without its folder; it stays empty when none was found.
            /// </summary>
            public string SourceFileName { get; set; } = string.Empty;
        }
    }
}
