using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace App.Notifications;

/// <summary>
/// Finds the ELS lighting configuration (an XML file whose root is &lt;vcfroot&gt;) that some vehicle
/// mods carry, keeps a copy of it outside the temporary extraction folder, and puts it into the
/// game's ELS folder on install.
/// </summary>
public static class ModFileScanner
{
    private static readonly string ScratchDir = Path.Combine(Path.GetTempPath(), "GTA5ModInstaller_els");

    public static List<string> FindCandidateFiles(string directory) =>
        Directory.Exists(directory)
            ? Directory.GetFiles(directory, "*.xml", SearchOption.AllDirectories).Where(IsSuspiciousFile).ToList()
            : new List<string>();

    /// <summary>True for an ELS vehicle configuration file.</summary>
    public static bool IsSuspiciousFile(string path)
    {
        try
        {
            using var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            return reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName.Equals("vcfroot", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Copies the file into a scratch folder that outlives the extraction; null on failure.</summary>
    public static string? CopyToScratch(string path)
    {
        try
        {
            var dir = Path.Combine(ScratchDir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var copy = Path.Combine(dir, Path.GetFileName(path));
            File.Copy(path, copy, true);
            return copy;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Copies an ELS file into &lt;game&gt;/ELS/pack_default, where the ELS plugin reads vehicle configs.</summary>
    public static bool TryCopyToSubfolder(string path, string gamePath, out string destination)
    {
        destination = Path.Combine(gamePath, "ELS", "pack_default", Path.GetFileName(path));
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.Copy(path, destination, true);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
