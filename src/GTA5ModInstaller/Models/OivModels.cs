/*
 * Models an OIV or OIVS package manifest and the entries listed in it: archives that hold file
 * copies and XML edits, files placed at the root, and a progress report record. The manifest
 * builds its icon on first read, from embedded bytes or from a file path, and caches it. The
 * summary counts are computed from the Archives and RootFiles lists each time they are read.
 */
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;

namespace GTA5ModInstaller.Models
{
    /// <summary>
    /// Represents a parsed OIV Package / OIVS Special Package manifest (mod.xml).
    /// </summary>
    public class OivManifest
    {
        // ----------------- CORE METADATA -----------------
        public string Name { get; set; } = string.Empty;
        public string Version { get; set; } = "1.0";
        public string Author { get; set; } = "Unknown";
        public string Description { get; set; } = string.Empty;
        public string LargeDescription { get; set; } = string.Empty;
        public string License { get; set; } = string.Empty;
        public string HeaderBackground { get; set; } = string.Empty;
        public string IconBackground { get; set; } = string.Empty;
        public string AuthorWeb { get; set; } = string.Empty;
        public string AuthorYoutube { get; set; } = string.Empty;

        // Track package variants
        public bool IsOivs { get; set; }
        public bool IsNexusPackage { get; set; }
        /// <summary>
        /// IsNexusPackage is checked first, so it wins when IsOivs is also true.
        /// </summary>
        public string PackageTypeDisplay =>
            IsNexusPackage ? "🚀 Gói Chuẩn Nexus (Nexus Mod Master)" :
            (IsOivs ? "✨ Gói Đa Năng OIVS (Super OIV)" : "📦 Gói Chuẩn OIV (OpenIV Package)");

        // The icon image is loaded lazily from either IconPath (file system) or
        // IconBytes (embedded zip entry).
        public string? IconPath { get; set; }
        public byte[]? IconBytes { get; set; }
        private ModelBase? _iconImage;
        /// <summary>
        /// Records that a load was tried, so a null result is cached too and LoadIcon runs at most
        /// once per instance.
        /// </summary>
        private bool _iconLoaded;

        /// <summary>
        /// Left out of System.Text.Json output, while IconPath and IconBytes are still written.
        /// </summary>
        [JsonIgnore]
        public ModelBase? IconImage
        {
            get
            {
                if (!_iconLoaded)
                {
                    // The flag is set before loading, so a failed load is not retried, and later
                    // changes to IconBytes or IconPath are not picked up.
                    _iconLoaded = true;
                    _iconImage = LoadIcon();
                }
                return _iconImage;
            }
        }

        /// <summary>
        /// Returns null when neither source gives an image; exceptions from either attempt are
        /// swallowed.
        /// </summary>
        private ModelBase? LoadIcon()
        {
            // Prefer embedded bytes over the file on disk.
            if (IconBytes != null && IconBytes.Length > 0)
            {
                try
                {
                    // The stream is disposed when LoadIcon returns, so it is open only while the
                    // calls below run.
                    using var ms = new MemoryStream(IconBytes);
                    var bmp = new DownloadTask();
                    bmp.Reset();
                    bmp.Source = ContentSource.OnLoad;
                    bmp.Content = ms;
                    bmp.Release();
                    bmp.Finish();
                    return bmp;
                }
                catch { /* fall through to file-based loading */ }
            }

            // This is reached when IconBytes is null, empty or failed to load; a path that does
            // not exist is skipped without an attempt.
            if (!string.IsNullOrEmpty(IconPath) && File.Exists(IconPath))
            {
                try
                {
                    var bmp = new DownloadTask();
                    bmp.Reset();
                    bmp.Source = ContentSource.OnLoad;
                    // GetFullPath turns a relative IconPath into an absolute one, since the Uri
                    // constructor rejects relative paths.
                    bmp.Location = new Uri(Path.GetFullPath(IconPath));
                    bmp.Release();
                    bmp.Finish();
                    return bmp;
                }
                catch { /* Handle loading errors gracefully */ }
            }

            return null;
        }

        // ----------------- RAW CODE TABS -----------------
        public InstallOptions? Metadata { get; set; }
        public PackageLoader? OivPackage { get; set; }
        public OivsPackage? OivsPackage { get; set; }

        // ----------------- UI OPTIONS -----------------
        public bool UseBlackTextColor { get; set; }

        // ----------------- FLATTENED SEGMENTS -----------------
        public List<OivArchiveEntry> Archives { get; set; } = new();
        public List<OivFileEntry> RootFiles { get; set; } = new();

        // ----------------- COMPUTED SUMMARIES -----------------
        public int TotalArchiveFilesCount => Archives.Sum(a => a.Files.Count);
        public int TotalXmlEditsCount => Archives.Sum(a => a.XmlEdits.Count);
        public int TotalRootFilesCount => RootFiles.Count;
        /// <summary>
        /// For example, two archives with 3 and 1 files, 2 XML edits in total and 4 root files give
        /// 4 + 2 + 4 = 10 actions.
        /// </summary>
        public int TotalActionsCount => TotalArchiveFilesCount + TotalXmlEditsCount + TotalRootFilesCount;
    }

    public class OivArchiveEntry
    {
        public string Path { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true unless it is set otherwise.
        /// </summary>
        public bool CreateIfNotExist { get; set; } = true;
        public List<OivFileEntry> Files { get; set; } = new();
        public List<OivXmlEntry> XmlEdits { get; set; } = new();
    }

    public class OivFileEntry
    {
        public string SourcePath { get; set; } = string.Empty;
        public string DestinationPath { get; set; } = string.Empty;
    }

    public class OivXmlEntry
    {
        public string Path { get; set; } = string.Empty;
        public string Action { get; set; } = "insert"; // insert, replace, delete
        public string Content { get; set; } = string.Empty;
    }

    public class OivProgressReport
    {
        public string CurrentStep { get; set; } = string.Empty;
        /// <summary>
        /// No range is enforced; any double is accepted.
        /// </summary>
        public double Percentage { get; set; } = 0.0;
        public string DetailLog { get; set; } = string.Empty;
        /// <summary>
        /// IsError and IsSuccess are separate flags, and nothing here keeps them exclusive.
        /// </summary>
        public bool IsError { get; set; }
        public bool IsSuccess { get; set; }
    }
}
