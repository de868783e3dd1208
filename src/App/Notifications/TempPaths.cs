/*
 * Creates a uniquely named scratch directory for extracting a source file. It prefers the system
 * temp folder, then a folder beside the source, using each one only if its drive has enough room.
 * When neither works, it falls back to the temp folder without a space check.
 */
using System;
using System.IO;
using System.Linq;
using Messages = BindingMetadata.Messages;

namespace App.Notifications;
public static class TempPaths
{
    private const double SpaceFactor = 1.15;
    private const long SpaceReserve = 268435456L;

    public static string CreateWorkingDirectory(string sourcePath, string prefix = "OIVInstaller_")
    {
        string directoryName = prefix + Guid.NewGuid().ToString(Messages.kom());
        long requiredBytes = 0L;
        try
        {
            var fileInfo = new FileInfo(sourcePath);
            if (fileInfo.Exists)
            {
                // Example: a 1,000,000,000-byte source needs 1,150,000,000 + 268,435,456 =
                // 1,418,435,456 free bytes. If the file is missing or unreadable, requiredBytes
                // stays 0 and no space check runs.
                requiredBytes = (long)(fileInfo.Length * SpaceFactor) + SpaceReserve;
            }
        }
        catch
        {
        }
        string[] candidateRoots = GetCandidateRoots(sourcePath);
        foreach (string root in candidateRoots)
        {
            // While a size is required, a root whose free space can't be read reports 0 and is
            // skipped. A failure to create the directory moves on to the next root.
            if (string.IsNullOrEmpty(root) || (requiredBytes > 0 && GetAvailableSpace(root) < requiredBytes))
            {
                continue;
            }
            try
            {
                string path = Path.Combine(root, directoryName);
                Directory.CreateDirectory(path);
                return path;
            }
            catch
            {
            }
        }
        // Last resort: an exception here reaches the caller.
        string fallbackPath = Path.Combine(Path.GetTempPath(), directoryName);
        Directory.CreateDirectory(fallbackPath);
        return fallbackPath;
    }

    private static string[] GetCandidateRoots(string sourcePath)
    {
        string tempPath = Path.GetTempPath();
        string siblingRoot = null;
        try
        {
            string sourceDirectory = Path.GetDirectoryName(Path.GetFullPath(sourcePath));
            if (!string.IsNullOrEmpty(sourceDirectory))
            {
                siblingRoot = Path.Combine(sourceDirectory, Messages.ldi());
            }
        }
        catch
        {
        }
        // Order is the temp path first, then the sibling folder named by Messages.ldi(). A null
        // sibling is dropped.
        return new string[2] { tempPath, siblingRoot }.Where((string? it) => !string.IsNullOrEmpty(it)).Select((string? it) => it).ToArray();
    }

    private static long GetAvailableSpace(string path)
    {
        try
        {
            string pathRoot = Path.GetPathRoot(Path.GetFullPath(path));
            if (pathRoot != null)
            {
                var driveInfo = new DriveInfo(pathRoot);
                return driveInfo.AvailableFreeSpace;
            }
        }
        catch
        {
        }
        return 0L;
    }
}
