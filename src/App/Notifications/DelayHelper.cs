using System;
using System.Threading;
using Avalonia.Threading;

namespace App.Notifications;

/// <summary>
/// Waits used while the game is shutting down.
/// </summary>
public partial class DelayHelper
{
    /// <summary>
    /// Waits the duration; on the UI thread it keeps processing UI jobs meanwhile so the window
    /// stays responsive.
    /// </summary>
    public static void WaitWithPollingAndUI(TimeSpan duration)
    {
        var end = DateTime.UtcNow + duration;
        while (DateTime.UtcNow < end)
        {
            if (Dispatcher.UIThread.CheckAccess()) Dispatcher.UIThread.RunJobs();
            Thread.Sleep(50);
        }
    }
}
