using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Installer;
using App.Notifications;
using BindingMetadata;
using Bindings;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// The installers no screen reaches, joined as the App registers them: mod presets (job 30,
/// IModProfileService) and the patchday_custom "SuperMod" pack (job 31, IModInstallService).
/// </summary>
public class NoScreenInstallTests
{
    private readonly AppLogger _logger = new();

    [Fact]
    public async Task PresetCarriesPacksAndScriptsFromOneGameIntoAnother()
    {
        using var from = new TestGame();
        using var to = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var locator = new InstallScanner(_logger);
        var (source, target) = (locator.GetInstallInfo(from.Path), locator.GetInstallInfo(to.Path));
        Directory.CreateDirectory(Path.Combine(source.DlcPacksPath, "mycar"));
        File.WriteAllText(Path.Combine(source.DlcPacksPath, "mycar", Messages.ktu()), "pack");
        Directory.CreateDirectory(source.ScriptsPath);
        File.WriteAllText(Path.Combine(source.ScriptsPath, "Trainer.dll"), "script");
        var backups = new BackupManager(_logger);
        IDlcService2 dlc = new DlcListManager(_logger);
        var history = new ModManager(_logger, backups, dlc);
        var sync = new RpfArchiveSync(_logger);
        IModProfileService presets = new PresetInstaller(_logger, new ModInstallService(_logger, backups, history, sync), dlc, history,
            new ModInstaller(_logger, sync, dlc, history));
        string zip = Path.Combine(from.Path, "preset.zip");

        Assert.True(await presets.SaveModProfileAsync(source, zip, new ModProfile { Name = "Cars", IncludedDlcs = { "mycar" }, IncludesCoreMods = false }));
        Assert.True(await presets.LoadModProfileAsync(target, zip));

        Assert.Equal("pack", File.ReadAllText(Path.Combine(target.DlcPacksPath, "mycar", Messages.ktu())));
        Assert.Equal("script", File.ReadAllText(Path.Combine(target.ScriptsPath, "Trainer.dll")));
        Assert.Contains("<Item>dlcpacks:/mycar/</Item>", TestGame.ReadEntry(to.ModsArchive, "common/data/dlclist.xml"));
        Assert.Contains(await history.LoadHistoryAsync(to.Path), h => h.ModType == ModType.PresetPackage && h.ModName == "Preset: Cars");
    }

    [Fact]
    public async Task SuperModFilesGoIntoTheRegisteredPatchdayCustomPack()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var info = new InstallScanner(_logger).GetInstallInfo(game.Path);
        string file = Path.Combine(game.Path, "handling.meta");
        File.WriteAllText(file, "<CHandlingDataMgr />");
        IDlcService2 dlc = new DlcListManager(_logger);
        IModInstallService superMod = new DlcInstaller(_logger, new RpfArchiveSync(_logger), dlc, new ModManager(_logger, new BackupManager(_logger), dlc));

        Assert.True(await superMod.InstallModFilesAsync(info, new List<string> { file }, "Handling"));

        Assert.Equal("<CHandlingDataMgr />", File.ReadAllText(Path.Combine(info.DlcPacksPath, "patchday_custom", "content_files", "handling.meta")));
        Assert.Contains("<Item>dlcpacks:/patchday_custom/</Item>", TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml"));
    }
}
