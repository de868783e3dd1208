/*
 * Stages mod files that the user picks or drops before installation, for vehicles (add-on and
 * replace), peds and add-on maps. It also reloads the installed peds, maps and weapons lists,
 * filtered by the search text. The replace, ped and map paths share one flow: a browse command
 * opens a multi-select file dialog and hands the paths to a Process...DropAsync method. That
 * method trims them with EnforceBatchLimit, asks a service to resolve them, fills a Staged...
 * collection and derives the Has/IsMultiple flags and the current item from it. Remove and Cancel
 * commands edit those collections, then recompute the same flags and raise change notifications
 * for the derived fee totals so bound views stay in step. Replace vehicles are also copied into
 * CurrentStagedVehicles, the list behind the shared 3D review, and removals from that list are
 * written back to both the add-on and replace collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bindings;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels;

public partial class AddonManagerViewModel : BaseViewModel
{
    /// <summary>
    /// Awaits the installed peds, then rebuilds InstalledPeds with only the names that contain
    /// SearchFilter, ignoring case. A null, empty or whitespace filter keeps every item. The
    /// collection is cleared only after the await, so the old list stays visible while loading. For
    /// example, the filter "cop" keeps "Swat_Cop" but drops "Tracy".
    /// </summary>
    public async Task LoadInstalledPedsAsync()
    {
        var peds = await _pedService.GetInstalledPedModsAsync();
        InstalledPeds.Clear();
        foreach (var p in peds)
        {
            if (string.IsNullOrWhiteSpace(SearchFilter) || p.Name.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase))
            {
                InstalledPeds.Add(p);
            }
        }
    }

    /// <summary>
    /// Same filter-and-rebuild pattern as the ped loader, applied to the items returned by the map
    /// service.
    /// </summary>
    public async Task LoadInstalledMapsAsync()
    {
        var maps = await _mapService.LoadModItemsAsync();
        InstalledMaps.Clear();
        foreach (var m in maps)
        {
            if (string.IsNullOrWhiteSpace(SearchFilter) || m.Name.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase))
            {
                InstalledMaps.Add(m);
            }
        }
    }

    /// <summary>
    /// Same pattern again for weapons. Each call reapplies whatever SearchFilter holds at that
    /// moment.
    /// </summary>
    public async Task LoadInstalledWeaponsAsync()
    {
        var weapons = await _weaponService.GetInstalledWeaponModsAsync();
        InstalledWeapons.Clear();
        foreach (var w in weapons)
        {
            if (string.IsNullOrWhiteSpace(SearchFilter) || w.Name.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase))
            {
                InstalledWeapons.Add(w);
            }
        }
    }

    /// <summary>
    /// RelayCommand generates a SelectSubViewCommand property that views bind to; the other
    /// attributed methods below get commands the same way.
    /// </summary>
    [RelayCommand]
    public void SelectSubView(string viewName)
    {
        // Maps a view name to a tab index without regard to case, so "peds" and "Peds" both give
        // 1. Any name not listed falls back to 0, the vehicles tab.
        SelectedTabIndex = viewName.ToUpperInvariant() switch
        {
            "VEHICLES" => 0,
            "PEDS" => 1,
            "MAPS" => 2,
            "WEAPONS" => 3,
            "SCRIPTS" => 4,
            _ => 0
        };
    }

    [RelayCommand]
    public void BrowseAddonFile()
    {
        // The chosen paths go to ProcessAddonDropAsync without awaiting, so the command returns
        // once the dialog closes and scanning continues in the returned task. Cancelling the
        // dialog, or a null result, leaves staging untouched.
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn file gói Xe Add-on (dlc.rpf hoặc file nén .zip/.rar/.7z)");
        dialog.SetFilter("Gói Mod Xe (*.rpf;*.zip;*.rar;*.7z)|*.rpf;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*");
        dialog.SetMultiselect(true);

        if (dialog.ShowDialog().GetValueOrDefault())
        {
            _ = ProcessAddonDropAsync(dialog.GetFileNames());
        }
    }

    // --- VEHICLE DISPATCHER METHODS ---

    private void ProcessVehicleDropRequested(string[] rawFiles)
    {
        // Discards the task so a drop request can be handled by a plain void method while the
        // async work proceeds on its own.
        _ = ProcessVehicleDropAsync(rawFiles);
    }

    /// <summary>
    /// Completion hook for a vehicle install; it only forwards the installed item to
    /// EnsureMenyooSnapshotSaved.
    /// </summary>
    private void OnVehicleInstallCompleted(VehicleModItem vehicle)
    {
        EnsureMenyooSnapshotSaved(vehicle);
    }

    /// <summary>
    /// Ped counterpart of the vehicle completion hook, forwarding to EnsureMenyooPedSnapshotSaved.
    /// </summary>
    private void OnPedInstallCompleted(PedModItem ped)
    {
        EnsureMenyooPedSnapshotSaved(ped);
    }

    [RelayCommand]
    public void BrowseVehicleFile()
    {
        // Unlike the add-on browser, this dialog also accepts loose .yft, .ytf and .ytd files. Its
        // paths go through ProcessVehicleDropRequested rather than straight to a processing
        // method.
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn file/gói xe mod (Add-on hoặc Replace)");
        dialog.SetFilter("Gói Xe Mod (*.zip;*.rar;*.7z;*.rpf;*.yft;*.ytf;*.ytd)|*.zip;*.rar;*.7z;*.rpf;*.yft;*.ytf;*.ytd|Tệp nén (*.zip;*.rar;*.7z)|*.zip;*.rar;*.7z|RPF Archive (*.rpf)|*.rpf|Replace Files (*.yft;*.ytf;*.ytd)|*.yft;*.ytf;*.ytd|Tất cả tệp (*.*)|*.*");
        dialog.SetMultiselect(true);

        if (dialog.ShowDialog().GetValueOrDefault())
        {
            ProcessVehicleDropRequested(dialog.GetFileNames());
        }
    }

    [RelayCommand]
    public void OpenBatchAddonModal()
    {
        // The batch modal opens only when something is staged, so it never shows an empty list.
        if (StagedAddons.Count > 0)
        {
            IsBatchAddonModalOpen = true;
        }
    }

    [RelayCommand]
    public void RemoveStagedAddonItem(VehicleModItem item)
    {
        // Null or unknown items are ignored. After a removal, the current staged item becomes the
        // new first entry (or null), and the Has/IsMultiple flags are recomputed from the count.
        // The fee total is re-notified because it is derived from the list. With three staged and
        // one removed, IsMultipleStagedAddons stays true; with two staged and one removed it turns
        // false.
        if (item != null && StagedAddons.Contains(item))
        {
            StagedAddons.Remove(item);
            HasStagedAddon = StagedAddons.Count > 0;
            IsMultipleStagedAddons = StagedAddons.Count > 1;
            StagedAddon = StagedAddons.FirstOrDefault();
            OnPropertyChanged(nameof(BatchAddonTotalFee));

            // The last removal also closes the modal, so the modal is only open over a non-empty
            // list.
            if (StagedAddons.Count == 0)
            {
                IsBatchAddonModalOpen = false;
            }
        }
    }

    [RelayCommand]
    public void CancelStagedAddon()
    {
        // The review is cleared only if it shows the current staged add-on, so a replace vehicle
        // under review is left alone. The comparison is by reference; when both values are null
        // the review fields are reset too.
        if (ActiveReviewVehicle == StagedAddon)
        {
            ActiveReviewVehicle = null;
            IsReviewingVehicle = false;
            ReviewModelPath = string.Empty;
        }

        // Resets every add-on staging field together so no flag is left describing items that are
        // gone.
        StagedAddons.Clear();
        StagedAddon = null;
        HasStagedAddon = false;
        IsMultipleStagedAddons = false;
        IsBatchAddonModalOpen = false;
        OnPropertyChanged(nameof(BatchAddonTotalFee));
    }

    // --- REPLACE SYSTEM EXECUTION ---

    public async Task ProcessReplaceDropAsync(string[] rawFiles)
    {
        // Null or empty input returns before any flag is set, so no scanning state appears.
        if (rawFiles == null || rawFiles.Length == 0) return;

        var filtered = EnforceBatchLimit(rawFiles, "Xe Replace");

        _logger.LogInfo($"[*] Đang phân tích {filtered.Length} file/gói Xe Replace... Vui lòng đợi trong giây lát.");

        // The busy flags are set before work starts and reset in the finally block, so the
        // indicator clears even when the import throws.
        IsScanning = true;
        IsScanningReplace = true;
        ScanningStatus = $"Đang phân tích {filtered.Length} file/gói model Replace...";

        try
        {
            // Each drop replaces the staged list rather than adding to it.
            StagedReplaces.Clear();
            // The vehicle service returns the parsed items directly, without an await, and they
            // are added in the order it yields them.
            foreach (var item in _vehicleService.ImportVehicleMods(filtered))
            {
                StagedReplaces.Add(item);
            }
            
            // Enforce FREE account "1 mod each" rule
            if (!_authService.IsOnline() && StagedReplaces.Count > 1)
            {
                // Only the first item the service returned is kept, and a warning names it. For
                // example, three items staged while the auth service reports not online leave just
                // item 0.
                var firstReplace = StagedReplaces[0];
                StagedReplaces.Clear();
                StagedReplaces.Add(firstReplace);
                _logger.LogWarning($"[👑 ĐẶC QUYỀN VIP] Tài khoản FREE chỉ hỗ trợ mod 1 xe mỗi lần. Chỉ giữ lại '{firstReplace.Name}'. Vui lòng nâng cấp VIP để cài đặt không giới hạn!");
            }
            
            // The flags are derived after the trimming above, so they describe what will actually
            // be installed.
            HasStagedReplace = StagedReplaces.Count > 0;
            IsMultipleStagedReplaces = StagedReplaces.Count > 1;
            StagedReplace = StagedReplaces.FirstOrDefault();
            OnPropertyChanged(nameof(BatchReplaceTotalFee));

            // Populate CurrentStagedVehicles for universal 3D viewport
            CurrentStagedVehicles.Clear();
            // The replace list replaces the contents of CurrentStagedVehicles, which feeds the
            // shared 3D viewport. StagedVehiclesCount and BatchVehiclesTotalFee are re-notified
            // because they depend on that list.
            foreach (var item in StagedReplaces)
            {
                CurrentStagedVehicles.Add(item);
            }
            HasMultipleStagedVehicles = CurrentStagedVehicles.Count > 1;
            OnPropertyChanged(nameof(StagedVehiclesCount));
            OnPropertyChanged(nameof(BatchVehiclesTotalFee));

            if (StagedReplace != null)
            {
                // Set first item as active review candidate immediately for fresh staging
                ActiveReviewVehicle = StagedReplace;
                IsReviewingVehicle = true;
                // Picks the model shown in the viewport: first a _hi.yft or _hi.ytf file, then any
                // .yft or .ytf, then the item's SourcePath, then an empty string. For the files
                // adder.ytd, adder.yft and adder_hi.yft, the result is adder_hi.yft even though
                // adder.yft comes earlier.
                ReviewModelPath = StagedReplace.FilePaths?.FirstOrDefault(f => f.EndsWith("_hi.yft", StringComparison.OrdinalIgnoreCase) || f.EndsWith("_hi.ytf", StringComparison.OrdinalIgnoreCase)) 
                                  ?? StagedReplace.FilePaths?.FirstOrDefault(f => f.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase)) 
                                  ?? StagedReplace.SourcePath ?? string.Empty;
            }

            // The replace modal is closed after each scan, whereas the ped and map paths open
            // their modal when two or more items are staged.
            IsBatchReplaceModalOpen = false;

            if (HasStagedReplace)
            {
                _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedReplaces.Count} xe Replace sẵn sàng cài đặt.");
            }
            else
            {
                _logger.LogWarning("[!] Không nhận diện được file xe Replace (.yft / .ytd).");
            }
        }
        finally
        {
            IsScanning = false;
            IsScanningReplace = false;
            ScanningStatus = string.Empty;
        }
    }

    [RelayCommand]
    public void BrowseReplaceFiles()
    {
        // Accepts loose model and texture files as well as archives, and passes them to
        // ProcessReplaceDropAsync as a discarded task.
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn các file hoặc gói nén Replace xe (.yft, _hi.yft, .ytd, +hi.ytd, .zip/.rar/.7z)");
        dialog.SetFilter("File Model Replace (*.yft;*.ytd;*.zip;*.rar;*.7z)|*.yft;*.ytd;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*");
        dialog.SetMultiselect(true);

        if (dialog.ShowDialog().GetValueOrDefault())
        {
            _ = ProcessReplaceDropAsync(dialog.GetFileNames());
        }
    }

    [RelayCommand]
    public void OpenBatchReplaceModal()
    {
        if (StagedReplaces.Count > 0)
        {
            IsBatchReplaceModalOpen = true;
        }
    }

    [RelayCommand]
    public void RemoveStagedReplaceItem(VehicleModItem item)
    {
        // Mirrors the add-on removal: the flags and current item follow the remaining count, and
        // the modal closes when the list empties.
        if (item != null && StagedReplaces.Contains(item))
        {
            StagedReplaces.Remove(item);
            HasStagedReplace = StagedReplaces.Count > 0;
            IsMultipleStagedReplaces = StagedReplaces.Count > 1;
            StagedReplace = StagedReplaces.FirstOrDefault();
            OnPropertyChanged(nameof(BatchReplaceTotalFee));

            if (StagedReplaces.Count == 0)
            {
                IsBatchReplaceModalOpen = false;
            }
        }
    }

    [RelayCommand]
    public void CancelStagedReplace()
    {
        // Clears the review only when it shows the current staged replace vehicle, compared by
        // reference.
        if (ActiveReviewVehicle == StagedReplace)
        {
            ActiveReviewVehicle = null;
            IsReviewingVehicle = false;
            ReviewModelPath = string.Empty;
        }

        StagedReplaces.Clear();
        StagedReplace = null;
        HasStagedReplace = false;
        IsMultipleStagedReplaces = false;
        IsBatchReplaceModalOpen = false;
        OnPropertyChanged(nameof(BatchReplaceTotalFee));
    }

    // --- UNIVERSAL VEHICLE REVIEW & SELECTOR CONTROLLER ---

    [RelayCommand]
    public void ClearReview()
    {
        // Clears the shared review and the viewport list, then cancels both add-on and replace
        // staging. The cancel calls run after ActiveReviewVehicle is already null, so their own
        // review checks match only when their current item is also null.
        ActiveReviewVehicle = null;
        IsReviewingVehicle = false;
        ReviewModelPath = string.Empty;
        CurrentStagedVehicles.Clear();
        HasMultipleStagedVehicles = false;
        IsBatchVehicleModalOpen = false;
        OnPropertyChanged(nameof(StagedVehiclesCount));
        OnPropertyChanged(nameof(BatchVehiclesTotalFee));

        // Also clear underlying specific staging arrays for safety
        CancelStagedAddon();
        CancelStagedReplace();
    }

    [RelayCommand]
    public void OpenBatchVehicleModal()
    {
        // Opens the combined vehicle modal only while the viewport list has items.
        if (CurrentStagedVehicles.Count > 0)
        {
            IsBatchVehicleModalOpen = true;
        }
    }

    [RelayCommand]
    public void RemoveStagedVehicleItem(VehicleModItem item)
    {
        // Null items, or items not in the viewport list, are ignored.
        if (item == null || !CurrentStagedVehicles.Contains(item)) return;

        // The item leaves the viewport list and whichever specific list holds it, keeping the
        // add-on, replace and combined views consistent.
        CurrentStagedVehicles.Remove(item);

        // Sync back to Addon staging
        if (StagedAddons.Contains(item)) StagedAddons.Remove(item);

        // Sync back to Replace staging
        if (StagedReplaces.Contains(item)) StagedReplaces.Remove(item);

        // The flags and current items of both specific lists are recomputed, because the item may
        // have come from either one.
        HasMultipleStagedVehicles = CurrentStagedVehicles.Count > 1;
        HasStagedAddon = StagedAddons.Count > 0;
        HasStagedReplace = StagedReplaces.Count > 0;
        IsMultipleStagedAddons = StagedAddons.Count > 1;
        IsMultipleStagedReplaces = StagedReplaces.Count > 1;
        StagedAddon = StagedAddons.FirstOrDefault();
        StagedReplace = StagedReplaces.FirstOrDefault();

        // If the removed vehicle was under review, the review moves to the first remaining
        // vehicle, or to null when none is left.
        if (ActiveReviewVehicle == item)
        {
            ActiveReviewVehicle = CurrentStagedVehicles.FirstOrDefault();
        }

        // All four totals are re-notified, since the item could affect the combined total and
        // either specific total.
        OnPropertyChanged(nameof(StagedVehiclesCount));
        OnPropertyChanged(nameof(BatchVehiclesTotalFee));
        OnPropertyChanged(nameof(BatchAddonTotalFee));
        OnPropertyChanged(nameof(BatchReplaceTotalFee));

        // An empty list closes the modal and ends the review outright.
        if (CurrentStagedVehicles.Count == 0)
        {
            IsBatchVehicleModalOpen = false;
            IsReviewingVehicle = false;
            ActiveReviewVehicle = null;
        }
    }

    [RelayCommand]
    public void ToggleGen9AutoConverter()
    {
        // Only flips the flag; its effect depends on where IsGen9AutoConverterActive is read.
        IsGen9AutoConverterActive = !IsGen9AutoConverterActive;
    }

    [RelayCommand]
    public void Toggle3DAutoRotate()
    {
        Is3DAutoRotate = !Is3DAutoRotate;
    }

    [RelayCommand]
    public void Toggle3DWireframe()
    {
        Is3DWireframe = !Is3DWireframe;
    }

    [RelayCommand]
    public void Reset3DCamera()
    {
        // Only zoom and brightness return to 1.0; the auto-rotate and wireframe toggles keep their
        // state.
        ViewportZoom = 1.0;
        ViewportBrightness = 1.0;
    }

    [RelayCommand]
    public void BrowsePedFiles()
    {
        // Accepts dlc.rpf, loose ped model files and archives, and passes them to
        // ProcessPedDropAsync as a discarded task.
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn các file model Ped (.ydd, .ytd, .yft, .ymt, dlc.rpf hoặc file nén .zip/.rar/.7z)");
        dialog.SetFilter("Gói Mod Ped (*.rpf;*.ydd;*.ytd;*.yft;*.ymt;*.zip;*.rar;*.7z)|*.rpf;*.ydd;*.ytd;*.yft;*.ymt;*.zip;*.rar;*.7z|Gói DLC RPF (*.rpf)|*.rpf|Tất cả file (*.*)|*.*");
        dialog.SetMultiselect(true);

        if (dialog.ShowDialog().GetValueOrDefault())
        {
            _ = ProcessPedDropAsync(dialog.GetFileNames());
        }
    }

    public async Task ProcessPedDropAsync(string[] rawFiles)
    {
        // Same flow as the replace path, except the ped service is awaited and nothing is copied
        // into the vehicle viewport list.
        if (rawFiles == null || rawFiles.Length == 0) return;

        var filtered = EnforceBatchLimit(rawFiles, "Nhân Vật Ped");

        _logger.LogInfo($"[*] Đang quét & phân tích {filtered.Length} file/gói Nhân Vật (PED)... Vui lòng đợi trong giây lát.");

        IsScanning = true;
        IsScanningPed = true;
        ScanningStatus = $"Đang đọc và phân tích file model Ped...";

        try
        {
            StagedPeds.Clear();
            var items = await _pedService.ImportPedModsAsync(filtered);
            foreach (var item in items)
            {
                StagedPeds.Add(item);
            }
            
            // Enforce FREE account "1 mod each" rule
            if (!_authService.IsOnline() && StagedPeds.Count > 1)
            {
                // When the auth service reports not online, only the first ped returned is kept,
                // as in the replace path.
                var firstPed = StagedPeds[0];
                StagedPeds.Clear();
                StagedPeds.Add(firstPed);
                _logger.LogWarning($"[👑 ĐẶC QUYỀN VIP] Tài khoản FREE chỉ hỗ trợ mod 1 nhân vật Ped mỗi lần. Chỉ giữ lại '{firstPed.Name}'. Vui lòng nâng cấp VIP để cài đặt không giới hạn!");
            }
            
            HasStagedPed = StagedPeds.Count > 0;
            IsMultipleStagedPeds = StagedPeds.Count > 1;
            StagedPed = StagedPeds.FirstOrDefault();
            OnPropertyChanged(nameof(BatchPedTotalFee));

            // Auto-open batch modal for skin staging queue (if 2+ items)
            if (IsMultipleStagedPeds)
            {
                // With two or more peds the batch modal opens automatically; a single ped stays in
                // the plain staged view.
                IsBatchPedModalOpen = true;
            }

            if (HasStagedPed)
            {
                _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedPeds.Count} nhân vật Ped sẵn sàng cài đặt.");
            }
            else
            {
                _logger.LogWarning("[!] Không nhận diện được file Nhân Vật Ped (.ydd, .ytd, .yft, .ymt).");
            }
        }
        finally
        {
            // Runs even if the import throws, so the scanning indicators never stay on.
            IsScanning = false;
            IsScanningPed = false;
            ScanningStatus = string.Empty;
        }
    }

    [RelayCommand]
    public void OpenBatchPedModal()
    {
        if (StagedPeds.Count > 0)
        {
            IsBatchPedModalOpen = true;
        }
    }

    [RelayCommand]
    public void RemoveStagedPedItem(PedModItem item)
    {
        // Same removal bookkeeping as the vehicle lists: the flags and current ped follow the
        // remaining count, and the modal closes when the list empties.
        if (item != null && StagedPeds.Contains(item))
        {
            StagedPeds.Remove(item);
            HasStagedPed = StagedPeds.Count > 0;
            IsMultipleStagedPeds = StagedPeds.Count > 1;
            StagedPed = StagedPeds.FirstOrDefault();
            OnPropertyChanged(nameof(BatchPedTotalFee));

            if (StagedPeds.Count == 0)
            {
                IsBatchPedModalOpen = false;
            }
        }
    }

    [RelayCommand]
    public void CancelStagedPed()
    {
        // Peds have no review viewport, so cancelling resets only the ped staging fields.
        StagedPeds.Clear();
        StagedPed = null;
        HasStagedPed = false;
        IsMultipleStagedPeds = false;
        IsBatchPedModalOpen = false;
        OnPropertyChanged(nameof(BatchPedTotalFee));
    }

    // --- ADDON MAPS DISPATCHER & ACTIONS ---

    [RelayCommand]
    public void BrowseAddonMapFile()
    {
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn gói Bản Đồ DLC (dlc.rpf hoặc .zip/.rar/.7z)");
        dialog.SetFilter("Gói Mod Bản Đồ (*.rpf;*.zip;*.rar;*.7z)|*.rpf;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*");
        dialog.SetMultiselect(true);

        if (dialog.ShowDialog().GetValueOrDefault())
        {
            _ = ProcessAddonMapDropAsync(dialog.GetFileNames());
        }
    }

    public async Task ProcessAddonMapDropAsync(string[] rawFiles)
    {
        if (rawFiles == null || rawFiles.Length == 0) return;

        // Expand folders recursively
        var expandedPaths = new List<string>();
        // Each dropped folder is searched in all its subfolders for files named dlc.rpf. With two
        // or more matches, each match becomes its own entry; with zero or one, the folder itself
        // is kept for the map service to resolve. A folder holding A\dlc.rpf and B\dlc.rpf yields
        // two paths, while a folder with one dlc.rpf yields the folder path. Plain files pass
        // through unchanged.
        foreach (var path in rawFiles)
        {
            if (Directory.Exists(path))
            {
                var dlcRpfs = Directory.GetFiles(path, "dlc.rpf", SearchOption.AllDirectories);
                if (dlcRpfs.Length > 1)
                {
                    expandedPaths.AddRange(dlcRpfs);
                }
                else
                {
                    expandedPaths.Add(path);
                }
            }
            else
            {
                expandedPaths.Add(path);
            }
        }

        // The batch limit applies after expansion, so it counts the dlc.rpf files found, not the
        // folders dropped.
        var filtered = EnforceBatchLimit(expandedPaths.ToArray(), "Bản Đồ Add-on");

        _logger.LogInfo($"[*] Đang quét & đào bới {filtered.Length} gói Bản Đồ DLC... Vui lòng đợi trong giây lát.");

        IsScanning = true;
        IsScanningAddonMap = true;
        ScanningStatus = $"Đang quét {filtered.Length} gói bản đồ DLC...";

        try
        {
            StagedAddonMaps.Clear();
            // Paths are resolved one at a time in order. Paths the service returns null for are
            // skipped, so the staged count can be smaller than filtered.Length.
            foreach (var file in filtered)
            {
                var item = await _mapService.ResolveModItemAsync(file);
                if (item != null)
                {
                    StagedAddonMaps.Add(item);
                }
            }

            HasStagedAddonMap = StagedAddonMaps.Count > 0;
            IsMultipleStagedAddonMaps = StagedAddonMaps.Count > 1;
            StagedAddonMap = StagedAddonMaps.FirstOrDefault();
            OnPropertyChanged(nameof(BatchAddonMapTotalFee));

            // As with peds, two or more resolved maps open the batch modal automatically.
            if (IsMultipleStagedAddonMaps)
            {
                IsBatchAddonMapModalOpen = true;
            }

            if (HasStagedAddonMap)
            {
                _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedAddonMaps.Count} bản đồ Add-on sẵn sàng cài đặt.");
            }
            else
            {
                _logger.LogWarning("[!] Không tìm thấy dlc.rpf hợp lệ trong các gói bản đồ.");
            }
        }
        finally
        {
            IsScanning = false;
            IsScanningAddonMap = false;
            ScanningStatus = string.Empty;
        }
    }

    [RelayCommand]
    public void OpenBatchAddonMapModal()
    {
        if (StagedAddonMaps.Count > 0)
        {
            IsBatchAddonMapModalOpen = true;
        }
    }

    [RelayCommand]
    public void RemoveStagedAddonMapItem(MapModItem item)
    {
        // Same removal bookkeeping for maps: the flags and current map follow the remaining count,
        // and the modal closes when the list empties.
        if (item != null && StagedAddonMaps.Contains(item))
        {
            StagedAddonMaps.Remove(item);
            HasStagedAddonMap = StagedAddonMaps.Count > 0;
            IsMultipleStagedAddonMaps = StagedAddonMaps.Count > 1;
            StagedAddonMap = StagedAddonMaps.FirstOrDefault();
            OnPropertyChanged(nameof(BatchAddonMapTotalFee));

            if (StagedAddonMaps.Count == 0)
            {
                IsBatchAddonMapModalOpen = false;
            }
        }
    }

    [RelayCommand]
    public void CancelStagedAddonMap()
    {
        // Resets all map staging fields together and re-notifies the map fee total.
        StagedAddonMaps.Clear();
        StagedAddonMap = null;
        HasStagedAddonMap = false;
        IsMultipleStagedAddonMaps = false;
        IsBatchAddonMapModalOpen = false;
        OnPropertyChanged(nameof(BatchAddonMapTotalFee));
    }
}
