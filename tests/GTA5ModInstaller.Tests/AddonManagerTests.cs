using System;
using System.IO;
using System.Threading.Tasks;
using App.Installer;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Jobs of the add-on manager, through the view model built as the App builds it.</summary>
public class AddonManagerTests : IDisposable
{
    private readonly string _drop = Directory.CreateTempSubdirectory("drop-").FullName;
    private readonly string _mapLibrary = Path.Combine(AppContext.BaseDirectory, "MapModLibrary.json");

    [Fact]
    public async Task DroppedMenyooMapIsInstalledIntoTheSpoonerFolderForOneToken()
    {
        using var game = new TestGame();
        var logger = new AppLogger();
        IAuthService auth = new LicenseManager(logger, new LicenseClient(logger));
        auth.ClearCachedCredentials();
        var locator = new InstallScanner(logger);
        locator.SelectedInstall = locator.GetInstallInfo(game.Path);
        // DlcListManager (IDlcService2) is not in this branch; the Menyoo path never calls it.
        IDlcService2 dlc = null;
        var history = new ModManager(logger, new BackupManager(logger), dlc);
        var sync = new RpfArchiveSync(logger);
        var gen9 = new Gen9ConversionService(logger);
        var vm = new AddonManagerViewModel(
            new VehicleModInstaller(logger, sync, dlc, history, gen9, locator),
            new PedModInstaller(logger, sync, dlc, history, gen9),
            new MapModInstaller(logger, sync, dlc, history, gen9),
            new WeaponModManager(logger, sync, dlc, history, gen9),
            new ScriptModInstaller(logger, history),
            history, locator, logger, auth);
        var xml = Path.Combine(_drop, "beach_party.xml");
        File.WriteAllText(xml, "<SpoonerPlacements />");

        await vm.ProcessMenyooMapDropAsync(new[] { xml });
        await vm.InstallStagedMenyooMapCommand.ExecuteAsync(null);

        Assert.Equal("<SpoonerPlacements />", File.ReadAllText(Path.Combine(game.Path, "menyooStuff", "Spooner", "beach_party.xml")));
        Assert.Empty(vm.StagedMenyooMaps);
        Assert.Contains(vm.InstalledMaps, m => m.Name == "beach_party");
        Assert.Equal(4, auth.GetTokensRemaining());
    }

    public void Dispose()
    {
        File.Delete(_mapLibrary);
        Directory.Delete(_drop, true);
    }
}
