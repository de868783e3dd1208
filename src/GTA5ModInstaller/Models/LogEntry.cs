/*
 * Holds one log line's time, level, message and optional details, and builds the time, level tag
 * and combined display text from them.
 */
using GTA5ModInstaller.Models.Enums;
using System;

namespace GTA5ModInstaller.Models
{
    public class LogEntry
    {
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public LogLevel Level { get; set; }
        public string Message { get; set; } = string.Empty;
        public string? Details { get; set; }

        public string FormattedTime => Timestamp.ToString("HH:mm:ss");

        /// <summary>
        /// Any level not listed here, such as a value added to the enum later, falls back to
        /// "[LOG]".
        /// </summary>
        public string LevelPrefix => Level switch
        {
            LogLevel.Info => "[INFO]",
            LogLevel.Success => "[SUCCESS]",
            LogLevel.Warning => "[WARN]",
            LogLevel.Error => "[ERROR]",
            LogLevel.RpfAction => "[RPF]",
            LogLevel.BackupAction => "[BACKUP]",
            LogLevel.RestoreAction => "[RESTORE]",
            _ => "[LOG]"
        };

        /// <summary>
        /// For example, a Warning logged at 14:05:09 with message "Disk low" reads "[14:05:09]
        /// [WARN] Disk low".
        /// </summary>
        public string FullText => $"[{FormattedTime}] {LevelPrefix} {Message}";
    }
}
