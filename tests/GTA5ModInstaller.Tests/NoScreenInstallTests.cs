/*
 * Exercises two installers reached through AppServices alone. The first test sets up a dlc pack
 * and a script in one TestGame, saves a preset zip naming that pack with core mods off, and loads
 * the preset into a second game. It checks that the files were copied, that the pack was added to
 * the mods copy of dlclist.xml, and that a preset history entry was recorded. The second test
 * installs a loose handling.meta with InstallModFilesAsync and checks it lands in
 * patchday_custom/content_files and that the pack is registered in dlclist.xml.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using Bindings;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// The installers no screen reaches, from the App's container: mod presets
/// (IModProfileService) and the patchday_custom "SuperMod" pack (IModInstallService).
/// </summary>
[Collection(nameof(PageViewsTests))]
public class NoScreenInstallTests
{
    [AvaloniaFact]
    public async Task PresetCarriesPacksAndScriptsFromOneGameIntoAnother()
    {
        using var from = new TestGame();
        // The target game carries the vanilla dlclist, because loading the preset must register
        // mycar in its mods copy.
        using var to = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var locator = AppServices.Get<IGameLocator>();
        var (source, target) = (locator.GetInstallInfo(from.Path), locator.GetInstallInfo(to.Path));
        Directory.CreateDirectory(Path.Combine(source.DlcPacksPath, "mycar"));
        File.WriteAllText(Path.Combine(source.DlcPacksPath, "mycar", Messages.ktu()), "pack");
        Directory.CreateDirectory(source.ScriptsPath);
        File.WriteAllText(Path.Combine(source.ScriptsPath, "Trainer.dll"), "script");
        var presets = AppServices.Get<IModProfileService>();
        string zip = Path.Combine(from.Path, "preset.zip");

        // IncludedDlcs names the pack folders the preset carries; Trainer.dll is still expected in
        // the target even with IncludesCoreMods false.
        Assert.True(await presets.SaveModProfileAsync(source, zip, new ModProfile { Name = "Cars", IncludedDlcs = { "mycar" }, IncludesCoreMods = false }));
        Assert.True(await presets.LoadModProfileAsync(target, zip));

        Assert.Equal("pack", File.ReadAllText(Path.Combine(target.DlcPacksPath, "mycar", Messages.ktu())));
        Assert.Equal("script", File.ReadAllText(Path.Combine(target.ScriptsPath, "Trainer.dll")));
        Assert.Contains("<Item>dlcpacks:/mycar/</Item>", TestGame.ReadEntry(to.ModsArchive, "common/data/dlclist.xml"));
        // The history entry's name is "Preset: " followed by the profile name, here "Preset:
        // Cars".
        Assert.Contains(await AppServices.Get<IModHistoryStore>().LoadHistoryAsync(to.Path), h => h.ModType == ModType.PresetPackage && h.ModName == "Preset: Cars");
    }

    [AvaloniaFact]
    public async Task SuperModFilesGoIntoTheRegisteredPatchdayCustomPack()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var info = AppServices.Get<IGameLocator>().GetInstallInfo(game.Path);
        string file = Path.Combine(game.Path, "handling.meta");
        File.WriteAllText(file, "<CHandlingDataMgr />");
        Assert.True(await AppServices.Get<IModInstallService>().InstallModFilesAsync(info, new List<string> { file }, "Handling"));

        Assert.Equal("<CHandlingDataMgr />", File.ReadAllText(Path.Combine(info.DlcPacksPath, "patchday_custom", "content_files", "handling.meta")));
        Assert.Contains("<Item>dlcpacks:/patchday_custom/</Item>", TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml"));
    }
}
