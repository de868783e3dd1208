using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;

namespace GTA5ModInstaller.ViewModels
{
    public partial class AddonManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept in step with OnSelectedTabIndexChanged. Any name other than the five listed maps to
        /// tab 0.
        /// </summary>
        partial void OnCurrentSubViewChanged(string value)
        {
            var newIndex = value switch { "VEHICLES" => 0, "PEDS" => 1, "MAPS" => 2, "WEAPONS" => 3, "SCRIPTS" => 4, _ => 0 };
            // Writes only on a real change. Each handler sets the other property, so this guard,
            // plus the toolkit setter skipping equal values, ends the back-and-forth after one
            // round.
            if (SelectedTabIndex != newIndex) { SelectedTabIndex = newIndex; }
        }

        partial void OnSelectedTabIndexChanged(int value)
        {
            // Tab indexes outside 0–4 fall back to the vehicles view.
            CurrentSubView = value switch { 0 => "VEHICLES", 1 => "PEDS", 2 => "MAPS", 3 => "WEAPONS", 4 => "SCRIPTS", _ => "VEHICLES" };
            // The script list is reloaded each time the scripts tab is entered. The call is not
            // awaited, so the tab switch finishes before the list is filled.
            if (value == 4) LoadInstalledScriptsAsync();
        }

        partial void OnStagedPedChanged(PedModItem value) => TriggerPedPreviewLoad();

        partial void OnStagedWeaponChanged(WeaponModItem value) => TriggerWeaponPreviewLoad();

        partial void OnActiveReviewVehicleChanged(VehicleModItem? value)
        {
            if (value != null)
            {
                // Picks the preview model in this order: a "_hi" .yft/.ytf, then any .yft/.ytf,
                // then a .rpf, then SourcePath, else empty. For { "adder.yft", "adder_hi.yft" }
                // the result is "adder_hi.yft". A null FilePaths skips straight to SourcePath.
                ReviewModelPath = value.FilePaths?.FirstOrDefault(f => f.EndsWith("_hi.yft", StringComparison.OrdinalIgnoreCase) || f.EndsWith("_hi.ytf", StringComparison.OrdinalIgnoreCase))
                    ?? value.FilePaths?.FirstOrDefault(f => f.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase))
                    ?? value.FilePaths?.FirstOrDefault(f => f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
                    ?? value.SourcePath ?? string.Empty;
                IsReviewingVehicle = true;
            }
            else
            {
                ReviewModelPath = string.Empty;
                IsReviewingVehicle = false;
            }
            // Called directly as well as through OnReviewModelPathChanged. The path handler fires
            // only when the path changes, so a different vehicle with the same path, or clearing
            // an already empty path, would otherwise show no new preview.
            TriggerPreviewLoad();
        }

        partial void OnReviewModelPathChanged(string value) => TriggerPreviewLoad();

        /// <summary>
        /// Script search only re-filters the loaded list; it does not reload scripts.
        /// </summary>
        partial void OnScriptSearchFilterChanged(string value) => ApplyScriptFilter();

        /// <summary>
        /// The shared filter reloads the vehicle, ped, map and weapon lists together. None of the
        /// loads is awaited.
        /// </summary>
        partial void OnSearchFilterChanged(string value) { LoadInstalledVehiclesAsync(); LoadInstalledPedsAsync(); LoadInstalledMapsAsync(); LoadInstalledWeaponsAsync(); }

        [RelayCommand]
        private void SelectPedForReview(PedModItem item) => StagedPed = item;

        [RelayCommand]
        private void SelectWeaponForReview(WeaponModItem item) => StagedWeapon = item;

        [RelayCommand]
        private void SaveMenyooPreview()
        {
            // A blank entity search opens no window.
            if (string.IsNullOrWhiteSpace(MenyooEntitySearch)) return;
            var menyooWin = new GTA5ModInstaller.Views.AddonModals.MenyooPlacerWindow();
            // Loading is not awaited, so the window is shown while it is still loading.
            _ = menyooWin.InitializeAndLoadAsync(MenyooEntitySearch, isStaging: true);
            menyooWin.Show();
        }

