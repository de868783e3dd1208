/*
 * Holds the observable state behind the add-on manager screen: staging, scanning, installing and
 * review flags for vehicles, maps (including Menyoo and ymap variants), weapons and scripts, plus
 * the lists of installed items and their filtered views. Each [ObservableProperty] field becomes a
 * generated property that raises change notifications for bound views. Several generated partial
 * hooks chain work. Clearing the reviewed vehicle empties the review model path, which in turn
 * starts a model load. Changing the shared search text resets uninstall highlighting and reapplies
 * every category filter.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;
using Avalonia.Threading;
using System.IO.Compression;

namespace GTA5ModInstaller.ViewModels;

public partial class AddonManagerViewModel : BaseViewModel
{
    /// <summary>
    /// Menyoo map staging keeps only flags here: whether something is staged, whether more than one
    /// is, and whether the batch modal is open.
    /// </summary>
    [ObservableProperty] private bool _hasStagedMenyooMap;
    [ObservableProperty] private bool _isMultipleStagedMenyooMaps;
    [ObservableProperty] private bool _isBatchMenyooMapModalOpen;


    /// <summary>
    /// Ymap staging keeps both a single item and a collection, so it can handle one map or a batch.
    /// </summary>
    [ObservableProperty] private MapModItem? _stagedYmapMap;
    [ObservableProperty] private ObservableCollection<MapModItem> _stagedYmapMaps = new();
    [ObservableProperty] private bool _hasStagedYmapMap;
    [ObservableProperty] private bool _isMultipleStagedYmapMaps;
    [ObservableProperty] private bool _isBatchYmapMapModalOpen;

    // --- Map Review Modal ---
    [ObservableProperty] private MapModItem? _activeReviewMap;

    // --- Map Staging & Scanning ---
    [ObservableProperty]
    private ObservableCollection<MapModItem> _stagedMaps = new();

    [ObservableProperty]
    private bool _hasStagedMap;

    [ObservableProperty]
    private bool _isMultipleStagedMaps;

    [ObservableProperty]
    private bool _isScanningMap;

    [ObservableProperty]
    private bool _isInstallingMap;

    // --- Batch Map Reorganization ---
    [ObservableProperty]
    private bool _isBatchMapModalOpen;

    [ObservableProperty]
    private bool _isScanningWeapon;

    [ObservableProperty]
    private bool _isInstallingWeapon;

    [ObservableProperty]
    private WeaponModItem? _stagedWeapon;

    [ObservableProperty]
    private ObservableCollection<WeaponModItem> _stagedWeapons = new();

    [ObservableProperty]
    private bool _hasStagedWeapon;

    [ObservableProperty]
    private bool _isMultipleStagedWeapons;

    [ObservableProperty]
    private bool _isBatchWeaponModalOpen;

    // --- Staging Architecture - Single & Multiple ---
    [ObservableProperty] private ObservableCollection<VehicleModItem> _currentStagedVehicles = new();
    [ObservableProperty] private bool _hasMultipleStagedVehicles;
    [ObservableProperty] private bool _isBatchVehicleModalOpen;

    // --- Review Modal Observables ---
    [ObservableProperty] private VehicleModItem? _activeReviewVehicle;

    /// <summary>
    /// Generated hook that runs after ActiveReviewVehicle changes; only a null value, meaning the
    /// modal closed, triggers work.
    /// </summary>
    partial void OnActiveReviewVehicleChanged(VehicleModItem? value)
    {
        // Immediately clear the GTA V viewport when the review modal closes
        if (value == null)
        {
            // Assigning through the generated property fires OnReviewModelPathChanged, so this
            // also calls LoadReviewModelAsync with an empty path.
            ReviewModelPath = string.Empty;
        }
    }
    [ObservableProperty] private bool _isReviewingVehicle;
    [ObservableProperty] private bool _isGen9AutoConverterActive; // GTA V Legacy is the default!
    [ObservableProperty] private string _reviewModelPath = string.Empty;

    /// <summary>
    /// The returned task is discarded, so the setter doesn't wait for loading and any exception
    /// isn't observed here.
    /// </summary>
    partial void OnReviewModelPathChanged(string value) => _ = LoadReviewModelAsync(value);

    /// <summary>
    /// Default viewport settings are auto-rotate on, wireframe off, zoom 1.0 and brightness 0.5.
    /// </summary>
    [ObservableProperty] private bool _is3DAutoRotate = true;
    [ObservableProperty] private bool _is3DWireframe = false;
    [ObservableProperty] private double _viewportZoom = 1.0;
    [ObservableProperty] private double _viewportBrightness = 0.5;

    // --- Saved States ---
    [ObservableProperty]
    private ObservableCollection<VehicleModItem> _installedVehicles = new();

    [ObservableProperty]
    private ObservableCollection<PedModItem> _installedPeds = new();

    [ObservableProperty]
    private ObservableCollection<MapModItem> _installedMaps = new();

    [ObservableProperty]
    private ObservableCollection<WeaponModItem> _installedWeapons = new();

    [ObservableProperty]
    private ScriptModItem? _stagedScript;

    [ObservableProperty]
    private bool _hasStagedScript;

    [ObservableProperty]
    private bool _isInstallingScript;

    [ObservableProperty]
    private string _scriptSearchFilter = string.Empty;

    [ObservableProperty]
    private ObservableCollection<ModHistoryItem> _installedScripts = new();

    /// <summary>
    /// FilteredInstalledScripts is the view rebuilt by ApplyScriptFilter; InstalledScripts stays
    /// the full list.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ModHistoryItem> _filteredInstalledScripts = new();

    /// <summary>
    /// The script-only filter text refreshes just the script list, unlike SearchFilter below, which
    /// refreshes every category.
    /// </summary>
    partial void OnScriptSearchFilterChanged(string value) => ApplyScriptFilter();

    [ObservableProperty]
    private string _searchFilter = string.Empty;

    partial void OnSearchFilterChanged(string value)
    {
        // Resets the uninstall match position to -1, so stale match state doesn't carry over to
        // the new search text.
        _uninstallMatchIndex = -1;
        // The lock is taken on the collection object itself, so this loop is serialized with any
        // other code that locks the same instance.
        lock (InstalledScripts)
        {
            foreach (var s in InstalledScripts)
                s.IsHighlightedTarget = false;
        }

        // Every category filter is reapplied after the highlights are cleared, so each list
        // reflects the new text.
        ApplyScriptFilter();
        ApplyWeaponFilter();
        ApplyMapFilter();
        ApplyPedFilter();
        ApplyVehicleFilter();
    }
}
