/*
 * Builds a throwaway game folder in a new temp directory with a "gta-" prefix. The folder holds an
 * empty GTA5.exe and an OPEN-encrypted update/update.rpf whose common/data folder gets one file
 * for each name-and-text pair given. ReadEntry reopens any archive from disk, so tests can inspect
 * what the code under test wrote. Dispose deletes the whole folder recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CodeWalker.GameFiles;

namespace GTA5ModInstaller.Tests;

/// <summary>A made game folder: GTA5.exe and an OPEN update/update.rpf holding common/data files.</summary>
public sealed class TestGame : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("gta-").FullName;
    public string GameArchive => System.IO.Path.Combine(Path, "update", "update.rpf");
    /// <summary>
    /// Only a path; nothing here creates this archive, so reading it is useful only after code
    /// under test has written it.
    /// </summary>
    public string ModsArchive => System.IO.Path.Combine(Path, "mods", "update", "update.rpf");

    public TestGame(params (string Name, string Text)[] commonData)
    {
        File.WriteAllBytes(System.IO.Path.Combine(Path, "GTA5.exe"), Array.Empty<byte>());
        var update = Directory.CreateDirectory(System.IO.Path.Combine(Path, "update")).FullName;
        var rpf = RpfFile.CreateNew(update, "update.rpf", RpfEncryption.OPEN);
        var data = RpfFile.CreateDirectory(RpfFile.CreateDirectory(rpf.Root, "common"), "data");
        foreach (var (name, text) in commonData)
            RpfFile.CreateFile(data, name, Encoding.UTF8.GetBytes(text));
    }

    /// <summary>Reopens an archive from disk and reads one file inside it (folders separated by '/'), or null.</summary>
    public static string? ReadEntry(string archive, string entryPath)
    {
        var rpf = new RpfFile(archive, System.IO.Path.GetFileName(archive));
        // AllEntries is read after the scan; the null-conditional covers the case where it is
        // still null.
        rpf.ScanStructure(null, null);
        // Backslashes become '/' and a leading '/' is required, so "data/x.xml" does not match
        // "mydata/x.xml"; the comparison ignores case.
        var entry = rpf.AllEntries?.OfType<RpfFileEntry>().FirstOrDefault(e =>
            e.Path.Replace('\\', '/').EndsWith("/" + entryPath, StringComparison.OrdinalIgnoreCase));
        return entry == null ? null : Encoding.UTF8.GetString(rpf.ExtractFile(entry)!);
    }

    public void Dispose() => Directory.Delete(Path, true);
}
