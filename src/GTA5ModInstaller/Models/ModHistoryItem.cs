using GTA5ModInstaller.Models.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GTA5ModInstaller.Models
{
    /// <summary>
    /// Pairs where a file sat with the path of its .rpf.bak copy on disk.
    /// </summary>
    public class BackupEntry
    {
        [JsonProperty("originalPath")]
        public string OriginalPath { get; set; } = string.Empty; // Phân vùng thư mục con: "update/x64" hoặc "common/data"

        [JsonProperty("backupPath")]
        public string BackupPath { get; set; } = string.Empty;   // Đường dẫn tuyệt đối của file .rpf.bak trên ổ đĩa
    }

    /// <summary>
    /// Records one inserted XML line, together with the archive and the logical path it went into.
    /// </summary>
    public class XmlModificationEntry
    {
        [JsonProperty("targetRpf")]
        public string TargetRpf { get; set; } = string.Empty;   // Đường dẫn tuyệt đối của update.rpf bị chỉnh XML

        [JsonProperty("internalPath")]
        public string InternalPath { get; set; } = string.Empty; // Đường dẫn logic cuộn ra trong RPF: "common/data" hoặc "common/data/levels/gta5"

        [JsonProperty("addedLine")]
        public string AddedLine { get; set; } = string.Empty;    // Nội dung thẻ thẻ đã chèn vào meta
    }

    /// <summary>
    /// Install history record written with Newtonsoft.Json. The JsonProperty names fix the stored
    /// keys, so renaming a C# property keeps old files readable, but changing a key string does
    /// not.
    /// </summary>
    public class ModHistoryItem
    {
        [JsonProperty("id")]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("modName")]
        public string ModName { get; set; } = string.Empty;

        [JsonProperty("author")]
        public string Author { get; set; } = "Unknown";

        [JsonProperty("version")]
        public string Version { get; set; } = "1.0";

        [JsonProperty("installedAt")]
        public DateTime InstalledAt { get; set; } = DateTime.UtcNow;

        [JsonProperty("modType")]
        public ModType ModType { get; set; } = ModType.AddonDlc;

        // Danh sách đuôi file vật lý đã copy ra dlcpacks hoặc đường dẫn Replace trong update.rpf (dành cho Undo Replace)
        [JsonProperty("installedFiles")]
        public List<string> InstalledFiles { get; set; } = new List<string>();

        // Danh sách các thông tin bản sao lưu trong thư mục Backup (.rpf.bak)
        [JsonProperty("backupEntries")]
        public List<BackupEntry> BackupEntries { get; set; } = new List<BackupEntry>();

        // Danh sách các phần chèn dòng XML vào meta
        [JsonProperty("xmlModifications")]
        public List<XmlModificationEntry> XmlModifications { get; set; } = new List<XmlModificationEntry>();

        // --- COMPUTED PROPERTIES (Tính toán động cho UI, bỏ qua khi lưu JSON) ---
        [JsonIgnore]
        public string FormattedDate => InstalledAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");

        [JsonIgnore]
        public string TypeIcon => ModType switch
        {
        ModType.OivPackage => "📦",
        ModType.AddonDlc => "🚗",
        ModType.Replace => "🔄",
        ModType.Script => "📜",
        ModType.Core => "⚙️",
        ModType.GraphicReshade => "🎨",
        ModType.PresetPackage => "🗂️",

        _ => "📁"
        };

        [JsonIgnore]
        public string TypeBadgeText => ModType switch
        {
        ModType.OivPackage => "Gói OIV / OIVS",
        ModType.AddonDlc => "Gói Add-on DLC",
        ModType.Replace => "Mod Thay Thế",
        ModType.Script => "Script Mod",
        ModType.Core => "Mod Nền Tảng",
        ModType.GraphicReshade => "Đồ Họa Reshade",
        ModType.PresetPackage => "Gói Cấu Hình",

        _ => "Mod Khác"
        };

        /// <summary>
        /// Badge background as a hex color string. The fallback matches PresetPackage.
        /// </summary>
        [JsonIgnore]
        public string TypeBadgeBg => ModType switch
        {
        ModType.OivPackage => "#1E1B4B",
        ModType.AddonDlc => "#0C4A6E",
        ModType.Replace => "#451A03",
        ModType.Script => "#064E3B",
        ModType.Core => "#3B0764",
        ModType.GraphicReshade => "#831843",
        ModType.PresetPackage => "#1E293B",
        
        _ => "#1E293B"
        };

        /// <summary>
        /// Badge text color as a hex color string. The fallback again matches PresetPackage.
        /// </summary>
        [JsonIgnore]
        public string TypeBadgeFg => ModType switch
        {
        ModType.OivPackage => "#A5B4FC",
        ModType.AddonDlc => "#38BDF8",
        ModType.Replace => "#FBBF24",
        ModType.Script => "#34D399",
        ModType.Core => "#D8B4FE",
        ModType.GraphicReshade => "#F472B6",
        ModType.PresetPackage => "#94A3B8",

        _ => "#94A3B8"
        };

        /// <summary>
        /// A stored record can carry null for a list, so both counts fall back to 0 instead of
        /// throwing.
        /// </summary>
        [JsonIgnore]
        public int InstalledFilesCount => InstalledFiles?.Count ?? 0;

        [JsonIgnore]
        public int XmlModificationsCount => XmlModifications?.Count ?? 0;

        /// <summary>
        /// For example, 3 installed files and 2 XML edits give "3 file | 2 dòng XML".
        /// </summary>
        [JsonIgnore]
        public string SummaryText => $"{InstalledFilesCount} file | {XmlModificationsCount} dòng XML";

    [JsonProperty("extraNotes")]
    public string? ExtraNotes { get; set; }
    }
}
