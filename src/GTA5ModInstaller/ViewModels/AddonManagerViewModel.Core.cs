/*
 * Drives the add-on manager's 3D previews and its file-drop routing. The vehicle, ped and weapon
 * previews each get a model path taken from the item being reviewed, and a cancellable loader is
 * handed to the preview to run. Preview models can be rendered to PNG files under the selected
 * game's menyooStuff Graphics folders, and the snapshot methods turn every exception into a log
 * entry. Dropped folders, archives and loose files are inspected in two layers and sent to the
 * ped, add-on or replace pipeline. The class also declares the staged and installed collections,
 * count-based fee properties, viewer settings, injected services and the auth-based batch and
 * token gates.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using GTA5ModInstaller.Models;
using App.Notifications;
using Bindings;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Avalonia.Preview.Loader;
using GTA5ModInstaller.Avalonia.Preview.Model;
using GTA5ModInstaller.Avalonia.Preview.Rendering;
using GTA5ModInstaller.Avalonia.Preview.ViewModels;

namespace GTA5ModInstaller.ViewModels
{
    public partial class AddonManagerViewModel : BaseViewModel
    {
        // ==========================================
        // 3D PREVIEW INTEGRATION
        // ==========================================
        [ObservableProperty]
        private ModelPreview _preview = new();

        /// <summary>
        /// Read by EnsureMenyooPedSnapshotSaved only when StagedPed is the same instance as the ped
        /// being saved.
        /// </summary>
        [ObservableProperty]
        private ModelPreview _pedPreview = new();

        [ObservableProperty]
        private ModelPreview _weaponPreview = new();

        /// <summary>
        /// Picks a path for StagedWeapon in this order: the first existing .ydr or .yft in
        /// FilePaths, then any existing file in FilePaths, then SourcePath if it exists as a file
        /// or folder. If none resolves, the preview is cleared so it never keeps showing an earlier
        /// weapon.
        /// </summary>
        public void TriggerWeaponPreviewLoad()
        {
            var wm = StagedWeapon;
            if (wm == null)
            {
                WeaponPreview.Clear();
                return;
            }

            string candidate = string.Empty;
            if (wm.FilePaths != null && wm.FilePaths.Count > 0)
            {
                // Example: FilePaths ["a.ytd", "b.YFT"] with both files on disk gives b.YFT,
                // because the suffix test ignores case. If only a.ytd exists, the second
                // FirstOrDefault returns it.
                candidate = wm.FilePaths.FirstOrDefault(f => File.Exists(f) && (f.EndsWith(".ydr", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".yft", StringComparison.OrdinalIgnoreCase)))
                            ?? wm.FilePaths.FirstOrDefault(File.Exists) ?? string.Empty;
            }

            if (string.IsNullOrEmpty(candidate) && !string.IsNullOrWhiteSpace(wm.SourcePath))
            {
                if (File.Exists(wm.SourcePath) || Directory.Exists(wm.SourcePath))
                {
                    candidate = wm.SourcePath;
                }
            }

            // The final gate for every branch above: an empty or missing candidate clears the
            // preview instead of starting a load.
            if (string.IsNullOrWhiteSpace(candidate) || (!File.Exists(candidate) && !Directory.Exists(candidate)))
            {
                WeaponPreview.Clear();
                return;
            }

            // The path and name are copied into locals, so the loader delegate uses these values
            // rather than reading StagedWeapon again when it runs. A null Name becomes an empty
            // string.
            string spawn = wm.Name ?? string.Empty;
            WeaponPreview.LoadAsync(ct =>
                VehicleModelLoader.LoadWeaponFromPath(candidate, spawn, ct));
        }

        /// <summary>
        /// A null item is ignored, leaving the staged weapon and its preview as they were.
        /// </summary>
        [RelayCommand]
        public void SelectWeaponForReview(WeaponModItem? item)
        {
            if (item != null)
            {
                StagedWeapon = item;
                TriggerWeaponPreviewLoad();
            }
        }

        /// <summary>
        /// Same pattern as the weapon loader, but a non-empty ReviewModelPath that exists wins
        /// first. FilePaths is only searched for an existing .rpf or .yft, with no any-file
        /// fallback, and SourcePath comes last.
        /// </summary>
        private void TriggerPreviewLoad()
        {
            var vm = ActiveReviewVehicle;
            if (vm == null)
            {
                Preview.Clear();
                return;
            }

            string candidate = string.Empty;
            if (!string.IsNullOrWhiteSpace(ReviewModelPath) && (File.Exists(ReviewModelPath) || Directory.Exists(ReviewModelPath)))
            {
                candidate = ReviewModelPath;
            }

            if (string.IsNullOrEmpty(candidate) && vm.FilePaths != null)
            {
                candidate = vm.FilePaths.FirstOrDefault(f => File.Exists(f) && (f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".yft", StringComparison.OrdinalIgnoreCase)))
                            ?? string.Empty;
            }

            if (string.IsNullOrEmpty(candidate) && !string.IsNullOrWhiteSpace(vm.SourcePath))
            {
                if (File.Exists(vm.SourcePath) || Directory.Exists(vm.SourcePath))
                {
                    candidate = vm.SourcePath;
                }
            }

            if (string.IsNullOrWhiteSpace(candidate) || (!File.Exists(candidate) && !Directory.Exists(candidate)))
            {
                Preview.Clear();
                return;
            }

            // A null SpawnName is passed to the loader as an empty string.
            string spawn = vm.SpawnName ?? string.Empty;
            Preview.LoadAsync(ct =>
                VehicleModelLoader.LoadFromPath(candidate, spawn, ct));
        }

        /// <summary>
        /// Renders the model currently loaded in Preview to a 640x360 PNG. Without a loaded model,
        /// or without an existing game folder, it only logs a warning and writes nothing.
        /// </summary>
        [RelayCommand]
        public void SaveMenyooPreview()
        {
            var model = Preview.Model;
            var activeVm = ActiveReviewVehicle;

            if (model == null)
            {
                _logger.LogWarning("Chưa có mô hình 3D xe để chụp ảnh!");
                return;
            }

            string gta5Path = _gameDetectionService.SelectedInstall?.GamePath ?? string.Empty;
            if (string.IsNullOrWhiteSpace(gta5Path) || !Directory.Exists(gta5Path))
            {
                _logger.LogWarning("Chưa phát hiện đường dẫn thư mục GTA V! Vui lòng chọn game trước.");
                return;
            }

            // The file name comes from the active vehicle's SpawnName, then the model's Name, then
            // "vehicle". Example: SpawnName "car1" gives car1.png.
            string vehicleHash = activeVm?.SpawnName ?? model.Name ?? "vehicle";
            string graphicsDir = Path.Combine(gta5Path, "menyooStuff", "Graphics", "Vehicle Previews");

            try
            {
                Directory.CreateDirectory(graphicsDir);
                string savePath = Path.Combine(graphicsDir, $"{vehicleHash}.png");
                
                bool success = VehicleThumbnailRenderer.SaveThumbnail(model, savePath, 640, 360);
                if (success)
                {
                    // The image is copied again under the display Name only when Name differs from
                    // the saved name, ignoring case. Example: Name "My Car" adds "My Car.png",
                    // while "CAR1" adds no copy, so a file is never copied onto itself. A failed
                    // copy is ignored, because the main image is already saved.
                    if (activeVm != null && !string.IsNullOrWhiteSpace(activeVm.Name) && !string.Equals(activeVm.Name, vehicleHash, StringComparison.OrdinalIgnoreCase))
                    {
                        string displayPath = Path.Combine(graphicsDir, $"{activeVm.Name}.png");
                        try { File.Copy(savePath, displayPath, overwrite: true); } catch { }
                    }

                    _logger.LogSuccess($"📸 Đã lưu thành công ảnh xem trước '{vehicleHash}.png' vào Menyoo Vehicle Previews!");
                }
                else
                {
                    _logger.LogError("Không thể lưu ảnh xem trước Menyoo.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Lỗi chụp ảnh Menyoo Preview", ex);
            }
        }

        /// <summary>
        /// Tries the live 3D preview first when it shows this vehicle. Otherwise, or if saving it
        /// fails, it loads a model from disk and renders that instead. Every exception ends as a
        /// warning and is never rethrown to the caller.
        /// </summary>
        public void EnsureMenyooSnapshotSaved(VehicleModItem vehicle)
        {
            try
            {
                string gta5Path = _gameDetectionService.SelectedInstall?.GamePath ?? string.Empty;
                if (string.IsNullOrWhiteSpace(gta5Path) || !Directory.Exists(gta5Path)) return;

                // Name priority is SpawnName, then Name, then "vehicle". Whitespace-only values
                // count as missing.
                var safeName = !string.IsNullOrWhiteSpace(vehicle.SpawnName) ? vehicle.SpawnName : (!string.IsNullOrWhiteSpace(vehicle.Name) ? vehicle.Name : "vehicle");
                var previewDir = Path.Combine(gta5Path, "menyooStuff", "Graphics", "Vehicle Previews");
                if (!Directory.Exists(previewDir)) Directory.CreateDirectory(previewDir);

                string savePath = Path.Combine(previewDir, $"{safeName}.png");

                bool success = false;
                // The live preview is used only when it holds this exact instance, checked by
                // reference. A different item with equal data falls through to loading from disk.
                if (Preview.Model != null && ReferenceEquals(ActiveReviewVehicle, vehicle))
                {
                    if (VehicleThumbnailRenderer.SaveThumbnail(Preview.Model, savePath, 640, 360))
                    {
                        if (!string.IsNullOrWhiteSpace(vehicle.Name) && !string.Equals(vehicle.Name, safeName, StringComparison.OrdinalIgnoreCase))
                        {
                            string displayPath = Path.Combine(previewDir, $"{vehicle.Name}.png");
                            try { File.Copy(savePath, displayPath, overwrite: true); } catch { }
                        }
                        _logger.LogSuccess($"[📸 Menyoo Preview] Đã tự động chụp và lưu ảnh '{safeName}.png' vào: menyooStuff\\Graphics\\Vehicle Previews");
                        success = true;
                    }
                }

                if (!success)
                {
                    // The disk fallback accepts an existing .rpf, .yft or .ytf from FilePaths,
                    // then an existing SourcePath. If neither exists, modelPath is empty and
                    // nothing is rendered.
                    var modelPath = vehicle.FilePaths?.FirstOrDefault(f => File.Exists(f) && (f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase)))
                                    ?? (File.Exists(vehicle.SourcePath) || Directory.Exists(vehicle.SourcePath) ? vehicle.SourcePath : string.Empty);

                    if (!string.IsNullOrEmpty(modelPath))
                    {
                        // The load runs synchronously with CancellationToken.None, so the caller
                        // blocks until it finishes and cannot cancel it.
                        var model = VehicleModelLoader.LoadFromPath(modelPath, vehicle.SpawnName, CancellationToken.None);
                        // A null model or a failed render writes no log entry; only exceptions
                        // reach the warning below.
                        if (model != null && VehicleThumbnailRenderer.SaveThumbnail(model, savePath, 640, 360))
                        {
                            if (!string.IsNullOrWhiteSpace(vehicle.Name) && !string.Equals(vehicle.Name, safeName, StringComparison.OrdinalIgnoreCase))
                            {
                                string displayPath = Path.Combine(previewDir, $"{vehicle.Name}.png");
                                try { File.Copy(savePath, displayPath, overwrite: true); } catch { }
                            }
                            _logger.LogSuccess($"[📸 Menyoo Preview] Đã tự động lưu ảnh '{safeName}.png' vào: menyooStuff\\Graphics\\Vehicle Previews");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[Menyoo Preview] Không thể tự động lưu ảnh: {ex.Message}");
            }
        }

        /// <summary>
        /// Ped images are saved under the Ped Previews folder and then copied under the same name
        /// into Vehicle Previews. Both folders are created first so the copy has a target. The live
        /// preview is used only when it shows this ped (the staged one).
        /// </summary>
        public void EnsureMenyooPedSnapshotSaved(PedModItem ped)
        {
            try
            {
                string gta5Path = _gameDetectionService.SelectedInstall?.GamePath ?? string.Empty;
                if (string.IsNullOrWhiteSpace(gta5Path) || !Directory.Exists(gta5Path)) return;

                // The ped's trimmed Name is the file name, with "ped" used when Name is blank.
                var safeName = !string.IsNullOrWhiteSpace(ped.Name) ? ped.Name.Trim() : "ped";
                var pedPreviewDir = Path.Combine(gta5Path, "menyooStuff", "Graphics", "Ped Previews");
                if (!Directory.Exists(pedPreviewDir)) Directory.CreateDirectory(pedPreviewDir);

                // Ensure vehicle fallback folder exists too
                var vehiclePreviewDir = Path.Combine(gta5Path, "menyooStuff", "Graphics", "Vehicle Previews");
                // This folder is created even though the ped image is saved elsewhere, because
                // every successful save is then copied into it.
                if (!Directory.Exists(vehiclePreviewDir)) Directory.CreateDirectory(vehiclePreviewDir);

                var primaryPath = Path.Combine(pedPreviewDir, $"{safeName}.png");
                var vehiclePath = Path.Combine(vehiclePreviewDir, $"{safeName}.png");

                bool success = false;
                // The live ped preview is used only when StagedPed is this same instance.
                if (PedPreview.Model != null && ReferenceEquals(StagedPed, ped))
                {
                    // Ped images are square 640x640, unlike the 640x360 vehicle images.
                    if (GTA5ModInstaller.Avalonia.Preview.Rendering.VehicleThumbnailRenderer.SaveThumbnail(PedPreview.Model, primaryPath, 640, 640, 0f, 0f))
                    {
                        // The copy into Vehicle Previews may fail without affecting the result;
                        // the Ped Previews file is the one that counts.
                        try { File.Copy(primaryPath, vehiclePath, overwrite: true); } catch { }
                        _logger.LogSuccess($"[📸 Menyoo Preview] Đã tự động chụp và lưu ảnh '{safeName}.png' vào: menyooStuff\\Graphics\\Ped Previews");
                        success = true;
                    }
                }

                if (!success)
                {
                    var modelPath = string.Empty;
                    // A standalone DLC ped with an existing DlcRpfPath uses that archive ahead of
                    // any loose files.
                    if (ped.IsStandaloneDlc && !string.IsNullOrWhiteSpace(ped.DlcRpfPath) && File.Exists(ped.DlcRpfPath))
                    {
                        modelPath = ped.DlcRpfPath;
                    }
                    if (string.IsNullOrEmpty(modelPath))
                    {
                        // Otherwise the path is the first existing .ydd or .rpf in FilePaths, then
                        // any existing file in FilePaths, then SourcePath if it exists. If all
                        // fail, modelPath is empty.
                        modelPath = ped.FilePaths?.FirstOrDefault(f => File.Exists(f) && (f.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase)))
                                    ?? ped.FilePaths?.FirstOrDefault(File.Exists)
                                    ?? (File.Exists(ped.SourcePath) || Directory.Exists(ped.SourcePath) ? ped.SourcePath : string.Empty);
                    }

                    if (!string.IsNullOrEmpty(modelPath))
                    {
                        // The ped's raw Name, not the trimmed safeName, is passed to the loader.
                        var previewModel = VehicleModelLoader.LoadPedFromPath(modelPath, ped.Name, CancellationToken.None);
                        if (previewModel != null && GTA5ModInstaller.Avalonia.Preview.Rendering.VehicleThumbnailRenderer.SaveThumbnail(previewModel, primaryPath, 640, 640, 0f, 0f))
                        {
                            try { File.Copy(primaryPath, vehiclePath, overwrite: true); } catch { }
                            _logger.LogSuccess($"[📸 Menyoo Preview] Đã tự động lưu ảnh '{safeName}.png' vào: menyooStuff\\Graphics\\Ped Previews");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[Menyoo Ped Preview] Không thể tự động lưu ảnh: {ex.Message}");
            }
        }

        // ==========================================
        // AUTO-DETECT COORDINATOR
        // ==========================================
        public async Task ProcessVehicleDropAsync(string[] rawFiles)
        {
            // A null or empty drop returns at once without logging.
            if (rawFiles == null || rawFiles.Length == 0) return;

            // Lớp 1: Nhân vật Ped → tách riêng
            bool isPed = false;
            // Layer 1, ped detection. Folders are searched recursively for *.ydd, *peds.meta or
            // *commonpeds.rpf, and archives are checked by the endings of their entry names. Loose
            // .ydd or .ymt files count directly, and a loose .rpf is opened and scanned. The first
            // match stops the loop.
            foreach (var path in rawFiles)
            {
                if (Directory.Exists(path))
                {
                    var hasYdd = Directory.GetFiles(path, "*.ydd", SearchOption.AllDirectories).Length > 0;
                    var hasMeta = Directory.GetFiles(path, "*peds.meta", SearchOption.AllDirectories).Length > 0;
                    var hasCommonRpf = Directory.GetFiles(path, "*commonpeds.rpf", SearchOption.AllDirectories).Length > 0;
                    if (hasYdd || hasMeta || hasCommonRpf) { isPed = true; break; }
                }
                else if (ArchiveExtractor.IsArchive(path))
                {
                    var entries = ArchiveExtractor.ListEntries(path);
                    var hasYdd = entries.Any(e => e.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase));
                    var hasMeta = entries.Any(e => e.EndsWith("peds.meta", StringComparison.OrdinalIgnoreCase));
                    var hasCommonRpf = entries.Any(e => e.EndsWith("commonpeds.rpf", StringComparison.OrdinalIgnoreCase));
                    if (hasYdd || hasMeta || hasCommonRpf) { isPed = true; break; }
                }
                else
                {
                    var ext = Path.GetExtension(path).ToLowerInvariant();
                    if (ext == ".ydd" || ext == ".ymt") { isPed = true; break; }
                    if (ext == ".rpf")
                    {
                        try
                        {
                            // The RPF is opened and its structure scanned with two no-op
                            // callbacks. Any failure to read it is swallowed, so an unreadable
                            // .rpf simply goes on to layer 2.
                            var rpfFile = new RpfFile(path, Path.GetFileName(path));
                            rpfFile.ScanStructure(_ => { }, _ => { });
                            // Inside an RPF, "commonpeds" only has to appear somewhere in a
                            // lowercased entry name, while the archive and folder checks above
                            // need it as a suffix.
                            if (rpfFile.AllEntries.Any(e => e.NameLower.EndsWith(".ydd") || e.NameLower.EndsWith("peds.meta") || e.NameLower.Contains("commonpeds")))
                            {
                                isPed = true;
                                break;
                            }
                        }
                        catch { }
                    }
                }
            }

            // A ped match hands the whole drop to the ped pipeline and skips the vehicle
            // classification entirely.
            if (isPed)
            {
                _logger.Log("🧠 [Trí Tuệ Phân Tích] Phát hiện tệp/gói Nhân Vật Ped (.ydd, peds.meta, dlc.rpf Ped) -> Tự động chuyển tiếp vào mục NHÂN VẬT (PED)!");
                await ProcessPedDropAsync(rawFiles);
                return;
            }

            // Lớp 2: Add-on vs Replace
            bool hasDlcRpf = false;
            // Layer 2 collects two flags over all dropped paths. Any .rpf anywhere in the drop
            // sets the add-on flag, and .yft, .ytf or .ytd set the model flag.
            bool hasModelFiles = false;

            foreach (var path in rawFiles)
            {
                if (Directory.Exists(path))
                {
                    if (Directory.GetFiles(path, "*.rpf", SearchOption.AllDirectories).Length > 0) hasDlcRpf = true;
                    if (Directory.GetFiles(path, "*.yft", SearchOption.AllDirectories).Length > 0 ||
                        Directory.GetFiles(path, "*.ytf", SearchOption.AllDirectories).Length > 0 ||
                        Directory.GetFiles(path, "*.ytd", SearchOption.AllDirectories).Length > 0) hasModelFiles = true;
                }
                else if (ArchiveExtractor.IsArchive(path))
                {
                    var entries = ArchiveExtractor.ListEntries(path);
                    if (entries.Any(e => e.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))) hasDlcRpf = true;
                    if (entries.Any(e => e.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) ||
                                         e.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase) ||
                                         e.EndsWith(".ytd", StringComparison.OrdinalIgnoreCase))) hasModelFiles = true;
                }
                else
                {
                    var ext = Path.GetExtension(path).ToLowerInvariant();
                    if (ext == ".rpf") hasDlcRpf = true;
                    if (ext == ".yft" || ext == ".ytf" || ext == ".ytd") hasModelFiles = true;
                }
            }

            // The add-on flag is checked first, so a folder holding both dlc.rpf and loose .yft
            // files is treated as add-on. Only .yft or .ytd files with no .rpf go to replace.
            if (hasDlcRpf)
            {
                _logger.Log("🧠 [Trí Tuệ Phân Tích] Phát hiện cấu trúc dlc.rpf -> Tự động nạp theo chuẩn XE ADD-ON (Ưu tiên cao nhất)!");
                await ProcessAddonDropAsync(rawFiles);
            }
            else if (hasModelFiles)
            {
                _logger.Log("🧠 [Trí Tuệ Phân Tích] Phát hiện tệp model (.yft/.ytd) không có dlc.rpf -> Tự động nạp theo chuẩn XE REPLACE!");
                await ProcessReplaceDropAsync(rawFiles);
            }
            else
            {
                // With neither flag, the add-on pipeline is tried first. The replace pipeline runs
                // only if HasStagedAddon is still false afterwards.
                await ProcessAddonDropAsync(rawFiles);
                if (!HasStagedAddon)
                {
                    await ProcessReplaceDropAsync(rawFiles);
                }
            }
        }

        [ObservableProperty]
        private string _currentSubView = "VEHICLES";

        [ObservableProperty]
        private string _scanningStatus = string.Empty;

        [ObservableProperty]
        private ObservableCollection<VehicleModItem> _stagedAddons = new();

        [ObservableProperty]
        private ObservableCollection<VehicleModItem> _stagedReplaces = new();

        [ObservableProperty]
        private ObservableCollection<PedModItem> _stagedPeds = new();

        [ObservableProperty]
        private ObservableCollection<MapModItem> _stagedAddonMaps = new();

        [ObservableProperty]
        private ObservableCollection<MapModItem> _stagedMenyooMaps = new();

        [ObservableProperty]
        private ObservableCollection<MapModItem> _stagedYmapMaps = new();

        [ObservableProperty]
        private ObservableCollection<MapModItem> _stagedMaps = new();

        [ObservableProperty]
        private ObservableCollection<WeaponModItem> _stagedWeapons = new();

        [ObservableProperty]
        private ObservableCollection<VehicleModItem> _currentStagedVehicles = new();

        // ==========================================
        // MULTIPLE SELECTION & BATCH RESOLVER COUNTERS
        // ==========================================
        public int BatchAddonTotalFee => StagedAddons.Count;
        /// <summary>
        /// Each fee equals the number of items in its collection, one unit per staged item. These
        /// are plain computed properties, so they raise no change notification of their own.
        /// </summary>
        public int BatchReplaceTotalFee => StagedReplaces.Count;
        public int BatchPedTotalFee => StagedPeds.Count;
        public int BatchAddonMapTotalFee => StagedAddonMaps.Count;
        public int BatchMenyooMapTotalFee => StagedMenyooMaps.Count;
        public int BatchYmapMapTotalFee => StagedYmapMaps.Count;
        public int BatchMapTotalFee => StagedMaps.Count;
        public int StagedMapsCount => StagedMaps.Count;
        public bool HasMultipleStagedMaps => StagedMaps.Count > 1;
        public int BatchWeaponTotalFee => StagedWeapons.Count;
        public int StagedVehiclesCount => CurrentStagedVehicles.Count;
        /// <summary>
        /// Each selected vehicle adds 1 in either mode, so the total equals the number of selected
        /// vehicles.
        /// </summary>
        public int BatchVehiclesTotalFee => CurrentStagedVehicles.Where(v => v.IsSelected).Sum(v => v.IsAddonMode ? 1 : 1);
        public int ScriptInstallFee => 1;

        /// <summary>
        /// Is false when no install is selected.
        /// </summary>
        public bool IsEnhancedGame => _gameDetectionService.SelectedInstall?.IsEnhanced ?? false;

        [ObservableProperty]
        private bool _isGen9AutoConverterActive = true;

        // ==========================================
        // 3D VIEWER SETTINGS
        // ==========================================
        [ObservableProperty]
        private string _reviewModelPath = string.Empty;

        [ObservableProperty]
        private bool _is3DAutoRotate = true;

        [ObservableProperty]
        private double _viewportZoom = 1.0;

        [ObservableProperty]
        private double _viewportBrightness = 1.0;

        [ObservableProperty]
        private ObservableCollection<VehicleModItem> _installedVehicles = new();

        [ObservableProperty]
        private ObservableCollection<PedModItem> _installedPeds = new();

        [ObservableProperty]
        private ObservableCollection<MapModItem> _installedMaps = new();

        [ObservableProperty]
        private ObservableCollection<WeaponModItem> _installedWeapons = new();

        [ObservableProperty]
        private string _scriptSearchFilter = string.Empty;

        [ObservableProperty]
        private ObservableCollection<ModHistoryItem> _installedScripts = new();

        [ObservableProperty]
        private ObservableCollection<ModHistoryItem> _filteredInstalledScripts = new();

        [ObservableProperty]
        private string _searchFilter = string.Empty;

        /// <summary>
        /// Stores the injected services without null checks.
        /// </summary>
        public AddonManagerViewModel(IVehicleModService vehicleService, IPedModService pedService, IMapModService mapService, IWeaponModService weaponService, IScriptModService scriptService, IModHistoryStore historyService, IGameLocator gameDetectionService, ILogger logger, IAuthService authService)
        {
            _vehicleService = vehicleService;
            _pedService = pedService;
            _mapService = mapService;
            _weaponService = weaponService;
            _scriptService = scriptService;
            _historyService = historyService;
            _gameDetectionService = gameDetectionService;
            _logger = logger;
            _authService = authService;
        }

        /// <summary>
        /// Always returns int.MaxValue, so a caller comparing a batch size against it never hits a
        /// cap.
        /// </summary>
        public int GetMaxAllowedBatchCount()
        {
            return int.MaxValue;
        }

        public string GetTierDisplayName()
        {
            // VipGamer shows GAMER and ProShop shows STUDIO. Any other tier shows FREE.
            return _authService.GetCurrentSession().Tier switch
            {
                LicenseTier.VipGamer => "GAMER",
                LicenseTier.ProShop => "STUDIO",
                _ => "FREE",
            };
        }

        /// <summary>
        /// A null or empty input gives an empty array. When the auth service reports offline and
        /// more than one file is given, only the first is kept and a warning is logged. Example:
        /// three files offline give [files[0]]. Otherwise the same array is returned unchanged.
        /// </summary>
        private string[] EnforceBatchLimit(string[] files, string categoryName)
        {
            if (files == null || files.Length == 0) return Array.Empty<string>();
            if (!_authService.IsOnline() && files.Length > 1)
            {
                _logger.LogWarning($"[👑 ĐẶC QUYỀN VIP] Tài khoản FREE chỉ hỗ trợ mod 1 {categoryName} mỗi lần. Chỉ '{Path.GetFileName(files[0])}' được xử lý. Vui lòng nâng cấp gói VIP Gamer hoặc Studio để cài đặt hàng loạt không giới hạn!");
                return new[] { files[0] };
            }
            return files;
        }

        /// <summary>
        /// If CanUseFeature rejects the fee, a modal warning showing the remaining tokens appears
        /// and false is returned, and CheckFeatureAccess is never called. Otherwise
        /// CheckFeatureAccess alone decides the result.
        /// </summary>
        private bool CheckAndDeductTokens(int fee, string actionName)
        {
            if (!_authService.CanUseFeature(fee))
            {
                MessageDialog.Show(
                    $"Bạn đã hết lượt sử dụng trong ngày hôm nay!\n\n" +
                    $"Số lượt còn lại: {_authService.GetTokensRemaining()} lượt\n\n" +
                    $"Vui lòng gửi đóng góp ý kiến (+2 lượt) hoặc nâng cấp gói VIP Gamer / Studio Vĩnh Viễn để mod không giới hạn!",
                    "Hết Lượt Sử Dụng Hôm Nay",
                    MessageButtons.OK,
                    MessageIcon.Warning);
                return false;
            }

            return _authService.CheckFeatureAccess(fee, actionName);
        }

        [RelayCommand]
        public async Task RefreshDlcsAsync()
        {
            // IsEnhancedGame is computed from the selected install, so its change is raised first
            // and bindings re-read it after an install switch.
            OnPropertyChanged(nameof(IsEnhancedGame));
            // The loaders run one after another. Because each is awaited in turn, an exception in
            // one stops all the loaders after it.
            await LoadInstalledVehiclesAsync();
            await LoadInstalledPedsAsync();
            await LoadInstalledMapsAsync();
            await LoadInstalledWeaponsAsync();
            await LoadInstalledScriptsAsync();
        }
    }
}
