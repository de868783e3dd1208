using System;
using System.Collections.ObjectModel;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// The application log: entries kept in memory for the console page and appended to a file.
/// </summary>
public interface ILogger
{
    void Log(string message, LogLevel level = LogLevel.Info, string details = null);
    void LogInfo(string message);
    void LogSuccess(string message);
    void LogWarning(string message);
    void LogError(string message, Exception ex = null);
    ObservableCollection<LogEntry> GetEntries();
    void AddLogHandler(Action<LogEntry> value);
    void ClearLog();
    string ExportText();
}
