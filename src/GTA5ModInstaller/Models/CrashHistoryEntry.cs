/*
 * Stores one past crash diagnosis as a JSON record and shows it in a history list. Each persisted
 * property has a fixed camelCase JsonProperty name, so renaming a C# property keeps stored files
 * readable, while changing a JSON name does not. The JsonIgnore properties are computed only for
 * display: times, the likely culprit, a shortened location and badge colors keyed on
 * SeverityLevel. ToDiagnosticResult turns the record back into a CrashDiagnosticResult.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GTA5ModInstaller.Models
{
    public class CrashHistoryEntry
    {
        [JsonProperty("id")]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; } = DateTime.Now;

        [JsonProperty("processName")]
        public string ProcessName { get; set; } = string.Empty;

        [JsonProperty("faultModuleName")]
        public string FaultModuleName { get; set; } = string.Empty;

        [JsonProperty("exceptionCode")]
        public string ExceptionCode { get; set; } = string.Empty;

        [JsonProperty("faultOffset")]
        public string FaultOffset { get; set; } = string.Empty;

        [JsonProperty("summaryTitle")]
        public string SummaryTitle { get; set; } = string.Empty;

        [JsonProperty("diagnosisDetails")]
        public string DiagnosisDetails { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to Critical, so a record whose JSON lacks severityLevel shows the Critical
        /// badge colors.
        /// </summary>
        [JsonProperty("severityLevel")]
        public string SeverityLevel { get; set; } = "Critical";

        [JsonProperty("fixSteps")]
        public List<string> FixSteps { get; set; } = new List<string>();

        [JsonProperty("rawLogSnippet")]
        public string RawLogSnippet { get; set; } = string.Empty;

        [JsonProperty("orphanDlcs")]
        public List<string> OrphanDlcs { get; set; } = new List<string>();

        [JsonProperty("dlcPackName")]
        public string? DlcPackName { get; set; }

        [JsonProperty("faultRelativePath")]
        public string? FaultRelativePath { get; set; }

        [JsonProperty("faultFilePath")]
        public string? FaultFilePath { get; set; }

        [JsonProperty("dlcFolderPath")]
        public string? DlcFolderPath { get; set; }

        [JsonProperty("hasGameconfig")]
        public bool HasGameconfig { get; set; }

        [JsonProperty("hasHeapAdjuster")]
        public bool HasHeapAdjuster { get; set; }

        [JsonProperty("hasPackfileAdjuster")]
        public bool HasPackfileAdjuster { get; set; }

        /// <summary>
        /// In these custom formats the / and : characters are replaced by the current culture's
        /// date and time separators.
        /// </summary>
        [JsonIgnore]
        public string FormattedTime => Timestamp.ToString("HH:mm:ss dd/MM/yyyy");

        [JsonIgnore]
        public string ShortTime => Timestamp.ToString("HH:mm - dd/MM");

        /// <summary>
        /// A named DLC pack wins over the fault module; with neither set, the culprit is shown as
        /// GTA5.exe.
        /// </summary>
        [JsonIgnore]
        public string DisplayCulprit
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DlcPackName)) return "Gói DLC: " + DlcPackName;
                return string.IsNullOrWhiteSpace(FaultModuleName) ? "GTA5.exe" : FaultModuleName;
            }
        }

        /// <summary>
        /// Picks the first non-blank value of FaultFilePath, DlcFolderPath and FaultRelativePath
        /// and shortens it with FormatShortPath; a relative path of at most 50 characters that
        /// contains none of the known folders is shown unchanged.
        /// </summary>
        [JsonIgnore]
        public string DisplayLocation
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(FaultFilePath)) return CrashDiagnosticResult.FormatShortPath(FaultFilePath);
                if (!string.IsNullOrWhiteSpace(DlcFolderPath)) return CrashDiagnosticResult.FormatShortPath(DlcFolderPath);
                if (!string.IsNullOrWhiteSpace(FaultRelativePath)) return CrashDiagnosticResult.FormatShortPath(FaultRelativePath);
                return "Không xác định";
            }
        }

        /// <summary>
        /// All three badge properties match SeverityLevel case-sensitively: Critical and Warning
        /// get their own colors, and every other value, including CrashDiagnosticResult's default
        /// Normal, uses the third set.
        /// </summary>
        [JsonIgnore]
        public string BadgeBg => SeverityLevel switch
        {
            "Critical" => "#FEF2F2",
            "Warning" => "#FFFBEB",
            _ => "#F0FDF4"
        };

        [JsonIgnore]
        public string BadgeBorder => SeverityLevel switch
        {
            "Critical" => "#FECACA",
            "Warning" => "#FDE68A",
            _ => "#BBF7D0"
        };

        [JsonIgnore]
        public string BadgeFg => SeverityLevel switch
        {
            "Critical" => "#DC2626",
            "Warning" => "#D97706",
            _ => "#16A34A"
        };

        /// <summary>
        /// Sets HasCrashDetected to true and copies both lists into new List instances, so edits to
        /// the result leave this entry unchanged. Properties the entry does not store, such as
        /// IssueCategory and the LSPDFR fields, keep their CrashDiagnosticResult defaults.
        /// </summary>
        public CrashDiagnosticResult ToDiagnosticResult()
        {
            return new CrashDiagnosticResult
            {
                HasCrashDetected = true,
                CrashTime = Timestamp,
                ProcessName = ProcessName,
                FaultModuleName = FaultModuleName,
                DlcPackName = DlcPackName,
                FaultRelativePath = FaultRelativePath,
                FaultFilePath = FaultFilePath,
                DlcFolderPath = DlcFolderPath,
                ExceptionCode = ExceptionCode,
                FaultOffset = FaultOffset,
                SummaryTitle = SummaryTitle,
                DiagnosisDetails = DiagnosisDetails,
                SeverityLevel = SeverityLevel,
                FixSteps = new List<string>(FixSteps),
                RawLogSnippet = RawLogSnippet,
                HasGameconfig = HasGameconfig,
                HasHeapAdjuster = HasHeapAdjuster,
                HasPackfileAdjuster = HasPackfileAdjuster,
                OrphanDlcs = new List<string>(OrphanDlcs)
            };
        }
    }
}
