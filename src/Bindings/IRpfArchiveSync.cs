/*
 * Works with files inside the game's RPF archives through staging folders. It prepares those
 * folders, stages one archive by relative path, reads and writes an entry's text, and imports a
 * local file into an archive, with staging on by default.
 */
using System;
using System.Threading.Tasks;

namespace Bindings;

public interface IRpfArchiveSync
{
    Task<bool> EnsureStagingFoldersAsync(string gameDirectory);
    /// <summary>
    /// createIfMissing defaults to false. Progress is a double and may be null.
    /// </summary>
    Task<bool> StageArchiveAsync(string gameDirectory, string relativePath, IProgress<double>? progress = null, bool createIfMissing = false);
    Task<string> ReadArchiveEntryTextAsync(string gameDirectory, string archivePath, string entryPath, bool searchRootOnly = false);
    Task<bool> WriteArchiveEntryTextAsync(string gameDirectory, string archivePath, string entryPath, string content);
    Task<bool> ImportFileIntoArchiveAsync(string gameDirectory, string archivePath, string entryPath, string localFilePath, bool useStaging = true);
}
