/*
 * Checks a round trip through the shared ILogger. Two entries are logged, then ExportText is
 * expected to render them as lines, with the exception's type and message on a line of its own.
 * ClearLog must then empty both the entries and the exported text.
 */
using System;
using System.IO;
using App.Notifications;
using Avalonia.Headless.XUnit;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Console log: the logger the App registers as ILogger, whose text ExportLogs writes and ClearLogs empties.</summary>
[Collection(nameof(PageViewsTests))]
public class ConsoleLogTests
{
    [AvaloniaFact]
    public void LoggedLinesAreExportedWithErrorDetailsAndClearedAgain()
    {
        var logger = AppServices.Get<ILogger>();
        logger.ClearLog();
        logger.LogInfo("Scanning game folder");
        logger.LogError("Install failed", new InvalidOperationException("archive locked"));

        string text = logger.ExportText();
        // Empty lines are dropped, so the indexes below count only non-blank output.
        var lines = text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        Assert.EndsWith("Scanning game folder", lines[0]);
        Assert.EndsWith("Install failed", lines[1]);
        Assert.Contains("System.InvalidOperationException: archive locked", lines[2]);
        // There are two entries, not three: the exception line belongs to the error entry even
        // though it exports on its own line.
        Assert.Equal(2, logger.GetEntries().Count);

        logger.ClearLog();
        Assert.Empty(logger.GetEntries());
        Assert.Equal(string.Empty, logger.ExportText());
    }
}
