/*
 * Tests the App's archive sync service on throwaway game folders built by TestGame. One test
 * writes an entry and reads it back through the staged copy. One imports a nested archive and
 * checks the result by reopening it directly with CodeWalker's RpfFile. One gives it an archive
 * whose header is marked NG-encrypted, and expects a false result plus an Error-level log entry
 * instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Bindings;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models.Enums;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>RpfArchiveSync (IRpfArchiveSync in the App): the staged copy of update.rpf that gameconfig installs write into.</summary>
[Collection(nameof(PageViewsTests))]
public class ArchiveSyncTests
{
    [AvaloniaFact]
    public async Task WritesAFileIntoTheStagedUpdateArchiveAndReadsItBack()
    {
        using var game = new TestGame(("dlclist.xml", "<SMandatoryPacksData/>"));
        var sync = AppServices.Get<IRpfArchiveSync>();

        // The write goes to the game-relative archive path, and the asserts below look for it in
        // the staged copy under mods_staging.
        Assert.True(await sync.WriteArchiveEntryTextAsync(game.Path, "update/update.rpf", "common/data/gameconfig.xml", "<CGameConfig/>"));

        var staged = Path.Combine(game.Path, "mods_staging", "update", "update.rpf");
        Assert.Equal("<CGameConfig/>", TestGame.ReadEntry(staged, "common/data/gameconfig.xml"));
        // The staged copy still holds the dlclist.xml that TestGame put in the archive, so staging
        // keeps the archive's existing entries rather than starting empty.
        Assert.Equal("<SMandatoryPacksData/>", TestGame.ReadEntry(staged, "common/data/dlclist.xml"));
        // Reading through the service with the same relative path returns the new text, so reads
        // resolve to the same staged copy that writes go to.
        Assert.Equal("<CGameConfig/>", await sync.ReadArchiveEntryTextAsync(game.Path, "update/update.rpf", "common/data/gameconfig.xml"));
    }

    [AvaloniaFact]
    public async Task ANestedArchiveImportedIntoAnArchiveSurvivesAReopen()
    {
        using var game = new TestGame();
        var inner = RpfFile.CreateNew(game.Path, "inner.rpf", RpfEncryption.OPEN);
        RpfFile.CreateFile(inner.Root, "note.txt", Encoding.UTF8.GetBytes("inside"));
        var sync = AppServices.Get<IRpfArchiveSync>();

        Assert.True(await sync.ImportFileIntoArchiveAsync(game.Path, "update/update.rpf", "x64/inner.rpf", Path.Combine(game.Path, "inner.rpf"), false));

        // This reopens update/update.rpf under the game folder itself, not the staging path.
        // ScanStructure loads the entry table so that Children and AllEntries can be read.
        var reopened = new RpfFile(Path.Combine(game.Path, "update", "update.rpf"), "update.rpf");
        reopened.ScanStructure(null, null);
        // Assert.Single checks that exactly one nested archive is present and returns it. Its
        // note.txt must extract to the same UTF-8 text written into inner.rpf above.
        var nested = Assert.Single(reopened.Children!);
        var note = nested.AllEntries!.OfType<RpfFileEntry>().Single(e => e.Name == "note.txt");
        Assert.Equal("inside", Encoding.UTF8.GetString(nested.ExtractFile(note)!));
    }

    [AvaloniaFact]
    public async Task AnEncryptedArchiveIsReportedNotThrown()
    {
        using var game = new TestGame();
        var archive = Path.Combine(game.Path, "update", "update.rpf");
        // The archive is only this header; every byte after the first four 32-bit words is zero.
        var header = new byte[512];
        BitConverter.GetBytes(0x52504637u).CopyTo(header, 0);   // RPF7
        BitConverter.GetBytes(1u).CopyTo(header, 4);
        BitConverter.GetBytes(16u).CopyTo(header, 8);
        BitConverter.GetBytes((uint)RpfEncryption.NG).CopyTo(header, 12);  // the table needs the game's keys
        File.WriteAllBytes(archive, header);
        // The log is cleared first so the Error check below can only match an entry from this
        // import.
        var logger = AppServices.Get<ILogger>();
        logger.ClearLog();
        var local = Path.Combine(game.Path, "x.txt");
        File.WriteAllText(local, "x");

        Assert.False(await AppServices.Get<IRpfArchiveSync>().ImportFileIntoArchiveAsync(game.Path, "update/update.rpf", "common/data/x.txt", local, false));
        // RunJobs processes pending UI-thread work before the log is read.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(logger.GetEntries(), e => e.Level == LogLevel.Error);
    }
}
