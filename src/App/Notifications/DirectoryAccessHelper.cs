using System;
using System.IO;

namespace App.Notifications;

public static class DirectoryAccessHelper
{
    /// <summary>True when a file can be created (and removed) in the folder.</summary>
    public static bool CanWriteToDirectory(string directory)
    {
        try
        {
            var probe = Path.Combine(directory, "." + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(probe, string.Empty);
            File.Delete(probe);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
