using System.IO;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// FiveM conversion both ways (jobs 25, 26) is a Studio feature; a Free session (the only kind the
/// loopback stand-in grants) is refused before any package is read.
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
}
