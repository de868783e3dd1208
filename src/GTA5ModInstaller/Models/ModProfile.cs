using System;
using System.Collections.Generic;

namespace GTA5ModInstaller.Models
{
    /// <summary>
    /// Mod preset. Id is a hyphenated GUID and CreatedAt is UTC, both set at construction unless
    /// overwritten.
    /// </summary>
    public class ModProfile
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Author { get; set; } = string.Empty;
        public string RequiredGameBuild { get; set; } = "Any";
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        // Danh sách các bản đồ / xe / tính năng tích hợp trong Preset
        public List<string> IncludedDlcs { get; set; } = new List<string>();

        // Danh sách các script AI / Menyoo
        public List<string> IncludedScripts { get; set; } = new List<string>();

        // Cấu hình nền tảng
        public bool IncludesCoreMods { get; set; } = true;
        /// <summary>
        /// Both flags default to true, so a new profile includes these parts until cleared.
        /// </summary>
        public bool IncludesGameconfig { get; set; } = true;
    }
}
