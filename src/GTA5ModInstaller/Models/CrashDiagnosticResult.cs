/*
 * Holds the outcome of one crash analysis for display: whether a crash was found, where it points
 * (DLC pack, faulting file, module, offset), which config helpers are present, and the summary,
 * severity and fix steps shown to the user. A fresh instance carries the no-data title and Normal
 * severity. CrashHistoryEntry.ToDiagnosticResult rebuilds one from a stored entry. FormatShortPath
 * is shared with CrashHistoryEntry to shorten paths for display.
 */
using System;
using System.Collections.Generic;

namespace GTA5ModInstaller.Models
{
    public class CrashDiagnosticResult
    {
        public bool HasCrashDetected { get; set; }
        public DateTime? CrashTime { get; set; }
        public CrashIssueCategory IssueCategory { get; set; }

        public string? DlcPackName { get; set; }
        public string? FaultRelativePath { get; set; }
        public string? FaultFilePath { get; set; }
        public string? DlcFolderPath { get; set; }

        public string DisplayShortDlcFolder => FormatShortPath(DlcFolderPath);
        public string DisplayShortFaultPath => FormatShortPath(FaultFilePath);

        public static string FormatShortPath(string? path)
        {
            if (string.IsNullOrWhiteSpace(path)) return string.Empty;

            int modsIndex = path.IndexOf("\\mods\\", StringComparison.OrdinalIgnoreCase);
            if (modsIndex < 0) modsIndex = path.IndexOf("/mods/", StringComparison.OrdinalIgnoreCase);
            if (modsIndex >= 0) return "...\\" + path.Substring(modsIndex + 1).Replace('/', '\\');

            int dlcIndex = path.IndexOf("\\dlcpacks\\", StringComparison.OrdinalIgnoreCase);
            if (dlcIndex < 0) dlcIndex = path.IndexOf("/dlcpacks/", StringComparison.OrdinalIgnoreCase);
            if (dlcIndex >= 0) return "...\\update\\x64" + path.Substring(dlcIndex).Replace('/', '\\');

            int updateIndex = path.IndexOf("\\update\\", StringComparison.OrdinalIgnoreCase);
            if (updateIndex < 0) updateIndex = path.IndexOf("/update/", StringComparison.OrdinalIgnoreCase);
            if (updateIndex >= 0) return "...\\" + path.Substring(updateIndex + 1).Replace('/', '\\');

            // When no known folder is found, paths over 50 characters keep only their last 45, and
            // shorter ones are returned unchanged.
            if (path.Length > 50) return "...\\" + path.Substring(path.Length - 45);

            return path;
        }

        public bool HasGameconfig { get; set; }
        public bool HasHeapAdjuster { get; set; }
        public bool HasPackfileAdjuster { get; set; }

        public bool IsLspdfrCrash { get; set; }
        public string? CrashedPluginName { get; set; }
        public string? CrashSourceLog { get; set; }

        public string ProcessName { get; set; } = string.Empty;
        public string FaultModuleName { get; set; } = string.Empty;
        public string ExceptionCode { get; set; } = string.Empty;
        public string FaultOffset { get; set; } = string.Empty;
        public string SummaryTitle { get; set; } = "Chưa có dữ liệu chẩn đoán";
        public string DiagnosisDetails { get; set; } = string.Empty;
        public string SeverityLevel { get; set; } = "Normal";
        public List<string> FixSteps { get; set; } = new List<string>();
        public string RawLogSnippet { get; set; } = string.Empty;
        public List<string> OrphanDlcs { get; set; } = new List<string>();
    }
}
