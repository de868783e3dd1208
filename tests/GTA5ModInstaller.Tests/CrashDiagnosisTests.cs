/*
 * Each test gets its own temporary game folder holding an empty GTA5.exe, plus a GameInstallInfo
 * that points at it; Dispose deletes the folder. Two tests run CrashDiagnosisService against a
 * planted ScriptHookVDotNet log, or against an update.rpf whose dlclist names a pack with no
 * folder. Both clear the crash history before asserting. The third test compares and updates the
 * file named by Messages.ScriptHookVFileName through IScriptHookUpdater, using a repository folder
 * it creates and removes itself.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using Bindings;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Crash diagnosis and history through the service the App registers as CrashDiagnosisService,
/// and the ScriptHookV comparison of the Game Doctor through its IScriptHookUpdater.
/// </summary>
[Collection(nameof(PageViewsTests))]
public class CrashDiagnosisTests : IDisposable
{
    private readonly string _game = Directory.CreateTempSubdirectory("gta-").FullName;
    private readonly GameInstallInfo _info;

    public CrashDiagnosisTests()
    {
        // Only the file's presence matters to these tests; it is written empty.
        File.WriteAllBytes(Path.Combine(_game, "GTA5.exe"), Array.Empty<byte>());
        _info = new GameInstallInfo { GamePath = _game };
    }

    [AvaloniaFact]
    public async Task ScriptCrashInTheDotNetLogIsFoundKeptAndCleared()
    {
        Directory.CreateDirectory(Path.Combine(_game, "scripts"));
        string script = Path.Combine(_game, "scripts", "TrafficMod.dll");
        File.WriteAllBytes(script, Array.Empty<byte>());
        // The log gives the script's full path when it loads, then a fatal exception whose stack
        // starts in TrafficMod.Main. The asserts expect the diagnosis to tie the crash to
        // TrafficMod.dll at that path and to report the exception type as ExceptionCode.
        File.WriteAllText(Path.Combine(_game, "ScriptHookVDotNet.log"),
            "[20:14:02] [INFO] Loading scripts from '" + script + "' ...\n" +
            "[20:15:40] [ERROR] Caught fatal unhandled exception:\n" +
            "System.NullReferenceException: Object reference not set to an instance of an object.\n" +
            "   at TrafficMod.Main.OnTick(Object sender, EventArgs e)\n" +
            "   at SHVDN.Script.MainLoop()\n" +
            "[20:15:40] [WARNING] Aborted script TrafficMod.Main.\n");
        var service = AppServices.Get<CrashDiagnosisService>();

        var result = await service.RunDiagnosticsAsync(_info, false);
        // A second run over the same log must still leave a single history entry, so the same
        // crash is not recorded twice.
        await service.RunDiagnosticsAsync(_info, false);
        var history = await service.GetRecentCrashHistoryAsync(_game);
        // History is cleared before any assert runs, so a failing assert cannot leave records
        // behind; GetCrashHistoryAsync is then expected to return nothing.
        await service.ClearCrashHistoryAsync(_game);

        Assert.True(result.HasCrashDetected);
        Assert.Equal(CrashIssueCategory.ScriptHookVDotNetCrash, result.IssueCategory);
        Assert.Equal("TrafficMod.dll", result.FaultModuleName);
        Assert.Equal(script, result.FaultFilePath);
        Assert.Equal("System.NullReferenceException", result.ExceptionCode);
        Assert.Equal("TrafficMod.dll", Assert.Single(history).FaultModuleName);
        Assert.Empty(await service.GetCrashHistoryAsync(_game));
    }

    [AvaloniaFact]
    public async Task PackDeclaredInDlcListWithoutFolderIsReported()
    {
        // Only the dlclist.xml inside this archive names mycar, and no folder for it is created,
        // so the diagnosis must report mycar as an orphan pack.
        var rpf = RpfFile.CreateNew(_game, Path.Combine("update", "update.rpf"));
        var data = RpfFile.CreateDirectory(RpfFile.CreateDirectory(rpf.Root!, "common"), "data");
        RpfFile.CreateFile(data, "dlclist.xml", Encoding.UTF8.GetBytes(
            "<SMandatoryPacksData><Paths><Item>dlcpacks:/mycar/</Item></Paths></SMandatoryPacksData>"));
        var service = AppServices.Get<CrashDiagnosisService>();

        var result = await service.RunDiagnosticsAsync(_info, false);
        await service.ClearCrashHistoryAsync(_game);

        Assert.Equal(CrashIssueCategory.MissingDlcFolder, result.IssueCategory);
        Assert.Equal(new[] { "mycar" }, result.OrphanDlcs);
    }

    [AvaloniaFact]
    public async Task OlderInstalledScriptHookIsUpdatedFromTheToolCopy()
    {
        // Two managed assemblies stand in for the two ScriptHookV.dll builds: their file versions
        // are readable here (xunit.assert 2.x, Newtonsoft.Json 13.x).
        string repo = Path.Combine(AppContext.BaseDirectory, Messages.mcw(), "shv-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(repo);
        try
        {
            // The installed file's version (2.x) is compared with the repository file's (13.x),
            // which makes RepoIsNewer true. After the update copies the newer file in, the
            // versions compare equal and RepoIsNewer turns false.
            File.Copy(typeof(Assert).Assembly.Location, Path.Combine(_game, Messages.ScriptHookVFileName()));
            File.Copy(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location, Path.Combine(repo, Messages.ScriptHookVFileName()));
            var updater = AppServices.Get<IScriptHookUpdater>();

            var before = updater.CompareScriptHookVersions(_info);
            bool applied = await updater.UpdateScriptHookAsync();

            Assert.True(before.RepoIsNewer);
            Assert.StartsWith("2.", before.InstalledVersionString);
            Assert.StartsWith("13.", before.RepoVersionString);
            Assert.True(applied);
            Assert.False(updater.CompareScriptHookVersions(_info).RepoIsNewer);
        }
        finally
        {
            Directory.Delete(repo, true);
        }
    }

    /// <summary>
    /// Recursively deletes this test's temporary game folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_game, true);
}
