/*
 * Tests HandlingService on a two-vehicle handling.meta text. Each test loads with
 * LoadHandlingFromPathAsync, edits one vehicle object, builds new XML from the container's raw
 * text with ApplyChangesToXml and saves with SaveHandlingAsync. A reload then checks the edited
 * value and a value left alone. A plain .meta is saved in place with a .bak of the old text, and a
 * meta inside an addon's dlc.rpf is saved back into the rpf. A zip is read, but its save returns
 * false and leaves its bytes unchanged. Each test works in its own temporary folder, which Dispose
 * deletes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using CodeWalker.GameFiles;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Handling editor through the HandlingFileService the App registers as HandlingService.</summary>
[Collection(nameof(PageViewsTests))]
public class HandlingServiceTests : IDisposable
{
    /// <summary>
    /// CARONE carries mass and drive gears and CARTWO mass and front drive bias, so each test can
    /// check one field it edits and one it leaves.
    /// </summary>
    private const string Meta =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<CHandlingDataMgr>\n  <HandlingData>\n" +
        "    <Item type=\"CHandlingData\">\n      <handlingName>CARONE</handlingName>\n      <fMass value=\"1500.000000\" />\n" +
        "      <nInitialDriveGears value=\"6\" />\n    </Item>\n" +
        "    <Item type=\"CHandlingData\">\n      <handlingName>CARTWO</handlingName>\n      <fMass value=\"2000.000000\" />\n" +
        "      <fDriveBiasFront value=\"0.200000\" />\n    </Item>\n  </HandlingData>\n</CHandlingDataMgr>\n";

    private readonly string _dir = Directory.CreateTempSubdirectory("handling-").FullName;
    private readonly HandlingService _service = AppServices.Get<HandlingService>();

    [AvaloniaFact]
    public async Task EditedValueOfAMetaFileIsSavedInPlace()
    {
        string path = Path.Combine(_dir, "handling.meta");
        File.WriteAllText(path, Meta);

        var container = await _service.LoadHandlingFromPathAsync(path);
        var car = container.Vehicles.Single(v => v.HandlingName == "CARTWO");
        car.Mass = 1234.5f;
        // ApplyChangesToXml returns the new text built from RawXmlContent with the car's changes;
        // SaveHandlingAsync is what writes that text to disk.
        Assert.True(await _service.SaveHandlingAsync(container, _service.ApplyChangesToXml(container.RawXmlContent, car)));

        var reloaded = await _service.LoadHandlingFromPathAsync(path);
        Assert.Equal(new[] { "CARONE", "CARTWO" }, reloaded.Vehicles.Select(v => v.HandlingName));
        Assert.Equal(1234.5f, reloaded.Vehicles[1].Mass);
        // DriveBiasFront still reading 0.2 shows the save kept the vehicle's unedited values.
        Assert.Equal(0.2f, reloaded.Vehicles[1].DriveBiasFront);
        Assert.Equal(1500f, reloaded.Vehicles[0].Mass);
        // The .bak file holds exactly the text the meta had before the save.
        Assert.Equal(Meta, File.ReadAllText(path + ".bak"));
    }

    [AvaloniaFact]
    public async Task InstalledAddonPackIsListedAndSavedInsideItsRpf()
    {
        // The pack sits under mods/update/x64/dlcpacks/mycar below the folder
        // GetInstalledAddonsAsync scans, and its folder name becomes the addon's Headline.
        string packDir = Path.Combine(_dir, "mods", "update", "x64", "dlcpacks", "mycar");
        var rpf = RpfFile.CreateNew(packDir, "dlc.rpf");
        var dataDir = RpfFile.CreateDirectory(RpfFile.CreateDirectory(rpf.Root, "common"), "data");
        RpfFile.CreateFile(dataDir, "handling.meta", Encoding.UTF8.GetBytes(Meta));

        var addon = Assert.Single(await _service.GetInstalledAddonsAsync(_dir));
        Assert.Equal("mycar", addon.Headline);
        // addon.Phone holds the path that LoadHandlingFromPathAsync opens for this addon.
        var container = await _service.LoadHandlingFromPathAsync(addon.Phone);
        // The container records where inside the rpf the meta was found, which is the entry the
        // save writes back to.
        Assert.Equal("common/data/handling.meta", container.InternalHandlingPathInRpf);
        container.Vehicles[0].InitialDriveGears = 7;
        Assert.True(await _service.SaveHandlingAsync(container, _service.ApplyChangesToXml(container.RawXmlContent, container.Vehicles[0])));

        var reloaded = await _service.LoadHandlingFromPathAsync(addon.Phone);
        Assert.Equal(7, reloaded.Vehicles[0].InitialDriveGears);
        // The second vehicle's mass still reading 2000 shows the rest of the meta inside the rpf
        // survived the save.
        Assert.Equal(2000f, reloaded.Vehicles[1].Mass);
    }

    [AvaloniaFact]
    public async Task HandlingInsideAZipIsReadButNotSavedBackIntoIt()
    {
        string zipPath = Path.Combine(_dir, "mod.zip");
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("data/handling.meta").Open()))
            writer.Write(Meta);
        byte[] before = File.ReadAllBytes(zipPath);

        var container = await _service.LoadHandlingFromPathAsync(zipPath);
        Assert.Equal("archive", container.ContainerType);
        Assert.Equal(2, container.Vehicles.Count);

        // For an archive container the save returns false even when given the unchanged XML.
        Assert.False(await _service.SaveHandlingAsync(container, container.RawXmlContent));
        Assert.Equal(before, File.ReadAllBytes(zipPath));
    }

    public void Dispose() => Directory.Delete(_dir, true);
}
