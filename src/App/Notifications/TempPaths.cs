using System;
using System.IO;
using System.Linq;
using Messages = BindingMetadata.Messages;

namespace App.Notifications;
public static class TempPaths
{
    private const double SpaceFactor = 1.15;
    private const long SpaceReserve = 268435456L;

    public static string CreateWorkingDirectory(string a, string b = "OIVInstaller_")
    {
        string text = b + Guid.NewGuid().ToString(Messages.kom());
        long num = 0L;
        try
        {
            var fileInfo = new FileInfo(a);
            if (fileInfo.Exists)
            {
                num = (long)((double)fileInfo.Length * SpaceFactor) + SpaceReserve;
            }
        }
        catch
        {
        }
        string[] array = GetCandidateRoots(a);
        foreach (string text2 in array)
        {
            if (string.IsNullOrEmpty(text2) || (num > 0 && GetAvailableSpace(text2) < num))
            {
                continue;
            }
            try
            {
                string path = Path.Combine(text2, text);
                Directory.CreateDirectory(path);
                return path;
            }
            catch
            {
            }
        }
        string text3 = Path.Combine(Path.GetTempPath(), text);
        Directory.CreateDirectory(text3);
        return text3;
    }

    private static string[] GetCandidateRoots(string a)
    {
        string tempPath = Path.GetTempPath();
        string text = null;
        try
        {
            string text2 = Path.GetDirectoryName(Path.GetFullPath(a));
            if (!string.IsNullOrEmpty(text2))
            {
                text = Path.Combine(text2, Messages.ldi());
            }
        }
        catch
        {
        }
        return new string[2] { tempPath, text }.Where((string? it) => !string.IsNullOrEmpty(it)).Select((string? it) => it).ToArray();
    }

    private static long GetAvailableSpace(string a)
    {
        try
        {
            string pathRoot = Path.GetPathRoot(Path.GetFullPath(a));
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
