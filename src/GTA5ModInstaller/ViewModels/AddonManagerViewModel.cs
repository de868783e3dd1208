/*
 * Holds the observable state for one add-on manager screen: separate staged-item, scanning,
 * installing and batch-modal flags for vehicle, ped, map, weapon and script mods, plus a ped
 * preview loader. Selecting a ped from the batch list stages it, closes that modal and starts a
 * preview. The preview source is chosen by fallback: a standalone DLC archive, then the first
 * existing .ydd or .rpf among the ped's files, then any existing file, then the source path. If no
 * candidate exists on disk, the preview is cleared. Otherwise PedPreview loads it asynchronously
 * with a cancellation token.
 */
using System;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Avalonia.Preview.Loader;
using App.Notifications;
using Bindings;


namespace GTA5ModInstaller.ViewModels
{
    public partial class AddonManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// The service and logger references are readonly, so they can only be assigned during
        /// construction.
        /// </summary>
        private readonly IVehicleModService _vehicleService;
        private readonly IPedModService _pedService;
        private readonly IMapModService _mapService;
        private readonly IWeaponModService _weaponService;
        private readonly IScriptModService _scriptService;
        private readonly IModHistoryStore _historyService;
        private readonly IGameLocator _gameDetectionService;
        private readonly ILogger _logger;
        private readonly IAuthService _authService;
        
        /// <summary>
        /// The tab index starts at 0, the first tab.
        /// </summary>
        [ObservableProperty] private int _selectedTabIndex = 0;
        
        [ObservableProperty] private bool _isScanning;
        [ObservableProperty] private bool _isScanningAddon;
        [ObservableProperty] private bool _isScanningReplace;
        [ObservableProperty] private bool _isScanningPed;
        [ObservableProperty] private bool _isScanningAddonMap;
        [ObservableProperty] private bool _isScanningMenyooMap;
        [ObservableProperty] private bool _isScanningYmapMap;
        [ObservableProperty] private bool _isInstallingAddon;
        [ObservableProperty] private bool _isInstallingReplace;
        [ObservableProperty] private bool _isInstallingPed;
        [ObservableProperty] private bool _isInstallingAddonMap;
        [ObservableProperty] private bool _isInstallingMenyooMap;
        [ObservableProperty] private bool _isInstallingYmapMap;
        
        /// <summary>
        /// Each mod category uses the same four members: the staged item, a has-staged flag, a
        /// multiple-staged flag and a batch-modal-open flag.
        /// </summary>
        [ObservableProperty] private VehicleModItem? _stagedAddon;
        [ObservableProperty] private bool _hasStagedAddon;
        [ObservableProperty] private bool _isMultipleStagedAddons;
        [ObservableProperty] private bool _isBatchAddonModalOpen;
        
        [ObservableProperty] private VehicleModItem? _stagedReplace;
        [ObservableProperty] private bool _hasStagedReplace;
        [ObservableProperty] private bool _isMultipleStagedReplaces;
        [ObservableProperty] private bool _isBatchReplaceModalOpen;
        
        [ObservableProperty] private PedModItem? _stagedPed;
        [ObservableProperty] private bool _hasStagedPed;
        [ObservableProperty] private bool _isMultipleStagedPeds;
        [ObservableProperty] private bool _isBatchPedModalOpen;

        [ObservableProperty] private MapModItem? _stagedAddonMap;
        [ObservableProperty] private bool _hasStagedAddonMap;
        [ObservableProperty] private bool _isMultipleStagedAddonMaps;
        [ObservableProperty] private bool _isBatchAddonMapModalOpen;

        [ObservableProperty] private MapModItem? _stagedMenyooMap;
        [ObservableProperty] private bool _hasStagedMenyooMap;
        [ObservableProperty] private bool _isMultipleStagedMenyooMaps;
        [ObservableProperty] private bool _isBatchMenyooMapModalOpen;

        [ObservableProperty] private MapModItem? _stagedYmapMap;
        [ObservableProperty] private bool _hasStagedYmapMap;
        [ObservableProperty] private bool _isMultipleStagedYmapMaps;
        [ObservableProperty] private bool _isBatchYmapMapModalOpen;

