/*
 * Copies RPF archives from a game directory into a parallel mods_staging tree, then reads or
 * writes text and file entries inside those archives through CodeWalker's RpfFile. Each public
 * method resolves an archive path the same way. Separators are normalized, a staging prefix is
 * stripped, and the path is combined with either the game root or mods_staging. IsUnderBase then
 * rejects anything that resolves outside those roots. Writes and imports call StageArchiveAsync
 * first, so an archive is copied to staging, or created empty, before it is changed; reads prefer
 * the staged copy and fall back to the game root. Failures are logged and turned into false or
 * fallback text instead of exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using BindingMetadata;
using Bindings;
using CodeWalker.GameFiles;

namespace App.Installer
{
    /// <summary>
    /// Mirrors game archives into gameDirectory\mods_staging and reads or writes entries inside RPF
    /// archives.
    /// </summary>
    public class RpfArchiveSync : IRpfArchiveSync
    {
        /// <summary>
        /// Receives every info, warning, success and error message; the public methods report
        /// problems here rather than throwing.
        /// </summary>
        private readonly ILogger _loggingService;

        public RpfArchiveSync(ILogger loggingService)
        {
            _loggingService = loggingService;
        }

        /// <summary>
        /// Ensures all required staging directories exist in the game directory
        /// </summary>
        public async Task<bool> EnsureStagingFoldersAsync(string gameDirectory)
        {
            // Runs the blocking directory checks on the thread pool; any exception is logged and
            // turned into false.
            return await Task.Run(() =>
            {
                try
                {
                    // Create staging directory
                    string stagingPath = Path.Combine(gameDirectory, "mods_staging");
                    if (!Directory.Exists(stagingPath))
                    {
                        Directory.CreateDirectory(stagingPath);
                        _loggingService.LogInfo("Created mods_staging directory");
                    }

                    // Create enabled mods directory
                    string enabledModsPath = Path.Combine(gameDirectory, "mods_staging", Messages.StagingPathPart1(), Messages.StagingPathPart2(), Messages.StagingPathPart3());
                    // Directory.CreateDirectory also creates any missing intermediate folders, so
                    // this path is built in full even when the three parts are nested folders.
                    if (!Directory.Exists(enabledModsPath))
                    {
                        Directory.CreateDirectory(enabledModsPath);
                        _loggingService.LogInfo("Created enabled_mods directory");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    _loggingService.LogError("Error creating directories: " + ex.Message, ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Stages an archive from the game directory into the staging folder.
        /// </summary>
        public async Task<bool> StageArchiveAsync(string gameDirectory, string relativePath, IProgress<double> progress = null, bool createIfMissing = false)
        {
            // The whole copy runs on the thread pool; any exception, including one from directory
            // setup, is logged and reported as false.
            return await Task.Run(async () =>
            {
                try
                {
                    // The boolean result is not checked; if the staging folders could not be made,
                    // the later file operations throw and land in the catch below.
                    await EnsureStagingFoldersAsync(gameDirectory);

                    // Handle both Windows and Unix style separators
                    string normalizedPath = relativePath.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);

                    // Remove the staging prefix if present
                    if (normalizedPath.StartsWith(Messages.StagingPrefix(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops five characters when the path begins with the staging prefix, so
                        // callers may pass a path either relative to the game root or already
                        // prefixed. Separators were already converted to the platform's, e.g.
                        // a/b\c.rpf becomes a\b\c.rpf on Windows.
                        normalizedPath = normalizedPath.Substring(5);
                    }

                    // The same relative path names the staged copy under mods_staging and the
                    // original under the game root.
                    string stagingPath = Path.Combine(gameDirectory, "mods_staging", normalizedPath);
                    string modsPath = Path.Combine(gameDirectory, normalizedPath);

                    // Both candidates must resolve inside their own roots; a relative path such as
                    // ..\..\x.rpf fails here and the method returns false without touching the
                    // disk.
                    if (!IsUnderBase(Path.Combine(gameDirectory, "mods_staging"), stagingPath) || !IsUnderBase(gameDirectory, modsPath))
                    {
                        _loggingService.LogWarning("Path outside game directory: " + normalizedPath);
                        return false;
                    }

                    // Already staged
                    if (File.Exists(stagingPath))
                        return true;

                    // Reached only when no staged copy exists yet, so an existing staged archive
                    // is never overwritten by the original.
                    if (!File.Exists(modsPath))
                    {
                        // If the source doesn't exist, create an empty RPF in the staging folder
                        if (createIfMissing)
                        {
                            // The relative path may include subfolders, so the parent folders of
                            // the new archive are created first.
                            string newDir = Path.GetDirectoryName(stagingPath);
                            if (!string.IsNullOrEmpty(newDir) && !Directory.Exists(newDir))
                                Directory.CreateDirectory(newDir);

                            // Creates an empty archive with OPEN encryption at the staging
                            // location; nothing is written under the game root.
                            RpfFile.CreateNew(newDir, Path.GetFileName(stagingPath), RpfEncryption.OPEN);

                            _loggingService.LogSuccess("Created new RPF file at path: " + normalizedPath);
                            return true;
                        }

                        _loggingService.LogWarning("Source file not found: " + modsPath);
                        return false;
                    }

                    _loggingService.LogInfo($"{Messages.CopyStartPrefix()}{normalizedPath}{Messages.CopyStartMiddle()}{normalizedPath}{Messages.CopyStartSuffix()}");

                    // Ensure directory exists in the staging folder for the file (supports directory hierarchies)
                    string destDir = Path.GetDirectoryName(stagingPath);
                    // Parent folders for nested relative paths like x\y\z.rpf are created before
                    // the output stream opens, because FileMode.Create does not create
                    // directories.
                    if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                        Directory.CreateDirectory(destDir);

                    // Copy with progress, async + buffered
                    using (var inStream = new FileStream(
                        modsPath, FileMode.Open, FileAccess.Read, FileShare.Read,
                        bufferSize: 1024 * 1024, useAsync: true))
                    using (var outStream = new FileStream(
                        stagingPath, FileMode.Create, FileAccess.Write, FileShare.None,
                        bufferSize: 1024 * 1024, useAsync: true))
                    {
                        // Length is read once up front, and progress is the running byte count
                        // over this total. A 3 MB file reports about 33.3, 66.7 and 100 after each
                        // 1 MB chunk.
                        var totalBytes = inStream.Length;
                        long read = 0;
                        var buffer = new byte[1024 * 1024]; // 1MB buffer
                        int n;
                        // A zero-byte source ends the loop on the first read, so no progress is
                        // reported and its zero length is never divided by.
                        while ((n = await inStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await outStream.WriteAsync(buffer, 0, n);
                            read += n;
                            var pct = (double)read / totalBytes * 100.0;
                            progress?.Report(pct);
                        }
                        buffer = null;
                    }

                    _loggingService.LogSuccess($"Staged file (copied): \"{normalizedPath}\".");
                    return true;
                }
                catch (Exception ex)
                {
                    _loggingService.LogError($"Error staging file: {ex.Message}", ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Retrieves the text content of an entry inside an RPF archive, looking in the staging folder first.
        /// </summary>
        public async Task<string> ReadArchiveEntryTextAsync(string gameDirectory, string archivePath, string entryPath, bool searchRootOnly = false)
        {
            // Runs on the thread pool; any exception becomes a logged warning and the fallback
            // text rather than an error.
            return await Task.Run(() =>
            {
                try
                {
                    // Normalize path separators
                    string normalizedPath = archivePath.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);

                    // Remove the staging prefix if present
                    if (normalizedPath.StartsWith(Messages.StagingPrefix(), StringComparison.OrdinalIgnoreCase))
                    {
                        normalizedPath = normalizedPath.Substring(5);
                    }

                    // Uses the same path resolution as StageArchiveAsync, so a staged archive and
                    // its original are found at matching locations.
                    string stagingPath = Path.Combine(gameDirectory, "mods_staging", normalizedPath);
                    string rootPath = Path.Combine(gameDirectory, normalizedPath);

                    if (!IsUnderBase(Path.Combine(gameDirectory, "mods_staging"), stagingPath) || !IsUnderBase(gameDirectory, rootPath))
                    {
                        _loggingService.LogWarning("Path outside game directory: " + normalizedPath);
                        // An out-of-root path still yields the fallback content, so callers get a
                        // string back on this path too.
                        return GetFallbackContent(entryPath);
                    }

                    string actualArchivePath;
                    // With searchRootOnly the staged copy is ignored and only the original under
                    // the game root is read.
                    if (searchRootOnly)
                    {
                        actualArchivePath = File.Exists(rootPath) ? rootPath : null;
                        if (actualArchivePath != null)
                        {
                            _loggingService.LogInfo(Messages.FoundInRootPrefix() + normalizedPath);
                        }
                        else
                        {
                            _loggingService.LogWarning("Archive not found: " + rootPath);
                        }
                    }
                    else
                    {
                        // Otherwise the staged copy wins when present, since the write and import
                        // methods modify that copy. The root copy is the second choice, and null
                        // means neither exists.
                        actualArchivePath = File.Exists(stagingPath) ? stagingPath : File.Exists(rootPath) ? rootPath : null;
                    }

                    if (actualArchivePath != null && File.Exists(actualArchivePath))
                    {
                        // Scan archive and locate target file
                        var rpf = new RpfFile(actualArchivePath, Path.GetFileName(actualArchivePath));
                        // Scanning builds the Root directory tree that the lookup below walks; the
                        // two empty callbacks discard scan progress and error reports.
                        rpf.ScanStructure(_ => { }, _ => { });

                        // Normalize to backslash-delimited parts
                        var parts = entryPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

                        // Walk the directory hierarchy: all but last part are folders inside the archive
                        var dirEntry = rpf.Root;
                        // Every part except the last names a folder. For example,
                        // data/sub/file.json walks Root to data to sub and leaves file.json for
                        // the file lookup.
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            // Once a folder is missing, dirEntry stays null and the rest of the
                            // walk is skipped.
                            if (dirEntry is null) break;
                            string folderName = parts[i];

                            dirEntry = dirEntry.Directories.FirstOrDefault(d =>
                                string.Equals(d.NameLower, folderName, StringComparison.OrdinalIgnoreCase));
                        }

                        // A missing folder anywhere in the chain ends in the fallback content. An
                        // empty entryPath gives zero parts, so parts[parts.Length - 1] below
                        // throws and the catch returns the fallback.
                        if (dirEntry != null)
                        {
                            // Last part should be the file name
                            string fileName = parts[parts.Length - 1];
                            var fileEntry = dirEntry.Files.FirstOrDefault(f =>
                                string.Equals(f.NameLower, fileName, StringComparison.OrdinalIgnoreCase));

                            if (fileEntry != null)
                            {
                                // The extracted bytes are decoded below; a null or empty result is
                                // treated like a missing entry.
                                byte[] content = rpf.ExtractFile(fileEntry);
                                if (content != null && content.Length > 0)
                                {
                                    // Handle potential BOM and encoding issues
                                    string text;
                                    // EF BB BF is the UTF-8 byte order mark; skipping it keeps the
                                    // returned string from starting with U+FEFF.
                                    if (content.Length >= 3 &&
                                        content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
                                    {
                                        // Skip BOM if present
                                        text = Encoding.UTF8.GetString(content, 3, content.Length - 3);
                                    }
                                    else
                                    {
                                        text = Encoding.UTF8.GetString(content);
                                    }

                                    _loggingService.LogInfo($"Extracted {fileName} from archive {Path.GetFileName(actualArchivePath)}{Messages.LogLineEnd()}");
                                    return text;
                                }
                            }
                        }
                    }

                    // Reached when the archive, a folder, the file or its content is missing.
                    return GetFallbackContent(entryPath);
                }
                catch (Exception ex)
                {
                    _loggingService.LogWarning($"Error reading file {entryPath}: {ex.Message}");
                    return GetFallbackContent(entryPath);
                }
            });
        }

        /// <summary>
        /// Returns true only when path resolves strictly inside baseDir.
        /// </summary>
        private static bool IsUnderBase(string baseDir, string path)
        {
            // An empty base is treated as the current directory; GetFullPath also resolves . and
            // .. segments in both inputs.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // A single trailing separator makes the check match whole folder names. With base
            // C:\Game, C:\Game2\x.rpf does not start with C:\Game\ and is rejected, and the base
            // folder itself also fails.
            fullBase = Path.TrimEndingDirectorySeparator(fullBase) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Supplies the text returned when an entry cannot be read: a placeholder manifest JSON for
        /// manifest-named entries and an empty string for everything else.
        /// </summary>
        private string GetFallbackContent(string entryPath)
        {
            if (entryPath.Contains(Messages.ManifestEntryName(), StringComparison.OrdinalIgnoreCase))
            {
                // The raw string literal strips the indentation of its closing quotes from every
                // line, so the JSON comes back without the code's leading spaces.
                return """
                {
                "meta": {
                    "name": "Empty Mod",
                    "version": "0.0.0",
                    "author": "None",
                    "description": "Does nothing, modmanager couldn't find your export file, please try exporting your mod again, or send us the original archive."
                }
                }
                """;
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes the given text to an entry inside an RPF archive in the staging folder (creates the archive if needed).
        /// </summary>
        public async Task<bool> WriteArchiveEntryTextAsync(string gameDirectory, string archivePath, string entryPath, string content)
        {
            // Runs on the thread pool; every failure, including CodeWalker errors during the
            // write, is logged and reported as false.
            return await Task.Run(async () =>
            {
                try
                {
                    await EnsureStagingFoldersAsync(gameDirectory);
                    // Copies the original into staging if it exists. createIfMissing is false
                    // here, so a missing original is handled further down instead.
                    await StageArchiveAsync(gameDirectory, archivePath, null, false);

                    // Normalize path handling both Windows and Unix style separators
                    string normalizedPath = archivePath.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);

                    // Remove the staging prefix if present
                    if (normalizedPath.StartsWith(Messages.StagingPrefix(), StringComparison.OrdinalIgnoreCase))
                    {
                        normalizedPath = normalizedPath.Substring(5);
                    }

                    string stagingPath = Path.Combine(gameDirectory, "mods_staging", normalizedPath);
                    string modsPath = Path.Combine(gameDirectory, normalizedPath);

                    // An out-of-root path returns false here; the staging call above refuses such
                    // paths as well.
                    if (!IsUnderBase(Path.Combine(gameDirectory, "mods_staging"), stagingPath) || !IsUnderBase(gameDirectory, modsPath))
                    {
                        _loggingService.LogWarning("Path outside game directory: " + normalizedPath);
                        return false;
                    }

                    // Make sure the target archive exists
                    if (!File.Exists(stagingPath))
                    {
                        // If the first staging attempt left no staged copy but the original is
                        // present, the copy is tried once more; otherwise an empty OPEN archive is
                        // created in staging.
                        if (File.Exists(modsPath))
                        {
                            await StageArchiveAsync(gameDirectory, archivePath, null, false);
                        }
                        else
                        {
                            // Ensure parent directories exist in the staging folder
                            string directoryPath = Path.GetDirectoryName(stagingPath);
                            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                                Directory.CreateDirectory(directoryPath);

                            // Create empty archive
                            RpfFile.CreateNew(directoryPath, Path.GetFileName(stagingPath), RpfEncryption.OPEN);
                        }
                    }

                    _loggingService.LogInfo($"{Messages.WriteStartPrefix()}{stagingPath}{Messages.WriteStartMiddle()}{entryPath}{Messages.WriteStartSuffix()}");

                    // Opens only the staged archive; this method never modifies the original under
                    // the game root.
                    var rpf = new RpfFile(stagingPath, Path.GetFileName(stagingPath));
                    rpf.ScanStructure(_ => { }, _ => { });
                    // An NG-encrypted archive is switched to OPEN before any entries are added, so
                    // the modified archive is handled as unencrypted.
                    if (rpf.Encryption == RpfEncryption.NG)
                    {
                        rpf.Encryption = RpfEncryption.OPEN;
                    }

                    // Walk the directory hierarchy, creating missing folders
                    var parts = entryPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    var dirEntry = rpf.Root;
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        string folderName = parts[i];
                        var subDir = dirEntry.Directories.FirstOrDefault(d =>
                            string.Equals(d.NameLower, folderName, StringComparison.OrdinalIgnoreCase));
                        if (subDir == null)
                        {
                            subDir = RpfFile.CreateDirectory(dirEntry, folderName);
                        }
                        dirEntry = subDir;
                    }

                    // Write the content without a BOM
                    string fileName = parts[parts.Length - 1];
                    // UTF8Encoding(false) omits the byte order mark, which fits the read path,
                    // where a leading mark would be stripped anyway.
                    byte[] data = new UTF8Encoding(false).GetBytes(content);
                    // The final true is CodeWalker's overwrite flag, so an existing entry with the
                    // same name is replaced. An empty entryPath makes the line above throw, and
                    // the catch then returns false.
                    RpfFile.CreateFile(dirEntry, fileName, data, true);

                    _loggingService.LogSuccess($"{Messages.WriteDonePrefix()}{fileName}{Messages.WriteDoneMiddle()}{stagingPath}{Messages.WriteDoneSuffix()}");
                    return true;
                }
                catch (Exception ex)
                {
                    _loggingService.LogError($"Error writing file content: {ex.Message}", ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Imports a local file into an entry inside an RPF archive, descending into nested archives where present.
        /// </summary>
        public async Task<bool> ImportFileIntoArchiveAsync(string gameDirectory, string archivePath, string entryPath, string localFilePath, bool useStaging = true)
        {
            // Runs on the thread pool; failures are logged and reported as false.
            return await Task.Run(async () =>
            {
                try
                {
                    // With useStaging the archive is copied or created in mods_staging first;
                    // without it the archive under the game root is modified directly.
                    if (useStaging)
                    {
                        await EnsureStagingFoldersAsync(gameDirectory);
                        // createIfMissing is true here, so a missing original produces an empty
                        // staged archive rather than a failure.
                        await StageArchiveAsync(gameDirectory, archivePath, null, true);
                    }

                    // The local source is checked only after staging, so a missing local file can
                    // still leave a newly staged archive behind.
                    if (!File.Exists(localFilePath))
                    {
                        _loggingService.LogError(Messages.LocalFileMissing() + localFilePath, null);
                        return false;
                    }

                    // Normalize path handling both Windows and Unix style separators
                    string normalizedPath = archivePath.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);

                    // Remove the staging prefix if present
                    if (normalizedPath.StartsWith(Messages.StagingPrefix(), StringComparison.OrdinalIgnoreCase))
                    {
                        normalizedPath = normalizedPath.Substring(5);
                    }

                    // The target root follows useStaging, and the bounds check below uses that
                    // same root.
                    string targetPath = useStaging
                        ? Path.Combine(gameDirectory, "mods_staging", normalizedPath)
                        : Path.Combine(gameDirectory, normalizedPath);

                    string targetBase = useStaging ? Path.Combine(gameDirectory, "mods_staging") : gameDirectory;
                    if (!IsUnderBase(targetBase, targetPath))
                    {
                        _loggingService.LogWarning("Path outside game directory: " + normalizedPath);
                        return false;
                    }

                    // Mostly reached when useStaging is false and the archive does not exist under
                    // the game root; an empty OPEN archive is then created there.
                    if (!File.Exists(targetPath))
                    {
                        string directoryPath = Path.GetDirectoryName(targetPath);
                        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                            Directory.CreateDirectory(directoryPath);

                        RpfFile.CreateNew(directoryPath, Path.GetFileName(targetPath), RpfEncryption.OPEN);
                    }

                    var rpf = new RpfFile(targetPath, Path.GetFileName(targetPath));
                    rpf.ScanStructure(_ => { }, _ => { });
                    if (rpf.Encryption == RpfEncryption.NG)
                    {
                        rpf.Encryption = RpfEncryption.OPEN;
                    }

                    var parts = entryPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    var dirEntry = rpf.Root;
                    // Walks all but the last segment. It enters a nested archive when a segment
                    // names one, and otherwise finds or creates a folder.
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        string segmentName = parts[i];

                        // Descend into a nested archive when the segment names one
                        if (segmentName.EndsWith(Messages.ArchiveExtension(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Nested archives are looked up by name among the outer archive's
                            // Children. A segment with the archive extension that matches no child
                            // is treated as an ordinary folder name below.
                            var nestedRpf = rpf.Children?.FirstOrDefault(c =>
                                string.Equals(c.Name, segmentName, StringComparison.OrdinalIgnoreCase));
                            if (nestedRpf != null)
                            {
                                // Applies the same NG-to-OPEN switch as for the outer archive,
                                // before anything is written into the nested one.
                                if (nestedRpf.Encryption == RpfEncryption.NG)
                                {
                                    nestedRpf.Encryption = RpfEncryption.OPEN;
                                }
                                // Later segments are resolved relative to the nested archive's
                                // root.
                                dirEntry = nestedRpf.Root;
                                continue;
                            }
                        }

                        var subDir = dirEntry.Directories.FirstOrDefault(d =>
                            string.Equals(d.NameLower, segmentName, StringComparison.OrdinalIgnoreCase));
                        if (subDir == null)
                        {
                            subDir = RpfFile.CreateDirectory(dirEntry, segmentName);
                        }
                        dirEntry = subDir;
                    }

                    string fileName = parts[parts.Length - 1];
                    // The whole local file is read into memory and stored as the entry's data,
                    // replacing any entry with the same name.
                    byte[] data = await File.ReadAllBytesAsync(localFilePath);
                    RpfFile.CreateFile(dirEntry, fileName, data, true);

                    _loggingService.LogSuccess($"{Messages.ImportDonePrefix()}{fileName}{Messages.ImportDoneMiddle()}{normalizedPath}{Messages.LogLineEnd()}");
                    return true;
                }
                catch (Exception ex)
                {
                    // Exceptions caught here include an empty entryPath, which makes
                    // parts[parts.Length - 1] throw.
                    _loggingService.LogError(Messages.ImportFailed() + ex.Message, ex);
                    return false;
                }
            });
        }
    }
}
