/*
 * Describes one installable core mod for the UI and for JSON storage: its identity, its file list,
 * where its files go and which packages include it, plus runtime-only state. Fields marked
 * [ObservableProperty] become generated properties that raise change notifications through
 * ObservableObject. The flags tagged JsonIgnore stay out of Newtonsoft serialization, so they
 * start at their defaults after loading and must be filled in again. OnVersionBadgeChanged keeps
 * HasVersionBadge in step with VersionBadge, and the two summary properties turn the file list and
 * the destination into display text.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace GTA5ModInstaller.Models
{
    public partial class CoreModItem : ObservableObject
    {
        /// <summary>
        /// Each new instance gets a 32-hex-digit id with no hyphens (format N); a deserialized
        /// value replaces it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        [ObservableProperty]
        private string _name = string.Empty;

        [ObservableProperty]
        private string _description = string.Empty;

        [ObservableProperty]
        private string _category = "ASI Plugin";

        public List<string> FileNames { get; set; } = new List<string>();

        public ModDestinationType DestinationType { get; set; }

        public string TargetSubfolder { get; set; } = string.Empty;
        public string TargetRpfPath { get; set; } = "mods\\update\\update.rpf";
        public string TargetRpfInternalPath { get; set; } = "common\\data";
        public string StorageFolder { get; set; } = string.Empty;

        [ObservableProperty]
        private bool _isIncludedInLegacyPackage = true;

        [ObservableProperty]
        private bool _isIncludedInEnhancedPackage = true;

        /// <summary>
        /// Alias with no storage of its own: reading or writing it goes to
        /// IsIncludedInLegacyPackage.
        /// </summary>
        public bool IsIncludedInFullPackage
        {
            get => IsIncludedInLegacyPackage;
            set => IsIncludedInLegacyPackage = value;
        }

        public bool IsBuiltIn { get; set; }

        [ObservableProperty]
        [property: JsonIgnore]
        private bool _isSelected;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool _isInstalledInGame;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool _isOutdated;

        [ObservableProperty]
        [property: JsonIgnore]
        private string _versionBadge = string.Empty;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool _hasVersionBadge;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool _hasUpdateBadge;

        /// <summary>
        /// Generated hook that runs whenever VersionBadge changes, so an empty or whitespace badge
        /// also hides its indicator.
        /// </summary>
        partial void OnVersionBadgeChanged(string value)
        {
            HasVersionBadge = !string.IsNullOrWhiteSpace(value);
        }

        public string FilesSummary => FileNames.Count > 0 ? string.Join(", ", FileNames) : "Không có file";

        /// <summary>
        /// Enum values without their own case fall to the last arm, which shows the game root when
        /// TargetSubfolder is empty and that subfolder otherwise.
        /// </summary>
        public string TargetSummary => DestinationType switch
        {
            ModDestinationType.GameRoot => "📁 Thư mục gốc (<GamePath>)",
            ModDestinationType.ScriptsFolder => "📁 Thư mục <GamePath>\\scripts\\",
            ModDestinationType.CustomFolder => "📁 <GamePath>\\" + TargetSubfolder,
            ModDestinationType.InsideRpf => "📦 RPF: " + TargetRpfPath + "\\" + TargetRpfInternalPath,
            _ => string.IsNullOrEmpty(TargetSubfolder) ? "📁 Thư mục gốc (<GamePath>)" : "📁 <GamePath>\\" + TargetSubfolder
        };
    }
}