        /// <summary>
        /// These map members are not tied to the addon, Menyoo or ymap groups above; they form a
        /// separate set of map flags.
        /// </summary>
        [ObservableProperty] private MapModItem? _activeReviewMap;
        [ObservableProperty] private bool _hasStagedMap;
        [ObservableProperty] private bool _isMultipleStagedMaps;
        [ObservableProperty] private bool _isScanningMap;
        [ObservableProperty] private bool _isInstallingMap;
        [ObservableProperty] private bool _isBatchMapModalOpen;

        [ObservableProperty] private bool _isScanningWeapon;
        [ObservableProperty] private bool _isInstallingWeapon;
        [ObservableProperty] private WeaponModItem? _stagedWeapon;
        [ObservableProperty] private bool _hasStagedWeapon;
        [ObservableProperty] private bool _isMultipleStagedWeapons;
        [ObservableProperty] private bool _isBatchWeaponModalOpen;

        // Batch Modals for Vehicles and Advanced Preview properties
        [ObservableProperty] private bool _hasMultipleStagedVehicles;
        [ObservableProperty] private bool _isBatchVehicleModalOpen;
        [ObservableProperty] private VehicleModItem? _activeReviewVehicle;
        [ObservableProperty] private bool _isReviewingVehicle;
        [ObservableProperty] private bool _is3DWireframe;

        // Scripts & Plugins state
        [ObservableProperty] private ScriptModItem? _stagedScript;
        [ObservableProperty] private bool _hasStagedScript;
        [ObservableProperty] private bool _isInstallingScript;

        /// <summary>
        /// The toolkit generates a SelectPedForReviewCommand property from this method, so views
        /// bind to the command instead of calling the method.
        /// </summary>
        [RelayCommand]
        public void SelectPedForReview(PedModItem item)
        {
            // A null selection returns early, so the current staged ped, modal state and preview
            // all stay as they were.
            if (item == null) return;
            StagedPed = item;
            // The batch modal closes before the preview load starts, so the user goes straight
            // from the list to the single-ped review.
            IsBatchPedModalOpen = false;
            TriggerPedPreviewLoad();
        }

        public void TriggerPedPreviewLoad()
        {
            // Reading StagedPed once into a local means every later check in this method uses the
            // same ped.
            var ped = StagedPed;
            if (ped == null)
            {
                PedPreview.Clear();
                return;
            }

            string candidate = string.Empty;
            // The DLC archive is used only when the ped is marked standalone and the path points
            // to an existing file; an existing directory at that path does not qualify.
            if (ped.IsStandaloneDlc && !string.IsNullOrWhiteSpace(ped.DlcRpfPath) && File.Exists(ped.DlcRpfPath))
            {
                candidate = ped.DlcRpfPath;
            }
            if (string.IsNullOrEmpty(candidate) && ped.FilePaths != null && ped.FilePaths.Count > 0)
            {
                // Example: with FilePaths ["a.ytd", "b.YDD"] where both exist, b.YDD wins because
                // the extension check ignores case. If neither matched, a.ytd would be chosen as
                // the first existing file. If none exist, the candidate stays empty.
                candidate = ped.FilePaths.FirstOrDefault(f => File.Exists(f) && (f.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase)))
                            ?? ped.FilePaths.FirstOrDefault(File.Exists) ?? string.Empty;
            }
            if (string.IsNullOrEmpty(candidate) && !string.IsNullOrWhiteSpace(ped.SourcePath))
            {
                // Unlike the earlier steps, this fallback also accepts an existing directory.
                if (File.Exists(ped.SourcePath) || Directory.Exists(ped.SourcePath))
                {
                    candidate = ped.SourcePath;
                }
            }

            // Any non-empty candidate here has already passed an existence check, so this second
            // check only rejects a path that disappeared in the meantime.
            if (string.IsNullOrWhiteSpace(candidate) || (!File.Exists(candidate) && !Directory.Exists(candidate)))
            {
                PedPreview.Clear();
                return;
            }

            // A null name is passed to the loader as an empty string.
            string pedName = ped.Name ?? string.Empty;
            // The lambda captures the local candidate and pedName, so the loader uses the values
            // chosen now even if StagedPed changes before it runs.
            PedPreview.LoadAsync(ct => VehicleModelLoader.LoadPedFromPath(candidate, pedName, ct));
        }
    }
}
