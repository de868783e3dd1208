using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// FiveM conversion both ways (jobs 25, 26) is a Studio feature; a Free session (the only kind the
/// loopback stand-in grants) is refused before any package is read.
/// </summary>
public class FiveMConverterTests
{
    [Fact]
    public async Task AFreeSessionIsRefusedBothConversions()
    {
        using var game = new TestGame();
        var logger = new AppLogger();
        IAuthService auth = new LicenseManager(logger, new LicenseClient(logger));
        auth.ClearCachedCredentials();
        var vm = new FiveMConverterViewModel(new FiveMConverter(logger), new FiveMConverter2(logger), logger, new DialogService(), null, auth);
        string package = Directory.CreateDirectory(Path.Combine(game.Path, "mycar")).FullName;
        File.WriteAllText(Path.Combine(package, "mycar.yft"), "model");

        await vm.ProcessPackageAsync(package);
        await vm.ProcessStoryPackageAsync(package);

        Assert.False(vm.HasConvertedPackage);
        Assert.False(vm.HasStoryConvertedPackage);
        Assert.Equal(string.Empty, vm.SourceFileName);
    }
}
