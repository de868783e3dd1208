/*
 * Holds one vehicle mod entry for an MVVM UI: the [ObservableProperty] fields become
 * change-notifying properties, and the read-only properties below derive display text and install
 * targets from them on each read. InstallMode chooses between an Addon layout, which gets its own
 * dlcpacks folder named after the vehicle, and a fixed vehicles.rpf target for any other mode. The
 * ELS fields add an optional lighting XML entry shown in two status strings.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GTA5ModInstaller.Models;

public partial class VehicleModItem : ObservableObject
{
    /// <summary>
    /// The Guid "N" format gives 32 hex digits with no hyphens, set once at construction unless
    /// overwritten.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    [ObservableProperty]
    private string _name = string.Empty;          // Tên hiển thị / destination folder name

    [ObservableProperty]
    private string _spawnName = string.Empty;      // Model name in GTA trigger command

    [ObservableProperty]
    private VehicleInstallMode _installMode;

    [ObservableProperty]
    private string _sourcePath = string.Empty;

    [ObservableProperty]
    private List<string> _filePaths = new();

    [ObservableProperty]
    private string _formattedSize = "0 MB";

    [ObservableProperty]
    private DateTime _installedDate = DateTime.Now;

    [ObservableProperty]
    private bool _isValid = true;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    // Replace-mode specific file statuses
    [ObservableProperty]
    private string _replaceYftStatus = string.Empty;

    [ObservableProperty]
    private string _replaceYtdStatus = string.Empty;

    [ObservableProperty]
    private bool _hasEls;

    [ObservableProperty]
    private string _elsXmlFileName = string.Empty;

    [ObservableProperty]
    private string _elsXmlPath = string.Empty;

    [ObservableProperty]
    private List<string> _elsFiles = new();

    [ObservableProperty]
    private bool _isSelected = true;    // Default to true when added

    /// <summary>
    /// These flags and the display strings below are computed on each get, and they treat any mode
    /// other than Addon as replace.
    /// </summary>
    public bool IsAddonMode => InstallMode == VehicleInstallMode.Addon;
    public bool IsReplaceMode => InstallMode == VehicleInstallMode.Replace;

    public string ElsStatusDisplay
    {
        get
        {
            // Both HasEls and a non-empty file name are required; otherwise placeholder text is
            // shown.
            if (!HasEls || string.IsNullOrEmpty(ElsXmlFileName)) return "Không có";
            return $"{ElsXmlFileName} (Tự động nạp vào ELS\\pack_default)";
        }
    }

    public string ElsInstalledDisplay
    {
        get
        {
            if (!HasEls || string.IsNullOrEmpty(ElsXmlFileName)) return "Không có";
            return $"{ElsXmlFileName} (Đã nạp vào ELS\\pack_default)";
        }
    }

    // Computed properties cho binding

    public string DestinationPath => InstallMode == VehicleInstallMode.Addon
        ? $@"..\mods\update\x64\dlcpacks\{(string.IsNullOrEmpty(SpawnName) ? Name.ToLowerInvariant() : SpawnName.ToLowerInvariant())}"
        : @"..\mods\update\x64\dlcpacks\Nexus_ModMaster\dlc.rpf\x64\vehicles.rpf";

    /// <summary>
    /// This uses the same folder name as the Addon destination: lowercased SpawnName, or lowercased
    /// Name when SpawnName is empty. For example, SpawnName "Police3" gives
    /// &lt;Item&gt;dlcpacks:/police3/&lt;/Item&gt; and the folder dlcpacks\police3.
    /// </summary>
    public string DlcListCode =>
        $@"<Item>dlcpacks:/{(string.IsNullOrEmpty(SpawnName) ? Name.ToLowerInvariant() : SpawnName.ToLowerInvariant())}/</Item>";

    /// <summary>
    /// A null list shows as "0 file" rather than throwing.
    /// </summary>
    public string FileCountDisplay => $"{FilePaths?.Count ?? 0} file";

    public string ModeDisplay => InstallMode == VehicleInstallMode.Addon
        ? "🚗 XE ADD-ON"
        : "🔄 XE REPLACE";

    public string ModeIcon => InstallMode == VehicleInstallMode.Addon ? "🚗" : "🔄";

    public string TypeDisplay => InstallMode == VehicleInstallMode.Addon
        ? "🚗 Xe Addon"
        : "🔄 Xe Replace";

    public string FormattedDate => InstalledDate.ToString("dd/MM/yyyy HH:mm");
}
