/*
 * Installs a generated .oiv package through IOivService and checks where each part lands. Manifest
 * writes a manifest whose element and attribute names come from the M table and adds the content
 * folder with x.txt and dlclist_extra.xml. It then zips the folder to test.oiv and loads it with
 * LoadOivManifestAsync. The first test expects three results: a loose file copied into the game
 * folder, a file added to the mods copy of update.rpf, and an XML edit applied there, while the
 * game archive gains no extra.xml. The second test expects an archive that may not be created to
 * fail the install and leave no folders behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using App.Notifications;
using Avalonia.Headless.XUnit;
using Bindings;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using Xunit;
using M = BindingMetadata.Messages;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Installing an .oiv package through the service the App registers as IOivService. The
/// package's element and attribute names come through the placeholder table, as PackageLoader reads
/// them. The package is a zip file loaded as the OIV tab loads it (LoadOivManifestAsync, PackageLoader.Open).
/// </summary>
[Collection(nameof(PageViewsTests))]
public class OivInstallTests : IDisposable
{
    /// <summary>
    /// The game's dlclist starts with one pack, mpbeach, so the test can tell that the edit
    /// appended an item rather than replacing the list.
    /// </summary>
    private readonly TestGame _game = new(("dlclist.xml", "<SMandatoryPacksData>\n  <Paths>\n    <Item>dlcpacks:/mpbeach/</Item>\n  </Paths>\n</SMandatoryPacksData>\n"));
    private readonly string _package = Directory.CreateTempSubdirectory("oiv-").FullName;

    [AvaloniaFact]
    public async Task PackageFilesAndXmlEditLandInTheGameFolderAndTheModsCopyOfTheArchive()
    {
        var manifest = await Manifest(
            $"<{M.lbh()} {M.lbt()}=\"x.txt\">scripts/x.txt</{M.lbh()}>" +
            $"<{M.lbg()} {M.lbo()}=\"mods/update/update.rpf\" {M.lbr()}=\"True\" {M.lbp()}=\"{M.lbq()}\">" +
            $"<{M.lbh()} {M.lbt()}=\"dlclist_extra.xml\">common/data/extra.xml</{M.lbh()}>" +
            $"<{M.lbi()} {M.lbo()}=\"common/data/dlclist.xml\"><{M.lbh()} {M.lcb()}=\"/SMandatoryPacksData/Paths\"><Item>dlcpacks:/extra/</Item></{M.lbh()}></{M.lbi()}>" +
            $"</{M.lbg()}>");

        bool ok = await Service().InstallOivSelectionAsync(new GameInstallInfo { GamePath = _game.Path }, manifest);

        Assert.True(ok);
        Assert.Equal("loose", File.ReadAllText(Path.Combine(_game.Path, "scripts", "x.txt")));
        var mods = Open(_game.ModsArchive);
        Assert.Equal("<extra/>", Read(mods, "extra.xml"));
        var dlclist = new XmlDocument();
        dlclist.LoadXml(Read(mods, "dlclist.xml"));
        // The list has to read mpbeach and then extra, so the edit appended its Item under
        // /SMandatoryPacksData/Paths and kept the existing one.
        Assert.Equal(new[] { "dlcpacks:/mpbeach/", "dlcpacks:/extra/" },
            dlclist.SelectNodes("/SMandatoryPacksData/Paths/Item")!.Cast<XmlNode>().Select(n => n.InnerText));
        // Find returns null when no entry matches, which shows the archive changes went only into
        // the mods copy.
        Assert.Null(Open(_game.GameArchive).AllEntries!.Find(e => e.Name == "extra.xml"));
    }

    [AvaloniaFact]
    public async Task MissingArchiveThatMayNotBeCreatedFailsTheInstall()
    {
        var manifest = await Manifest(
            $"<{M.lbg()} {M.lbo()}=\"update/x64/dlcpacks/none/dlc.rpf\" {M.lbr()}=\"False\">" +
            $"<{M.lbh()} {M.lbt()}=\"x.txt\">x.txt</{M.lbh()}></{M.lbg()}>");

        Assert.False(await Service().InstallOivSelectionAsync(new GameInstallInfo { GamePath = _game.Path }, manifest));
        // No mods/update/x64 folder remains, so the failed install created no directories toward
        // the missing archive.
        Assert.False(Directory.Exists(Path.Combine(_game.Path, "mods", "update", "x64")));
    }

    private static IOivService Service() => AppServices.Get<IOivService>();

    /// <summary>A package file whose manifest's content node holds the given entries, loaded by the service.</summary>
    private async Task<OivManifest> Manifest(string contentEntries)
    {
        // src is the folder ZipFile.CreateFromDirectory zips, so the manifest and content folder
        // sit at the top level of the .oiv.
        string root = Directory.CreateDirectory(Path.Combine(_package, "src")).FullName;
        File.WriteAllText(Path.Combine(root, M.kzq()),
            $"<{M.kqp()} version=\"2.2\" target=\"Five\"><{M.lae()}><{M.lal()}>Test</{M.lal()}></{M.lae()}>" +
            $"<{M.kzp()}>{contentEntries}</{M.kzp()}></{M.kqp()}>");
        // The content folder takes the same M name as the manifest's content node, and the
        // entries' source paths x.txt and dlclist_extra.xml are looked up inside it.
        string content = Directory.CreateDirectory(Path.Combine(root, M.kzp())).FullName;
        File.WriteAllText(Path.Combine(content, "x.txt"), "loose");
        File.WriteAllText(Path.Combine(content, "dlclist_extra.xml"), "<extra/>");
        string file = Path.Combine(_package, "test.oiv");
        ZipFile.CreateFromDirectory(root, file);
        return (await Service().LoadOivManifestAsync(file))!;
    }

    private static RpfFile Open(string path)
    {
        var rpf = new RpfFile(path, Path.GetFileName(path));
        // ScanStructure has to run before Root and AllEntries are filled; asserting Root non-null
        // stops the test here if the scan failed.
        rpf.ScanStructure(null, null);
        Assert.NotNull(rpf.Root);
        return rpf;
    }

    private static string Read(RpfFile rpf, string name) =>
        Encoding.UTF8.GetString(rpf.ExtractFile((RpfFileEntry)rpf.AllEntries!.Single(e => e.Path.EndsWith(@"\common\data\" + name)))!);

    public void Dispose()
    {
        _game.Dispose();
        Directory.Delete(_package, true);
    }
}
