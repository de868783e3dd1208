/*
 * Tests GameconfigViewModel on a TestGame whose archive holds a generated gameconfig.xml. Build
 * selects the game and starts a Free session before the tests act. Installs are read back from
 * mods_staging/update/update.rpf. The tests cover three cases: a variant chosen from a zip, with a
 * traffic preset applied and one token spent; the built-in config installed; and nothing written
 * when no tokens are left.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using App.Notifications;
using Avalonia.Headless.XUnit;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Gameconfig editor through the App's GameconfigViewModel.</summary>
[Collection(nameof(PageViewsTests))]
public class GameconfigTests
{
    /// <summary>
    /// Builds a minimal gameconfig with two items, HANDLING_FILE and Vehicles, each number stored
    /// in a value attribute; Config(2000, 240) gives handling 2000 and vehicles 240.
    /// </summary>
    private static string Config(int handling, int vehicles) => "<GameconfigFile><gameconfigname>Stock</gameconfigname><GameconfigList>" +
        $"<Item><name>HANDLING_FILE</name><value value=\"{handling}\" /></Item><Item><name>Vehicles</name><value value=\"{vehicles}\" /></Item>" +
        "</GameconfigList></GameconfigFile>";

    private static string Staged(TestGame game) => Path.Combine(game.Path, "mods_staging", "update", "update.rpf");

    /// <summary>
    /// Returns the value attribute of the first Item whose name element equals the given name;
    /// First throws if no item matches.
    /// </summary>
    private static string Value(string xml, string name) => XDocument.Parse(xml).Descendants("Item")
        .First(i => (string)i.Element("name") == name).Element("value").Attribute("value").Value;

    private static (GameconfigViewModel Vm, IAuthService Auth) Build(TestGame game)
    {
        AppServices.Select(game);
        return (AppServices.Get<GameconfigViewModel>(), AppServices.FreeSession());
    }

    [AvaloniaFact]
    public async Task PackageVariantIsEditedAndWrittenIntoTheStagedArchiveForOneTokenWhileVanillaStaysReadable()
    {
        using var game = new TestGame(("gameconfig.xml", Config(2000, 240)));
        var (vm, auth) = Build(game);
        string zip = Path.Combine(game.Path, "pack.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            foreach (var (folder, handling) in new[] { ("2x traffic", 12000), ("1x traffic", 8000) })
                using (var w = new StreamWriter(archive.CreateEntry(folder + "/gameconfig.xml").Open()))
                    w.Write(Config(handling, 240));

        await vm.ProcessFileDropAsync(zip);
        Assert.True(vm.HasMultipleVariants);
        // The zip holds "2x traffic" at 12000 and "1x traffic" at 8000, and the loaded variant
        // reads 8000.
        Assert.Equal(8000, vm.HandlingData);
        vm.SelectedTrafficPreset = vm.TrafficPresets[3];
        await AppServices.Confirming(() => vm.InstallToGameCommand.ExecuteAsync(null));
        await AppServices.Confirming(() => vm.ReloadFromVanillaGameCommand.ExecuteAsync(null));

        var written = TestGame.ReadEntry(Staged(game), "common/data/gameconfig.xml");
        Assert.Equal("8000", Value(written, "HANDLING_FILE"));
        // Under the fourth traffic preset, Vehicles goes from 240 to 360, 1.5 times, while
        // handling keeps the variant's 8000.
        Assert.Equal("360", Value(written, "Vehicles"));
        Assert.Single(Directory.GetFiles(Path.Combine(game.Path, "Backups", "Gameconfigs")));
        // The Free session starts with five tokens, and four remain: the install spent one and the
        // reload from vanilla spent none.
        Assert.Equal(4, auth.GetTokensRemaining());
        // After the reload, the view model shows the game's own 2000 again.
        Assert.Equal(2000, vm.HandlingData);
    }

    [AvaloniaFact]
    public async Task ShippedGameconfigIsListedLoadedAndInstalled()
    {
        using var game = new TestGame(("gameconfig.xml", Config(2000, 240)));
        var (vm, _) = Build(game);

        await vm.InitializeAsync();
        // InitializeAsync lists exactly one built-in config, build 3095, and loads it without any
        // file being dropped.
        Assert.Equal("3095", Assert.Single(vm.BuiltinConfigs).Version);
        Assert.Equal("Gameconfig (Build 3095)", vm.LoadedFileName);
        await AppServices.Confirming(() => vm.InstallToGameCommand.ExecuteAsync(null));

        var written = XDocument.Parse(TestGame.ReadEntry(Staged(game), "common/data/gameconfig.xml"));
        Assert.Equal("3095", written.Root.Element("version").Value);
        // The installed handling value is 4000, taken from the built-in config and not from the
        // game's 2000.
        Assert.Equal("4000", Value(written.ToString(), "HANDLING_FILE"));
    }

    [AvaloniaFact]
    public async Task NoTokensLeftWritesNothing()
    {
        using var game = new TestGame(("gameconfig.xml", Config(2000, 240)));
        var (vm, auth) = Build(game);
        // Calling CheckFeatureAccess until it returns false spends every token the Free session
        // has left.
        while (auth.CheckFeatureAccess(1, "other")) { }
        vm.IsModdedConfigInstalled = false; // the shared view model only ever sets it

        await AppServices.Confirming(() => vm.ReloadFromVanillaGameCommand.ExecuteAsync(null));
        await AppServices.Confirming(() => vm.InstallToGameCommand.ExecuteAsync(null));

        // No staged archive exists afterwards, so neither command wrote anything once the tokens
        // were gone.
        Assert.False(File.Exists(Staged(game)));
        Assert.False(vm.IsModdedConfigInstalled);
    }
}
