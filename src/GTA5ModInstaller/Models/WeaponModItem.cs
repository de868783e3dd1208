/*
 * Holds one weapon mod entry for an MVVM UI, with change-notifying properties generated from the
 * [ObservableProperty] fields and display values derived on each read. There is no mode choice
 * here: every weapon targets the same weapons.rpf path.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GTA5ModInstaller.Models;

public partial class WeaponModItem : ObservableObject
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    [ObservableProperty]
    private string _name = string.Empty;          // Weapon name (e.g. WEAPON_PISTOL_98)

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

    public string DestinationPath => @"..\mods\update\x64\dlcpacks\Nexus_ModMaster\dlc.rpf\x64\weapons.rpf";

    /// <summary>
    /// A null FilePaths reads as "0 file".
    /// </summary>
    public string FileCountDisplay => $"{FilePaths?.Count ?? 0} file";
    
    public string TypeDisplay => "🔫 Weapon Mod";

    /// <summary>
    /// The date is day-first with a 24-hour clock.
    /// </summary>
    public string FormattedDate => InstalledDate.ToString("dd/MM/yyyy HH:mm");
}