        [RelayCommand]
        private async Task RefreshDlcsAsync() => await RefreshDlcsAsyncCore();

        [RelayCommand]
        private void SelectSubView(string viewName) => CurrentSubView = viewName;

        [RelayCommand]
        private void BrowseAddonFile()
        {
            var dialog = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Vehicle Mod",
                AllowMultiple = false,
                FileTypeFilter = ModArchiveFileFilters
            };

            // Null outside a classic desktop lifetime. In that case a null storage provider is
            // handed to the dialog service.
            var wrapperView = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow : null;

            _ = GTA5ModInstaller.Services.ThreadSafeDialogService.BrowseFileAsync(dialog, wrapperView?.StorageProvider, (files) =>
            {
                // Only the first picked file is used. TryGetLocalPath gives null for items with no
                // local path, and those are ignored.
                if (files.Count > 0)
                {
                    var path = files[0].TryGetLocalPath();
                    // This only records the path and does not stage it, unlike the other archive
                    // browse commands.
                    if (!string.IsNullOrEmpty(path)) AddonArchivePath = path;
                }
            });
        }

        [RelayCommand]
        private void BrowseVehicleFile()
        {
            var dialog = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Vehicle Mod",
                AllowMultiple = false,
                FileTypeFilter = ModArchiveFileFilters
            };

            var wrapperView = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow : null;

            _ = GTA5ModInstaller.Services.ThreadSafeDialogService.BrowseFileAsync(dialog, wrapperView?.StorageProvider, (files) =>
            { if (files.Count > 0) { var path = files[0].TryGetLocalPath(); if (!string.IsNullOrEmpty(path)) { AddonArchivePath = path; StageAddonArchive(path); } } });
        }

        [RelayCommand]
        private void OpenBatchAddonModal()
        {
            // Opening an already open modal does nothing.
            if (IsBatchAddonModalOpen)
                return;

            IsBatchAddonModalOpen = true;
        }

        [RelayCommand]
        private void CloseBatchAddonModal()
        {
            if (!IsBatchAddonModalOpen)
                return;

            IsBatchAddonModalOpen = false;
        }

        [RelayCommand]
        private async Task InstallStagedAddonAsync()
        {
            if (StagedAddonItems.Count == 0)
                return;

            // Passes a snapshot, so changes to the staged collection during the install do not
            // touch the list being installed.
            await InstallVehicles(StagedAddonItems.ToList());
        }

        [RelayCommand]
        private void RemoveStagedAddonItem(VehicleModItem? item)
        {
            if (item == null)
                return;

            StagedAddonItems.Remove(item);
            // The old image is dropped first so the removed item's preview is not left on screen
            // while the next one loads.
            PreviewImage = null;
            TriggerPreviewLoad();
        }

        [RelayCommand]
        private void CancelStagedAddon()
        {
            // Cancelling closes the modal, empties the staging list and drops both preview images.
            CloseBatchAddonModal();
            StagedAddonItems.Clear();
            PreviewImage = null;
            ModelTexturesPreviewImage = null;
        }

        [RelayCommand]
        private void BrowseReplaceFiles()
        {
            var dialog = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Replace Files",
                AllowMultiple = false,
                FileTypeFilter = ModArchiveFileFilters
            };

            var wrapperView = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow : null;

            _ = GTA5ModInstaller.Services.ThreadSafeDialogService.BrowseFileAsync(dialog, wrapperView?.StorageProvider, (files) =>
            { if (files.Count > 0) { var path = files[0].TryGetLocalPath(); if (!string.IsNullOrEmpty(path)) { AddonArchivePath = path; StageAddonArchive(path); } } });
        }

        [RelayCommand]
        private void OpenBatchReplaceModal()
        {
            if (IsBatchReplaceModalOpen)
                return;

            // Refreshes the scope text before the modal opens, so it shows the current value and
            // not the one from the last time it opened.
            OnPropertyChanged(nameof(VehicleSearchScopeInfoText));
            IsBatchReplaceModalOpen = true;
        }

        [RelayCommand]
        private void CloseBatchReplaceModal()
        {
            if (!IsBatchReplaceModalOpen)
                return;

            IsBatchReplaceModalOpen = false;
        }

        [RelayCommand]
        private void RemoveStagedReplaceItem(VehicleModItem? item)
        {
            if (item == null)
                return;

            StagedReplaceItems.Remove(item);
            PreviewImage = null;
            TriggerPreviewLoad();
        }

        [RelayCommand]
        private async Task InstallStagedReplaceAsync()
        {
            if (StagedReplaceItems.Count == 0)
                return;

            await ReplaceVehicles(StagedReplaceItems.ToList());
        }

        [RelayCommand]
        private void CancelStagedReplace()
        {
            CloseBatchReplaceModal();
            StagedReplaceItems.Clear();
            PreviewImage = null;
            ModelTexturesPreviewImage = null;
        }

        [RelayCommand]
        private void ClearReview()
        {
            // Emptying the path also starts a preview load through OnReviewModelPathChanged when
            // the path was not already empty. ActiveReviewVehicle is left as it is.
            ReviewModelPath = string.Empty;
            IsReviewingVehicle = false;
            PreviewImage = null;
        }

        [RelayCommand]
        private void OpenBatchVehicleModal()
        {
            if (IsBatchVehicleModalOpen)
                return;

            OnPropertyChanged(nameof(VehicleSearchScopeInfoText));
            IsBatchVehicleModalOpen = true;
        }

        [RelayCommand]
        private void CloseBatchVehicleModal()
        {
            if (!IsBatchVehicleModalOpen)
                return;

            IsBatchVehicleModalOpen = false;
        }

        [RelayCommand]
        private void RemoveStagedVehicleItem(VehicleModItem? item)
        {
            if (item == null)
                return;

            StagedVehicleItems.Remove(item);
            PreviewImage = null;
            TriggerPreviewLoad();
        }

        [RelayCommand]
        private async Task InstallSelectedVehiclesAsync()
        {
            if (StagedVehicleItems.Count == 0)
                return;

            await InstallVehicles(StagedVehicleItems.ToList());
        }

        [RelayCommand]
        private void ToggleGen9AutoConverter() => Gen9AutoConverterEnabled = !Gen9AutoConverterEnabled;

        [RelayCommand]
        private void Toggle3DAutoRotate() => Is3DAutoRotateEnabled = !Is3DAutoRotateEnabled;

        [RelayCommand]
        private void Toggle3DWireframe() => Is3DWireframeEnabled = !Is3DWireframeEnabled;

        [RelayCommand]
        private void Reset3DCamera() => Trigger3DCameraReset();

        [RelayCommand]
        private async Task InstallReviewVehicleAsync()
        {
            // Does nothing when no vehicle is under review.
            if (ActiveReviewVehicle != null)
                await InstallVehicles(new List<VehicleModItem> { ActiveReviewVehicle });
        }

        [RelayCommand]
        private void BrowsePedFiles()
        {
            var dialog = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Ped Mod",
                AllowMultiple = false,
                FileTypeFilter = ModArchiveFileFilters
            };

            var wrapperView = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow : null;

            _ = GTA5ModInstaller.Services.ThreadSafeDialogService.BrowseFileAsync(dialog, wrapperView?.StorageProvider, (files) =>
            { if (files.Count > 0) { var path = files[0].TryGetLocalPath(); if (!string.IsNullOrEmpty(path)) { AddonArchivePath = path; StageAddonArchive(path); } } });
        }

        [RelayCommand]
        private void OpenBatchPedModal()
        {
            if (IsBatchPedModalOpen)
                return;

            OnPropertyChanged(nameof(MapSearchScopeInfoText));
            IsBatchPedModalOpen = true;
        }

        [RelayCommand]
        private void CloseBatchPedModal()
        {
            if (!IsBatchPedModalOpen)
                return;

            IsBatchPedModalOpen = false;
        }

        [RelayCommand]
        private void RemoveStagedPedItem(PedModItem? item)
        {
            if (item == null)
                return;

            StagedPedItems.Remove(item);
            TriggerPreviewLoad();
        }

        [RelayCommand]
        private async Task InstallStagedPedAsync()
        {
            if (StagedPedItems.Count == 0)
                return;

            await InstallPeds(StagedPedItems.ToList());
        }

        [RelayCommand]
        private void CancelStagedPed()
        {
            CloseBatchPedModal();
            StagedPedItems.Clear();
            PreviewImage = null;
            ModelTexturesPreviewImage = null;
        }

        [RelayCommand]
        private void BrowseAddonMapFile()
        {
            var dialog = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Map Mod",
                AllowMultiple = false,
                FileTypeFilter = ModArchiveFileFilters
            };

            var wrapperView = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow : null;

            _ = GTA5ModInstaller.Services.ThreadSafeDialogService.BrowseFileAsync(dialog, wrapperView?.StorageProvider, (files) =>
            { if (files.Count > 0) { var path = files[0].TryGetLocalPath(); if (!string.IsNullOrEmpty(path)) { AddonArchivePath = path; StageAddonArchive(path); } } });
        }

        [RelayCommand]
        private void OpenBatchAddonMapModal()
        {
            if (IsBatchAddonMapModalOpen)
                return;

            OnPropertyChanged(nameof(MapAddonsSearchScopeInfoText));
            IsBatchAddonMapModalOpen = true;
        }

        [RelayCommand]
        private void CloseBatchAddonMapModal()
        {
            if (!IsBatchAddonMapModalOpen)
                return;

            IsBatchAddonMapModalOpen = false;
        }

        [RelayCommand]
        private void RemoveStagedAddonMapItem(MapModItem? item)
        {
            if (item == null)
                return;

            StagedAddonMapItems.Remove(item);
            PreviewImage = null;
            TriggerPreviewLoad();
        }

        [RelayCommand]
        private async Task InstallStagedAddonMapAsync()
        {
            if (StagedAddonMapItems.Count == 0)
                return;

            await InstallMaps(StagedAddonMapItems.ToList());
        }

        [RelayCommand]
        private void CancelStagedAddonMap()
        {
            CloseBatchAddonMapModal();
            StagedAddonMapItems.Clear();
            PreviewImage = null;
            ModelTexturesPreviewImage = null;
        }

        [RelayCommand]
        private void BrowseMenyooMapFile()
        {
            var dialog = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Menyoo Map XML",
                AllowMultiple = false,
                FileTypeFilter = new List<Avalonia.Platform.Storage.FilePickerFileType>
                {
                    new("Menyoo XML") { Patterns = new List<string> { "*.xml" }, MimeTypes = new List<string> { "text/xml", "application/xml" } },
                    new("All Files") { Patterns = new List<string> { "*.*" } }
                }
            };

            var wrapperView = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow : null;

            _ = GTA5ModInstaller.Services.ThreadSafeDialogService.BrowseFileAsync(dialog, wrapperView?.StorageProvider, (files) =>
            { if (files.Count > 0) { var path = files[0].TryGetLocalPath(); if (!string.IsNullOrEmpty(path)) { MenyooMapSourceFile = path; CreateMenyooMapFromFile(path); } } });
        }

        [RelayCommand]
        private void OpenBatchMenyooMapModal()
        {
            if (IsBatchMenyooMapModalOpen)
                return;

            IsBatchMenyooMapModalOpen = true;
        }

        [RelayCommand]
        private void CloseBatchMenyooMapModal()
        {
            if (!IsBatchMenyooMapModalOpen)
                return;

            IsBatchMenyooMapModalOpen = false;
        }

        [RelayCommand]
        private async Task InstallStagedMenyooMapAsync()
        {
            // Nothing is installed until a Menyoo map file has been staged.
            if (string.IsNullOrWhiteSpace(StagedMenyooMapFile))
                return;

            // The staged XML becomes the current archive path for this install.
            AddonArchivePath = StagedMenyooMapFile;
            // The selection is replaced only when staged mods exist; with none, the earlier
            // selection stays in place.
            if (_stagedMenyooMapMods.Count > 0)
                _selectedAddonMapItems = _stagedMenyooMapMods.ToList();
            // Unlike the other installs, this passes the staged list itself, not a copy.
            await InstallMaps(_stagedMenyooMapMods);
        }
    }
}
