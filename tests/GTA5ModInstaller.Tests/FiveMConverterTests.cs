/*
 * Tests FiveM conversion in two ways. One test runs both package-processing calls of
 * FiveMConverterViewModel under a Free session and checks that neither produced a converted
 * package and no source file name was set. The other builds a story-mode pack in code, converts it
 * with IFiveMConverter and installs the result into a resources folder. That pack is an OPEN
 * dlc.rpf holding common/data meta files and a nested x64/vehicles.rpf with model and texture
 * files. The test then checks the folder layout and fxmanifest.lua.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using CodeWalker.GameFiles;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// FiveM conversion both ways is a Studio feature; a Free session (the only kind the
/// loopback stand-in grants) is refused before any package is read. Behind that gate the page calls
/// the App's IFiveMConverter, tested here directly.
/// </summary>
[Collection(nameof(PageViewsTests))]
public class FiveMConverterTests
{
    [AvaloniaFact]
    public async Task AFreeSessionIsRefusedBothConversions()
    {
        using var game = new TestGame();
        AppServices.FreeSession();
        var vm = AppServices.Get<FiveMConverterViewModel>();
        string package = Directory.CreateDirectory(Path.Combine(game.Path, "mycar")).FullName;
        File.WriteAllText(Path.Combine(package, "mycar.yft"), "model");

        await AppServices.Confirming(() => vm.ProcessPackageAsync(package));
        await AppServices.Confirming(() => vm.ProcessStoryPackageAsync(package));

        Assert.False(vm.HasConvertedPackage);
        Assert.False(vm.HasStoryConvertedPackage);
        Assert.Equal(string.Empty, vm.SourceFileName);
    }

    [AvaloniaFact]
    public async Task AStoryPackBecomesAFiveMResourceFolder()
    {
        var converter = AppServices.Get<IFiveMConverter>();
        string dir = Directory.CreateTempSubdirectory("fivem-").FullName;
        string pack = Directory.CreateDirectory(Path.Combine(dir, "mypack")).FullName;
        var rpf = RpfFile.CreateNew(pack, "dlc.rpf", RpfEncryption.OPEN);
        var data = RpfFile.CreateDirectory(RpfFile.CreateDirectory(rpf.Root, "common"), "data");
        RpfFile.CreateFile(data, "vehicles.meta", Encoding.UTF8.GetBytes("<modelName>mycar</modelName>"));
        RpfFile.CreateFile(data, "carvariations.xml", Encoding.UTF8.GetBytes("<CVehicleModelInfoVariation/>"));
        // The vehicles archive is created inside x64 of dlc.rpf, so the converter has to read an
        // rpf nested in another to reach the .yft and .ytd.
        var vehicles = RpfFile.CreateNew(RpfFile.CreateDirectory(rpf.Root, "x64"), "vehicles.rpf").Root;
        RpfFile.CreateFile(vehicles, "mycar.yft", Encoding.UTF8.GetBytes("model"));
        RpfFile.CreateFile(vehicles, "mycar.ytd", Encoding.UTF8.GetBytes("textures"));

        var result = await converter.ConvertFromFiveMAsync(pack);
        Assert.True(await converter.InstallConvertedResourceAsync(result, Path.Combine(dir, "resources")));
        // The asserts come after CleanupConversion, so they examine the installed resource once
        // the conversion result has been cleaned up.
        converter.CleanupConversion(result);

        // Inside the resource folder, models are expected under stream and meta files under data.
        string resource = Path.Combine(dir, "resources", "mycar");
        Assert.Equal("Vehicle Mod", result.ModType);
        // Order() sorts the names so the comparison does not depend on the order
        // Directory.GetFiles returns files in.
        Assert.Equal(new[] { "mycar.yft", "mycar.ytd" }, Directory.GetFiles(Path.Combine(resource, "stream")).Select(Path.GetFileName).Order());
        Assert.Equal(new[] { "carvariations.xml", "vehicles.meta" }, Directory.GetFiles(Path.Combine(resource, "data")).Select(Path.GetFileName).Order());
        Assert.Equal("model", File.ReadAllText(Path.Combine(resource, "stream", "mycar.yft")));
        // The manifest has to declare carvariations.xml as a VEHICLE_VARIATION_FILE at its data/
        // path inside the resource.
        Assert.Contains("data_file 'VEHICLE_VARIATION_FILE' 'data/carvariations.xml'", File.ReadAllText(Path.Combine(resource, "fxmanifest.lua")));
        Directory.Delete(dir, true);
    }
}
