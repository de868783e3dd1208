/*
 * Handles the property-change hooks and provides the modal and install commands for the addon
 * manager view model. The sub-view name and the tab index mirror each other, so changing either
 * one updates the other. CommunityToolkit setters call these hooks only when the new value
 * differs, which keeps the pair from looping. Choosing a vehicle to review picks a model file and
 * reloads the preview, and the ped and weapon hooks reload their own previews. Each Close command
 * only clears its own modal flag. Each Install command returns early when its staged list is empty
 * and otherwise hands off to its batch installer.
 */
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
        partial void OnCurrentSubViewChanged(string value)
        {
            // Unknown names fall back to index 0. For example, "MAPS" gives 2, and the guard skips
            // the write when the tab is already 2, so the two hooks stop bouncing.
            var newIndex = value switch { "VEHICLES" => 0, "PEDS" => 1, "MAPS" => 2, "WEAPONS" => 3, "SCRIPTS" => 4, _ => 0 };
            if (SelectedTabIndex != newIndex) { SelectedTabIndex = newIndex; }
        }

        partial void OnSelectedTabIndexChanged(int value)
        {
            // Out-of-range indexes fall back to VEHICLES. Only the scripts tab (4) reloads its
            // list when selected, and that load is started without awaiting, so the hook returns
            // at once.
            CurrentSubView = value switch { 0 => "VEHICLES", 1 => "PEDS", 2 => "MAPS", 3 => "WEAPONS", 4 => "SCRIPTS", _ => "VEHICLES" };
            if (value == 4) LoadInstalledScriptsAsync();
        }

        partial void OnStagedPedChanged(PedModItem value) => TriggerPedPreviewLoad();

        partial void OnStagedWeaponChanged(WeaponModItem value) => TriggerWeaponPreviewLoad();

        partial void OnActiveReviewVehicleChanged(VehicleModItem? value)
        {
            if (value != null)
            {
                // Picks the preview model in this order: a _hi.yft or _hi.ytf file, then any .yft
                // or .ytf, then an .rpf, then SourcePath, then empty. For files car.yft and
                // car_hi.yft, car_hi.yft wins even though it comes second. When FilePaths is null,
                // the choice falls straight through to SourcePath.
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
            // Called here as well as from the path hook, because that hook fires only when the
            // path changes. This way, picking a vehicle whose path matches the current one still
            // refreshes the preview.
            TriggerPreviewLoad();
        }

        partial void OnReviewModelPathChanged(string value) => TriggerPreviewLoad();

        partial void OnScriptSearchFilterChanged(string value) => ApplyScriptFilter();

        /// <summary>
        /// Any search change reloads the vehicle, ped, map and weapon lists, while scripts use
        /// their own filter.
        /// </summary>
        partial void OnSearchFilterChanged(string value) { LoadInstalledVehiclesAsync(); LoadInstalledPedsAsync(); LoadInstalledMapsAsync(); LoadInstalledWeaponsAsync(); }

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
            if (StagedAddons.Count == 0)
                return;

            await InstallBatchAddonsAsync();
        }

        [RelayCommand]
        private void CloseBatchReplaceModal()
        {
            if (!IsBatchReplaceModalOpen)
                return;

            IsBatchReplaceModalOpen = false;
        }

        [RelayCommand]
        private async Task InstallStagedReplaceAsync()
        {
            if (StagedReplaces.Count == 0)
                return;

            await InstallStagedReplacesAsync();
        }

        [RelayCommand]
        private void CloseBatchVehicleModal()
        {
            if (!IsBatchVehicleModalOpen)
                return;

            IsBatchVehicleModalOpen = false;
        }

        [RelayCommand]
        private async Task InstallSelectedVehiclesAsync()
        {
            if (CurrentStagedVehicles.Count == 0)
                return;

            await InstallSelectedBatchAsync();
        }

        [RelayCommand]
        private async Task InstallReviewVehicleAsync()
        {
            if (ActiveReviewVehicle != null)
                await InstallVehicleAsync();
        }

        [RelayCommand]
        private void CloseBatchPedModal()
        {
            if (!IsBatchPedModalOpen)
                return;

            IsBatchPedModalOpen = false;
        }

        [RelayCommand]
        private async Task InstallStagedPedAsync()
        {
            if (StagedPeds.Count == 0)
                return;

            await InstallStagedPedsAsync();
        }

        [RelayCommand]
        private void CloseBatchAddonMapModal()
        {
            if (!IsBatchAddonMapModalOpen)
                return;

            IsBatchAddonMapModalOpen = false;
        }

        [RelayCommand]
        private async Task InstallStagedAddonMapAsync()
        {
            if (StagedAddonMaps.Count == 0)
                return;

            await InstallBatchAddonMapsAsync();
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
            if (StagedMenyooMaps.Count == 0)
                return;

            await InstallStagedMenyooMapsAsync();
        }
    }
}
