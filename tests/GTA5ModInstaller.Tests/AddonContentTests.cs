/*
 * Each test drops files into a folder under a throwaway game, stages them with one of the view
 * model's Process...DropAsync methods, runs the matching install command, and then reads back the
 * resulting archives, dlclist.xml, the staged and installed lists and the Free session's token
 * count. The view model, the auth service and the logger come from AppServices, which the
 * constructor points at this test's game before any drop is handled. Dispose removes the JSON
 * libraries that installs leave next to the test binaries, so no test sees another's installs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Ped, add-on DLC map, YMAP and Menyoo map installs through the App's
/// AddonManagerViewModel, for a Free session. Peds and YMAPs go into the shared base pack
/// (dlcpacks/Messages.ktw()/Messages.ktu()), which the install makes and registers.
/// </summary>
[Collection(nameof(PageViewsTests))]
public class AddonContentTests : IDisposable
{
    /// <summary>
    /// The game starts with the vanilla dlclist.xml, so the registration checks only find items the
    /// install itself added.
    /// </summary>
    private readonly TestGame _game = new(("dlclist.xml", DlcListTests.VanillaList));
    private readonly string _drop;
    /// <summary>
    /// The same service whose remaining tokens the tests read and whose CheckFeatureAccess they
    /// call to use tokens up.
    /// </summary>
    private readonly IAuthService _auth = AppServices.FreeSession();
    private readonly AddonManagerViewModel _vm = AppServices.Get<AddonManagerViewModel>();

    public AddonContentTests()
    {
        _drop = Directory.CreateDirectory(Path.Combine(_game.Path, "drop")).FullName;
        // Installs write under this game's path from here on.
        AppServices.Select(_game);
    }

    /// <summary>
    /// The shared base pack's archive file, which exists only after a ped or YMAP install has made
    /// it.
    /// </summary>
    private string SharedPack => Path.Combine(_game.Path, "mods", "update", "x64", "dlcpacks", Messages.ktw(), Messages.ktu());
    private string DlcList => TestGame.ReadEntry(_game.ModsArchive, "common/data/dlclist.xml");

    /// <summary>
    /// Opens the archive, takes the one child archive with the given name (Single throws on none or
    /// several) and returns the names of its file entries.
    /// </summary>
    private static string[] NestedNames(string archive, string nested)
    {
        var rpf = new RpfFile(archive, Path.GetFileName(archive));
        rpf.ScanStructure(null, null);
        return rpf.Children.Single(c => c.Name == nested).AllEntries.OfType<RpfFileEntry>().Select(e => e.Name).ToArray();
    }

    /// <summary>
    /// The content is placeholder text, since the checks look only at names; the full paths are
    /// returned for callers that stage files rather than the folder.
    /// </summary>
    private string[] Drop(params string[] names)
    {
        foreach (var name in names) File.WriteAllText(Path.Combine(_drop, name), "model");
        return names.Select(n => Path.Combine(_drop, n)).ToArray();
    }

    [AvaloniaFact]
    public async Task DroppedPedFilesArePackedIntoTheSharedPackForOneToken()
    {
        Drop("hero.ydd", "hero.yft", "hero.ytd");

        // The folder itself is dropped, and the three files sharing the name hero are staged as
        // one ped.
        await _vm.ProcessPedDropAsync(new[] { _drop });
        await _vm.InstallStagedPedCommand.ExecuteAsync(null);

        Assert.Equal(new[] { "hero.ydd", "hero.yft", "hero.ytd" }, NestedNames(SharedPack, "peds.rpf").OrderBy(n => n));
        Assert.Contains("<Name>hero</Name>", TestGame.ReadEntry(SharedPack, "common/data/peds.meta"));
        Assert.Contains($"<Item>dlcpacks:/{Messages.ktw()}/</Item>", DlcList);
        Assert.Empty(_vm.StagedPeds);
        // Three files of one ped cost a single token: 4 are left afterwards.
        Assert.Equal(4, _auth.GetTokensRemaining());
    }

    [AvaloniaFact]
    public async Task UninstallingAPedRemovesOnlyItsOwnFilesFromTheSharedPack()
    {
        await _vm.ProcessPedDropAsync(Drop("hero.ydd", "hero.ytd"));
        await _vm.InstallStagedPedCommand.ExecuteAsync(null);
        await _vm.ProcessPedDropAsync(Drop("heroine.ydd"));
        await _vm.InstallStagedPedCommand.ExecuteAsync(null);

        // Only hero.ydd and hero.ytd go; heroine.ydd, added by the second install, stays in
        // peds.rpf.
        await _vm.UninstallPedCommand.ExecuteAsync(_vm.InstalledPeds.Single(p => p.Name == "hero"));

        Assert.Equal(new[] { "heroine.ydd" }, NestedNames(SharedPack, "peds.rpf"));
    }

    [AvaloniaFact]
    public async Task TheSixthInstallOfAFreeDayIsRefusedAndInstallsNothing()
    {
        Drop("hero.ydd");
        // Five install checks use up the day, so the install that follows is refused.
        for (int i = 0; i < 5; i++) _auth.CheckFeatureAccess(1, "install");

        await _vm.ProcessPedDropAsync(new[] { _drop });
        await _vm.InstallStagedPedCommand.ExecuteAsync(null);

        // A refused install makes no shared pack and leaves the ped staged.
        Assert.False(File.Exists(SharedPack));
        Assert.Single(_vm.StagedPeds);
    }

    [AvaloniaFact]
    public async Task AFreeSessionStagesOnlyTheFirstOfTwoPeds()
    {
        Drop("hero.ydd", "villain.ydd");

        await _vm.ProcessPedDropAsync(new[] { _drop });

        // A Free session keeps one of the two peds and logs a warning that names the one it kept.
        var kept = Assert.Single(_vm.StagedPeds);
        Assert.Contains(AppServices.Get<ILogger>().GetEntries(), e => e.Level == LogLevel.Warning && e.Message.Contains($"'{kept.Name}'"));
    }

    [AvaloniaFact]
    public async Task DroppedAddonMapPackIsCopiedUnderItsNameAndRegistered()
    {
        string source = Path.Combine(_drop, "mymap");
        // A real RPF with a setup2.xml is built; mymap is both its folder name and its nameHash,
        // so the install path below fits either.
        var pack = RpfFile.CreateNew(source, "dlc.rpf");
        RpfFile.CreateFile(pack.Root, "setup2.xml", Encoding.UTF8.GetBytes("<SSetupData><deviceName>dlc_mymap</deviceName><nameHash>mymap</nameHash></SSetupData>"));

        await _vm.ProcessAddonMapDropAsync(new[] { Path.Combine(source, "dlc.rpf") });
        await _vm.InstallStagedAddonMapCommand.ExecuteAsync(null);

        string installed = Path.Combine(_game.Path, "mods", "update", "x64", "dlcpacks", "mymap", Messages.ktu());
        // The pack is copied unchanged, byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(source, "dlc.rpf")), File.ReadAllBytes(installed));
        Assert.Contains("<Item>dlcpacks:/mymap/</Item>", DlcList);
        Assert.Equal(4, _auth.GetTokensRemaining());
    }

    [AvaloniaFact]
    public async Task DroppedYmapIsPackedIntoTheSharedPacksMapArchive()
    {
        // A YMAP goes into maps.rpf inside the shared pack, which is registered in the same way as
        // for peds.
        await _vm.ProcessYmapMapDropAsync(Drop("beach.ymap"));
        await _vm.InstallStagedYmapMapCommand.ExecuteAsync(null);

        Assert.Equal(new[] { "beach.ymap" }, NestedNames(SharedPack, "maps.rpf"));
        Assert.Contains($"<Item>dlcpacks:/{Messages.ktw()}/</Item>", DlcList);
        Assert.Equal(4, _auth.GetTokensRemaining());
    }

    [AvaloniaFact]
    public async Task DroppedMenyooMapIsInstalledIntoTheSpoonerFolderForOneToken()
    {
        var xml = Path.Combine(_drop, "beach_party.xml");
        File.WriteAllText(xml, "<SpoonerPlacements />");

        await _vm.ProcessMenyooMapDropAsync(new[] { xml });
        await _vm.InstallStagedMenyooMapCommand.ExecuteAsync(null);

        // The XML lands in menyooStuff/Spooner unchanged and is listed under its name without the
        // extension.
        Assert.Equal("<SpoonerPlacements />", File.ReadAllText(Path.Combine(_game.Path, "menyooStuff", "Spooner", "beach_party.xml")));
        Assert.Empty(_vm.StagedMenyooMaps);
        Assert.Contains(_vm.InstalledMaps, m => m.Name == "beach_party");
        Assert.Equal(4, _auth.GetTokensRemaining());
    }

    [AvaloniaFact]
    public async Task DroppedFolderOfMenyooMapsIsInstalledAndUninstalledAgain()
    {
        string folder = Directory.CreateDirectory(Path.Combine(_drop, "party")).FullName;
        File.WriteAllText(Path.Combine(folder, "beach.xml"), "<SpoonerPlacements />");
        File.WriteAllText(Path.Combine(folder, "pier.xml"), "<SpoonerPlacements />");
        string spooner = Path.Combine(_game.Path, "menyooStuff", "Spooner");

        await _vm.ProcessMenyooMapDropAsync(new[] { folder });
        await _vm.InstallStagedMenyooMapCommand.ExecuteAsync(null);
        Assert.Equal(new[] { "beach.xml", "pier.xml" }, Directory.GetFiles(spooner).Select(Path.GetFileName).OrderBy(n => n));

        // Both files of the dropped folder form a single MenyooXml map, and uninstalling it
        // removes both.
        await _vm.UninstallMapCommand.ExecuteAsync(_vm.InstalledMaps.Single(m => m.MapType == MapType.MenyooXml));
        Assert.Empty(Directory.GetFiles(spooner));
    }

    public void Dispose()
    {
        // File.Delete does not throw when the file is absent, so tests that installed nothing are
        // cleaned up the same way.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "installed_peds.json"));
        File.Delete(Path.Combine(AppContext.BaseDirectory, "MapModLibrary.json"));
        _game.Dispose();
    }
}
