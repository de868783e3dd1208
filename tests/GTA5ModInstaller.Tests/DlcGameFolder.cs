using System;
using System.IO;
using System.Linq;
using System.Text;
using CodeWalker.GameFiles;

namespace GTA5ModInstaller.Tests;

/// <summary>A made game folder: GTA5.exe and update/update.rpf (OPEN) holding common/data/dlclist.xml.</summary>
public sealed class DlcGameFolder : IDisposable
{
    public const string VanillaList =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n\r\n<SMandatoryPacksData>\r\n\t<Paths>\r\n" +
        "\t\t<Item>platform:/dlcPacks/mpBeach/</Item>\r\n\t\t<Item>dlcpacks:/mpchristmas3/</Item>\r\n" +
        "\t</Paths>\r\n</SMandatoryPacksData>\r\n";

    public string Path { get; } = Directory.CreateTempSubdirectory("gta-").FullName;
    public string GameArchive => System.IO.Path.Combine(Path, "update", "update.rpf");
    public string ModsArchive => System.IO.Path.Combine(Path, "mods", "update", "update.rpf");

    public DlcGameFolder(string dlcList = VanillaList)
    {
        File.WriteAllBytes(System.IO.Path.Combine(Path, "GTA5.exe"), Array.Empty<byte>());
        var rpf = RpfFile.CreateNew(Path, System.IO.Path.Combine("update", "update.rpf"));
        var data = RpfFile.CreateDirectory(RpfFile.CreateDirectory(rpf.Root, "common"), "data");
        RpfFile.CreateFile(data, "dlclist.xml", Encoding.UTF8.GetBytes(dlcList));
    }

    /// <summary>Reopens the archive and returns its dlclist.xml text.</summary>
    public static string ReadList(string archive)
    {
        var rpf = new RpfFile(archive, System.IO.Path.GetFileName(archive));
        rpf.ScanStructure(null, null);
        var entry = rpf.AllEntries.OfType<RpfFileEntry>().Single(e => e.Path.EndsWith("common\\data\\dlclist.xml"));
        return Encoding.UTF8.GetString(rpf.ExtractFile(entry));
    }

    public void Dispose() => Directory.Delete(Path, true);
}
