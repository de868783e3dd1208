using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using Bindings;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Add-on vehicle install through the VehicleModInstaller the App registers as IVehicleModService.</summary>
[Collection(nameof(PageViewsTests))]
public class VehicleInstallTests
{
    [AvaloniaFact]
    public async Task AddonPackIsCopiedUnderItsSpawnNameAndRegistered()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        // The pack file carries the name the installer looks for (Messages.ktu(), the placeholder
        // of the pack file name); ImportVehicleModAsync accepts no file while the extension names
        // are placeholders, so the item is the one it builds for an add-on.
        string src = Path.Combine(game.Path, "drop", "mycar");
        var pack = RpfFile.CreateNew(src, Messages.ktu());
        RpfFile.CreateFile(pack.Root, "setup2.xml", Encoding.UTF8.GetBytes("<SSetupData><deviceName>dlc_mycar</deviceName><nameHash>mycar</nameHash></SSetupData>"));
        RpfFile.CreateFile(pack.Root, "content.xml", Encoding.UTF8.GetBytes("<CDataFileMgr__ContentsOfDataFileXml />"));
        var item = new VehicleModItem { Name = "My Car", SpawnName = "mycar", InstallMode = VehicleInstallMode.Addon, SourcePath = src };

        try
        {
            Assert.True(await AppServices.Get<IVehicleModService>().InstallVehicleModAsync(AppServices.Select(game), item));
        }
        finally
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, Messages.ndq()));
        }

        string installed = Path.Combine(game.Path, "mods", "update", "x64", "dlcpacks", "mycar", Messages.ktu());
        Assert.Equal(File.ReadAllBytes(Path.Combine(src, Messages.ktu())), File.ReadAllBytes(installed));
        Assert.Contains("<Item>dlcpacks:/mycar/</Item>", TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml"));
    }
}
