using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace App.Notifications;

/// <summary>
/// Unpacks the archives that mods come in (.zip, .rar, .7z and the tar family) through SharpCompress.
/// A password-protected archive asks PasswordPrompt for its password until it opens or the user
/// gives none.
/// </summary>
public static class ArchiveExtractor
{
    private static readonly string[] Extensions = { ".zip", ".rar", ".7z", ".tar", ".gz", ".tgz", ".bz2", ".xz" };

    /// <summary>(archive file name, error text of the last try) → password, or null/empty to give up.</summary>
    public static Func<string, string, Task<string>>? PasswordPrompt { get; set; }

    public static bool IsArchive(string path) =>
        !string.IsNullOrWhiteSpace(path) && File.Exists(path) &&
        Extensions.Contains(Path.GetExtension(path).ToLowerInvariant());

    public static IEnumerable<string> ListEntries(string archivePath)
    {
        using var archive = Open(archivePath, null);
        return archive.Entries.Where(e => !e.IsDirectory).Select(e => e.Key ?? string.Empty).ToList();
    }

    public static void ExtractArchive(string archivePath, string destDir)
    {
        Directory.CreateDirectory(destDir);
        string? password = null;
        string error = string.Empty;
        while (true)
        {
            try
            {
                using var archive = Open(archivePath, password);
                foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
                    entry.WriteToDirectory(destDir, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                return;
            }
            catch (Exception ex) when (ex is CryptographicException || ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase))
            {
                if (PasswordPrompt == null) throw;
                error = password == null ? string.Empty : ex.Message;
                password = PasswordPrompt(Path.GetFileName(archivePath), error).GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(password)) throw;
            }
        }
    }

    private static IArchive Open(string path, string? password) =>
        ArchiveFactory.Open(path, new ReaderOptions { Password = password });
}
