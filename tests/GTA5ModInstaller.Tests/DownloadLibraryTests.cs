/*
 * Serves a temporary folder through a local StandInServer, runs the Replace Mod view model's
 * download command on one DownloadModItem, and checks two things: the downloaded bytes match the
 * served file, and the file's path is recorded in download_library.json beside the test binaries.
 * The finally block removes the library file, the download and the served folder so later tests in
 * the shared collection start clean.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.ViewModels;
using Servers;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>The Replace Mod tab's download library: a mod's link is downloaded through FileDownloader (served on loopback).</summary>
[Collection(nameof(PageViewsTests))]
public class DownloadLibraryTests
{
    [AvaloniaFact]
    public async Task AModIsDownloadedFromItsLinkAndKeptInTheLibrary()
    {
        var served = Directory.CreateTempSubdirectory("served-").FullName;
        File.WriteAllBytes(Path.Combine(served, "car.zip"), new byte[] { 0x50, 0x4B, 3, 4, 1, 2, 3, 4 });
        using var server = StandInServer.Start(0, served);
        var vm = AppServices.Get<ReplaceModViewModel>();
        var mod = new DownloadModItem { Name = "car", DownloadUrl = server.BaseUrl + "car.zip" };
        vm.Mods.Add(mod);
        try
        {
            await vm.DownloadCommand.ExecuteAsync(mod);

            // Status is the failure message, so a failed download reports the item's own status
            // text.
            Assert.True(mod.IsDownloaded, mod.Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(served, "car.zip")), File.ReadAllBytes(mod.DownloadedFilePath));
            // Doubled backslashes in the saved text are collapsed to single ones so that Contains
            // can match DownloadedFilePath as written.
            Assert.Contains(mod.DownloadedFilePath, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "download_library.json")).Replace("\\\\", "\\"));
        }
        finally
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "download_library.json"));
            if (File.Exists(mod.DownloadedFilePath)) File.Delete(mod.DownloadedFilePath);
            Directory.Delete(served, true);
        }
    }
}
