/*
 * Describes one map mod: its name, folder, type, files and install state. The toolkit generates
 * the observable properties from the marked fields. The properties derived from MapType,
 * FolderName and FileNames are plain getters that are recomputed on each read and raise no change
 * notice of their own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GTA5ModInstaller.Models.Enums;
using System;
using System.Collections.Generic;

namespace GTA5ModInstaller.Models;

public partial class MapModItem : ObservableObject
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _folderName = string.Empty;

    public string SourceFilePath { get; set; } = string.Empty;

    public List<string> FileNames { get; set; } = new();

    public string TargetDestination { get; set; } = string.Empty;

    /// <summary>
    /// Stored in UTC; FormattedDate converts it to local time only for display.
    /// </summary>
    public DateTime InstalledAt { get; set; } = DateTime.UtcNow;

    [ObservableProperty]
    private MapType _mapType;

    [ObservableProperty]
    private bool _isInstalled;

    [ObservableProperty]
    private bool _isSelected = true;

    // ------------------------ ACCESSOR PROPERTIES ------------------------

    public bool IsAddon => MapType == MapType.AddonDlc;
    public bool IsYmap => MapType == MapType.Ymap;
    public bool IsMenyoo => MapType == MapType.MenyooXml;

    /// <summary>
    /// Any other MapType value gets the pin icon.
    /// </summary>
    public string ModeIcon => MapType switch
    {
        MapType.AddonDlc => "📦",
        MapType.MenyooXml => "📜",
        MapType.Ymap => "🗺️",
        _ => "📍"
    };

    public string DlcListCode => "<Item>dlcpacks:/" + FolderName + "/</Item>";

    /// <summary>
    /// A null FileNames shows as 1 file, while an empty list shows 0.
    /// </summary>
    public string FileCountDisplay => $"{FileNames?.Count ?? 1} tệp tin";

    public string TypeDisplay => MapType switch
    {
        MapType.AddonDlc => "📦 DLC Addon Map",
        MapType.MenyooXml => "📜 Menyoo Spooner XML",
        MapType.Ymap => "🗺️ YMAP / CustomMaps",
        _ => "Bản Đồ"
    };

    public string FormattedDate => InstalledAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
}
