/*
 * Keeps an in-memory list of log entries capped at 1000, appends each entry to a log file, and
 * notifies subscribed handlers. Log runs the optional static formatter over the texts and builds
 * one entry. It adds the entry to the collection on the dispatcher thread when called from
 * elsewhere, then writes it to the file and invokes the handlers on the caller's thread. One lock,
 * syncRoot, serialises collection additions, file appends and export. If the constructor cannot
 * set up the file path, file writing is skipped.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using App.Notifications;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using BindingMetadata;
using System.IO;

namespace Bindings;

/// <summary>
/// Service for logging operations
/// </summary>
public class AppLogger : ILogger
{
    /// <summary>
    /// Shared by AddEntry, WriteToFile and ExportText, so an export never enumerates the collection
    /// while an addition under the lock is changing it.
    /// </summary>
    private readonly object syncRoot = new object();
    private readonly ObservableCollection<LogEntry> entries = new ObservableCollection<LogEntry>();
    /// <summary>
    /// Stays null if the constructor's setup throws, in which case WriteToFile returns at once.
    /// </summary>
    private string logFilePath;
    private Action<LogEntry> entryAdded;

    // Sanitizer pro log
    private static Func<string, string> messageFormatter;
    /// <summary>
    /// Static, so one formatter applies to every AppLogger instance. If it throws, Log keeps
    /// whatever text had been formatted before the exception.
    /// </summary>
    public static Func<string, string> MessageFormatter
    {
        get { return messageFormatter; }
        set { messageFormatter = value; }
    }

    public ObservableCollection<LogEntry> GetEntries()
    {
        return entries;
    }

    /// <summary>
    /// Lock-free subscribe: it combines the handler with a snapshot and publishes the result only
    /// if entryAdded still equals that snapshot; otherwise it retries with the newer value, so
    /// concurrent subscriptions are not lost.
    /// </summary>
    public void AddLogHandler(Action<LogEntry> value)
    {
        Action<LogEntry> action = entryAdded;
        Action<LogEntry> action2;
        do
        {
            action2 = action;
            Action<LogEntry> value2 = (Action<LogEntry>)Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref entryAdded, value2, action2);
        }
        while ((object)action != action2);
    }

    /// <summary>
    /// Same compare-and-retry loop using Delegate.Remove; removing a handler that is not subscribed
    /// leaves the list unchanged.
    /// </summary>
    public void RemoveLogHandler(Action<LogEntry> value)
    {
        Action<LogEntry> action = entryAdded;
        Action<LogEntry> action2;
        do
        {
            action2 = action;
            Action<LogEntry> value2 = (Action<LogEntry>)Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref entryAdded, value2, action2);
        }
        while ((object)action != action2);
    }

    /// <summary>
    /// Creates the log folder under the application base directory if needed. The file name joins
    /// fixed parts with the current time formatted by a pattern, and any failure leaves logFilePath
    /// null.
    /// </summary>
    public AppLogger()
    {
        try
        {
            string text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Messages.nem());
            if (!Directory.Exists(text))
            {
                Directory.CreateDirectory(text);
            }
            logFilePath = Path.Combine(text, Messages.nen() + DateTime.Now.ToString(Messages.neo()) + Messages.nef());
        }
        catch
        {
        }
    }

    public void Log(string message, LogLevel level = LogLevel.Info, string details = null)
    {
        if (MessageFormatter != null)
        {
            try
            {
                message = MessageFormatter(message);
                if (!string.IsNullOrEmpty(details))
                {
                    details = MessageFormatter(details);
                }
            }
            catch
            {
            }
        }
        // The same entry object is captured by the posted delegate, written to the file and passed
        // to the handlers.
        LogEntry entry2 = new LogEntry
        {
            Timestamp = DateTime.Now,
            Level = level,
            Message = message,
            Details = details
        };
        // The entry goes through the dispatcher unless there is none or its CheckAccess() check passes.
        // Handlers may therefore see it before it is in the collection.
        if (AppHost.Instance?.Dispatcher != null && !AppHost.Instance.Dispatcher!.CheckAccess())
        {
            AppHost.Instance.Dispatcher!.Post(delegate
            {
                AddEntry(entry2);
            });
        }
        else
        {
            AddEntry(entry2);
        }
        WriteToFile(entry2);
        entryAdded?.Invoke(entry2);
    }

    private void AddEntry(LogEntry entry)
    {
        lock (syncRoot)
        {
            GetEntries().Add(entry);
            // Keeps the cap: adding the 1001st entry makes Count 1001, so index 0, the oldest, is
            // removed and Count returns to 1000.
            if (GetEntries().Count > 1000)
            {
                GetEntries().RemoveAt(0);
            }
        }
    }

    private void WriteToFile(LogEntry entry)
    {
        if (string.IsNullOrEmpty(logFilePath))
        {
            return;
        }
        try
        {
            lock (syncRoot)
            {
                // Each file line is FullText followed by either a fixed suffix when there are no
                // details, or a separator plus the details, then a newline.
                string contents = entry.FullText + (string.IsNullOrEmpty(entry.Details) ? Messages.kll() : Messages.nep() + entry.Details) + Environment.NewLine;
                File.AppendAllText(logFilePath, contents, Encoding.UTF8);
            }
        }
        catch
        {
        }
    }

    public void LogInfo(string message)
    {
        Log(message, LogLevel.Info);
    }

    public void LogSuccess(string message)
    {
        Log(message, LogLevel.Success);
    }

    public void LogWarning(string message)
    {
        Log(message, LogLevel.Warning);
    }

    public void LogError(string message, Exception ex = null)
    {
        // With no exception, details stay null, so only the message is logged and written.
        Log(message, LogLevel.Error, ex?.ToString());
    }

    public void LogRpfAction(string message)
    {
        Log(message, LogLevel.RpfAction);
    }

    public void LogBackupAction(string message)
    {
        Log(message, LogLevel.BackupAction);
    }

    public void LogRestoreAction(string message)
    {
        Log(message, LogLevel.RestoreAction);
    }

    public void ClearLog()
    {
        // Marshals the clear to the dispatcher thread the same way Log marshals additions.
        if (AppHost.Instance?.Dispatcher != null && !AppHost.Instance.Dispatcher!.CheckAccess())
        {
            AppHost.Instance.Dispatcher!.Post(ClearEntries);
        }
        else
        {
            GetEntries().Clear();
        }
    }

    /// <summary>
    /// Each entry becomes its FullText line, followed by a prefixed details line only when details
    /// are non-empty.
    /// </summary>
    public string ExportText()
    {
        StringBuilder stringBuilder = new StringBuilder();
        lock (syncRoot)
        {
            foreach (LogEntry item in GetEntries())
            {
                stringBuilder.AppendLine(item.FullText);
                if (!string.IsNullOrEmpty(item.Details))
                {
                    stringBuilder.AppendLine($"{Messages.neq()}{item.Details}");
                }
            }
            return stringBuilder.ToString();
        }
    }

    private void ClearEntries()
    {
        GetEntries().Clear();
    }
}
