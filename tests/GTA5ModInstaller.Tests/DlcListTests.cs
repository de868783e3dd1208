/*
 * Edits dlclist.xml through the shared IDlcListService in TestGame folders seeded with a list. The
 * result is read back from the mods archive and, where it matters, from the game archive. The
 * tests cover adding and removing a pack, repairing broken XML, counting batch removals and
 * refusing an NG-flagged archive. Each check uses the Item values that Items parses.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using App.Notifications;
using Avalonia.Headless.XUnit;
using CodeWalker.GameFiles;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>The dlclist.xml editor the App registers as IDlcListService.</summary>
[Collection(nameof(PageViewsTests))]
public class DlcListTests
{
    /// <summary>
    /// The list has CRLF line ends, tabs and an XML declaration, and the remove test expects this
    /// exact text back, so formatting must survive an add and a remove.
    /// </summary>
    internal const string VanillaList =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n\r\n<SMandatoryPacksData>\r\n\t<Paths>\r\n" +
        "\t\t<Item>platform:/dlcPacks/mpBeach/</Item>\r\n\t\t<Item>dlcpacks:/mpchristmas3/</Item>\r\n" +
        "\t</Paths>\r\n</SMandatoryPacksData>\r\n";

    /// <summary>
    /// Returns Item texts in document order, so the asserts check order as well as content.
    /// </summary>
    private static string[] Items(string xml) =>
        XDocument.Parse(xml).Descendants("Item").Select(i => i.Value).ToArray();

    [AvaloniaFact]
    public async Task RegisteredPackIsListedInTheModsCopyAndUnregisteringRemovesIt()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var dlc = AppServices.Get<IDlcListService>();

        Assert.True(await dlc.AddDlcListEntryAsync(game.Path, "mycar"));
        // The new pack is appended as dlcpacks:/mycar/ after the existing items, while the game
        // archive's copy keeps the original text.
        Assert.Equal(new[] { "platform:/dlcPacks/mpBeach/", "dlcpacks:/mpchristmas3/", "dlcpacks:/mycar/" },
            Items(TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml")));
        Assert.Equal(VanillaList, TestGame.ReadEntry(game.GameArchive, "common/data/dlclist.xml"));

        Assert.True(await dlc.RemoveDlcListEntryAsync(game.Path, "mycar"));
        // Removing the pack restores the mods copy to the exact original text.
        Assert.Equal(VanillaList, TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml"));
    }

    [AvaloniaFact]
    public async Task BrokenListIsRepairedKeepingEveryPack()
    {
        // A misspelled closing tag and unclosed elements break this list; the repair must still
        // recover all three paths in their original order.
        using var game = new TestGame(("dlclist.xml", 
            "<SMandatoryPacksData>\n<Paths>\n<Item>platform:/dlcPacks/mpBeach/</Item>\n" +
            "<Item>dlcpacks:/mycar/</Itm>\n<Item>dlcpacks:/mpchristmas3/\n"));
        var dlc = AppServices.Get<IDlcListService>();

        Assert.True(await dlc.RepairDlcListAsync(game.Path));

        Assert.Equal(new[] { "platform:/dlcPacks/mpBeach/", "dlcpacks:/mycar/", "dlcpacks:/mpchristmas3/" },
            Items(TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml")));
    }

    [AvaloniaFact]
    public async Task BatchRemovalCountsTheLinesRemoved()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var dlc = AppServices.Get<IDlcListService>();

        // Names match the folder part of each path regardless of case, so mpbeach matches mpBeach.
        // A name that is not listed adds nothing, which makes the count 2.
        Assert.Equal(2, await dlc.RemoveDlcListEntriesAsync(game.Path, new[] { "mpbeach", "mpchristmas3", "notlisted" }));
        Assert.Empty(Items(TestGame.ReadEntry(game.ModsArchive, "common/data/dlclist.xml")));
    }

    [AvaloniaFact]
    public async Task EncryptedArchiveIsReportedNotEdited()
    {
        using var game = new TestGame(("dlclist.xml", DlcListTests.VanillaList));
        var bytes = File.ReadAllBytes(game.GameArchive);
        // Only the encryption word of the existing archive is overwritten, so the header reads NG
        // while the rest stays as written.
        BitConverter.GetBytes((uint)RpfEncryption.NG).CopyTo(bytes, 12); // the header's encryption word
        File.WriteAllBytes(game.GameArchive, bytes);
        var dlc = AppServices.Get<IDlcListService>();

        Assert.False(await dlc.AddDlcListEntryAsync(game.Path, "mycar"));
        // A failed edit must not create the mods archive.
        Assert.False(File.Exists(game.ModsArchive));
    }
}
