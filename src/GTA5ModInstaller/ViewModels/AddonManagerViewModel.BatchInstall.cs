/*
 * Installs staged maps and vehicles into the selected game in batches, using four methods that
 * share one sequence. Each method returns early if there is nothing to install, an install of its
 * kind is already running, or no game install is selected. It then charges tokens through
 * CheckAndDeductTokens, one per item, before any install starts. It sets a busy flag, installs
 * items one at a time through the map or vehicle service and removes each success from its staging
 * collections. Finally it reloads the installed list if anything succeeded, recomputes the staging
 * flags, closes the batch modal once nothing is left staged and clears the busy flag in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using GTA5ModInstaller.Models;
using Newtonsoft.Json;

namespace GTA5ModInstaller.ViewModels
{
    public partial class AddonManagerViewModel : BaseViewModel
    {
        // Hàm xử lý cài đặt hàng loạt nhiều Bản đồ MAP đã chọn
        private async Task InstallSelectedMapsBatchAsync()
        {
            // The selection is copied into a list so that removing installed maps from StagedMaps
            // inside the loop does not disturb the loop over this snapshot.
            var selectedMaps = StagedMaps.Where(m => m.IsSelected).ToList();
            // The busy flag is set only after the token check passes, so this guard blocks a
            // second batch only once the first has started installing.
            if (selectedMaps.Count == 0 || IsInstallingMap)
                return;

            var game = _gameDetectionService.SelectedInstall;
            if (game == null)
                return;

            // The fee is one token per selected map whatever its type, so three selected maps cost
            // 3 tokens. It is deducted before any install runs and does not depend on how many
            // succeed.
            int totalFee = selectedMaps.Count;
            if (!CheckAndDeductTokens(totalFee, $"Cài đặt {selectedMaps.Count} Bản Đồ Đã Chọn"))
                return;

            try
            {
                IsInstallingMap = true;
                _logger.LogInfo($"⏳ Bắt đầu cài đặt {selectedMaps.Count} Bản Đồ được chọn...");

                int successCount = 0;
                for (int i = 0; i < selectedMaps.Count; i++)
                {
                    var map = selectedMaps[i];
                    bool success = false;

                    // Install calls are chosen by MapType. A map whose type matches none of the
                    // three branches keeps success false and stays staged.
                    if (map.MapType == MapType.AddonDlc)
                    {
                        // On an Enhanced game this branch only adds a log line, and the same
                        // InstallAddonDlcAsync call runs in both cases.
                        if (game.IsEnhanced)
                        {
                            _logger.LogInfo($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho DLC Map '{map.Name}'...");
                        }
                        success = await _mapService.InstallAddonDlcAsync(game, map);
                    }
                    else if (map.MapType == MapType.Ymap)
                    {
                        if (game.IsEnhanced)
                        {
                            _logger.LogInfo($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho Bản Đồ YMAP '{map.Name}'...");
                        }
                        success = await _mapService.InstallMapAsync(game, map);
                    }
                    else if (map.MapType == MapType.MenyooXml)
                    {
                        success = await _mapService.InstallMenyooAsync(game, map);
                    }

                    // Only successful maps leave StagedMaps, so failed ones remain for a retry.
                    // The notifications fire per item so bound counts shrink as the batch
                    // progresses.
                    if (success)
                    {
                        successCount++;
                        StagedMaps.Remove(map);

                        OnPropertyChanged("BatchMapTotalFee");
                        OnPropertyChanged("StagedMapsCount");
                        OnPropertyChanged("HasMultipleStagedMaps");
                    }
                }

                if (successCount > 0)
                {
                    _logger.LogSuccess($"🎉 ĐÃ CÀI ĐẶT THÀNH CÔNG {successCount}/{selectedMaps.Count} BẢN ĐỒ ĐÃ CHỌN!");
                    // The installed-maps list is reloaded only when at least one map went in,
                    // which avoids a reload after a batch where every install failed.
                    await LoadInstalledMapsAsync();
                }

                // The flags are rebuilt from what is left. ActiveReviewMap becomes the first
                // leftover map, or null when all were installed.
                HasStagedMap = StagedMaps.Count > 0;
                IsMultipleStagedMaps = StagedMaps.Count > 1;
                ActiveReviewMap = StagedMaps.FirstOrDefault();

                OnPropertyChanged("BatchMapTotalFee");
                OnPropertyChanged("StagedMapsCount");
                OnPropertyChanged("HasMultipleStagedMaps");

                // The modal stays open while any map remains staged, including ones that failed
                // here.
                if (StagedMaps.Count == 0)
                {
                    IsBatchMapModalOpen = false;
                }
            }
            catch (Exception ex)
            {
                // This is the only method of the four that catches. An exception ends the loop
                // early, later maps stay staged, and the tokens already deducted are not touched
                // here.
                _logger.LogError($"Lỗi cài đặt bản đồ đã chọn: {ex.Message}", ex);
            }
            finally
            {
                // Resetting in finally keeps the busy flag from staying true after an exception,
                // which would otherwise block every later map batch.
                IsInstallingMap = false;
            }
        }

        private async Task InstallSelectedBatchAsync()
        {
            // The empty check here covers the whole staged collection. An empty selection is
            // checked separately below so the user gets a warning instead of a silent return.
            if (CurrentStagedVehicles.Count == 0 || IsInstallingAddon) return;

            var selectedVehicles = CurrentStagedVehicles.Where(v => v.IsSelected).ToList();
            if (selectedVehicles.Count == 0)
            {
                _logger.LogWarning("Chưa có xe nào được chọn để cài đặt!");
                return;
            }

            var game = _gameDetectionService.SelectedInstall;
            if (game == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            // Both branches of the conditional give 1, so the fee equals the number of selected
            // vehicles, for example 4 vehicles cost 4 tokens.
            int totalFee = selectedVehicles.Sum(v => v.IsAddonMode ? 1 : 1);
            if (!CheckAndDeductTokens(totalFee, $"Cài đặt {selectedVehicles.Count} Xe Mod")) return;

            try
            {
                IsInstallingAddon = true;
                _logger.LogInfo($"⏳ Bắt đầu cài đặt hàng loạt {selectedVehicles.Count} xe đã chọn vào game...");

                int successCount = 0;
                for (int i = 0; i < selectedVehicles.Count; i++)
                {
                    var vehicle = selectedVehicles[i];

                    if (game.IsEnhanced)
                    {
                        _logger.LogInfo($"⚡ [GEN9 CONVERTER] Tự động nâng cấp Gen9 DX12 cho '{vehicle.Name}'...");
                    }

                    _logger.LogInfo($"[{i + 1}/{selectedVehicles.Count}] Đang cài đặt xe '{vehicle.Name}' ({vehicle.ModeDisplay})...");
                    // Installs are awaited one after another, so only one vehicle is being
                    // installed at any moment.
                    bool success = await _vehicleService.InstallVehicleModAsync(game, vehicle);
                    if (success)
                    {
                        successCount++;
                        // OnVehicleInstallCompleted runs before the vehicle is removed from any
                        // staging collection.
                        OnVehicleInstallCompleted(vehicle);
                        CurrentStagedVehicles.Remove(vehicle);

                        // A staged vehicle can also be held in StagedAddons or StagedReplaces. It
                        // is removed from whichever holds it so those lists stay in line with
                        // CurrentStagedVehicles.
                        if (StagedAddons.Contains(vehicle)) StagedAddons.Remove(vehicle);
                        if (StagedReplaces.Contains(vehicle)) StagedReplaces.Remove(vehicle);
                    }
                }

                if (successCount > 0)
                {
                    _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {successCount}/{selectedVehicles.Count} xe!");
                    await LoadInstalledVehiclesAsync();
                }

                HasMultipleStagedVehicles = CurrentStagedVehicles.Count > 1;
                HasStagedAddon = StagedAddons.Count > 0;
                HasStagedReplace = StagedReplaces.Count > 0;
                IsMultipleStagedAddons = StagedAddons.Count > 1;
                IsMultipleStagedReplaces = StagedReplaces.Count > 1;
                StagedAddon = StagedAddons.FirstOrDefault();
                StagedReplace = StagedReplaces.FirstOrDefault();

                // The current review vehicle is kept if it is still staged. Otherwise the review
                // moves to the first remaining vehicle, or to null.
                if (ActiveReviewVehicle == null || !CurrentStagedVehicles.Contains(ActiveReviewVehicle))
                {
                    ActiveReviewVehicle = CurrentStagedVehicles.FirstOrDefault();
                }

                OnPropertyChanged("StagedVehiclesCount");
                OnPropertyChanged("BatchVehiclesTotalFee");

                // With nothing left staged, both the batch modal and the review view are closed.
                if (CurrentStagedVehicles.Count == 0)
                {
                    IsBatchVehicleModalOpen = false;
                    IsReviewingVehicle = false;
                }
            }
            finally
            {
                // There is no catch here, so a service exception propagates to the caller after
                // this reset runs.
                IsInstallingAddon = false;
            }
        }

        /// <summary>
        /// Installs every vehicle in StagedAddons regardless of IsSelected, charging one token per
        /// staged add-on.
        /// </summary>
        private async Task InstallBatchAddonsAsync()
        {
            if (StagedAddons.Count == 0 || IsInstallingAddon)
                return;

            var game = _gameDetectionService.SelectedInstall;
            if (game == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            int totalFee = StagedAddons.Count;
            if (!CheckAndDeductTokens(totalFee, $"Cài đặt {StagedAddons.Count} Xe Add-on"))
                return;

            try
            {
                IsInstallingAddon = true;
                _logger.LogInfo($"⏳ Bắt đầu cài đặt hàng loạt {StagedAddons.Count} Xe Add-on vào game...");

                // The staged add-ons are copied into a snapshot because successful ones are
                // removed from StagedAddons during the loop.
                var addonsList = StagedAddons.ToList();
                int successCount = 0;

                for (int i = 0; i < addonsList.Count; i++)
                {
                    var addon = addonsList[i];

                    if (game.IsEnhanced)
                    {
                        _logger.LogInfo($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho '{addon.Name}'...");
                    }

                    _logger.LogInfo($"[{i + 1}/{addonsList.Count}] Đang tiến hành cài đặt Xe Add-on '{addon.Name}' (Mã spawn: {addon.SpawnName})...");

                    bool success = await _vehicleService.InstallVehicleModAsync(game, addon);
                    if (success)
                    {
                        successCount++;
                        OnVehicleInstallCompleted(addon);
                        // Failed add-ons stay in StagedAddons and remain counted in
                        // BatchAddonTotalFee for the next attempt.
                        StagedAddons.Remove(addon);
                        OnPropertyChanged("BatchAddonTotalFee");
                    }
                }

                if (successCount > 0)
                {
                    _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {successCount}/{addonsList.Count} Xe Add-on!");
                    await LoadInstalledVehiclesAsync();
                }

                HasStagedAddon = StagedAddons.Count > 0;
                IsMultipleStagedAddons = StagedAddons.Count > 1;
                StagedAddon = StagedAddons.FirstOrDefault();
                OnPropertyChanged("BatchAddonTotalFee");

                if (StagedAddons.Count == 0)
                {
                    IsBatchAddonModalOpen = false;
                }
            }
            finally
            {
                IsInstallingAddon = false;
            }
        }

        /// <summary>
        /// Installs every staged add-on map as a DLC pack. Its busy flag IsInstallingAddonMap is
        /// separate from IsInstallingMap, so this guard does not look at the selected-maps batch.
        /// </summary>
        private async Task InstallBatchAddonMapsAsync()
        {
            if (StagedAddonMaps.Count == 0 || IsInstallingAddonMap)
                return;

            var game = _gameDetectionService.SelectedInstall;
            // Unlike the vehicle methods, a missing game install returns here without logging
            // anything.
            if (game == null)
                return;

            int totalFee = StagedAddonMaps.Count;
            if (!CheckAndDeductTokens(totalFee, $"Cài đặt {StagedAddonMaps.Count} Bản Đồ Add-on"))
                return;

            try
            {
                IsInstallingAddonMap = true;
                _logger.LogInfo($"⏳ Đang tiến hành cài đặt {StagedAddonMaps.Count} Gói Bản Đồ DLC vào dlcpacks...");

                // The staged add-on maps are copied into a snapshot so removing successes from
                // StagedAddonMaps cannot disturb the loop.
                var mapsList = StagedAddonMaps.ToList();
                int successCount = 0;
                for (int i = 0; i < mapsList.Count; i++)
                {
                    var map = mapsList[i];
                    if (game.IsEnhanced)
                    {
                        _logger.LogInfo($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho DLC Map '{map.Name}'...");
                    }
                    bool success = await _mapService.InstallAddonDlcAsync(game, map);
                    if (success)
                    {
                        successCount++;
                        StagedAddonMaps.Remove(map);
                        OnPropertyChanged("BatchAddonMapTotalFee");
                    }
                }

                if (successCount > 0)
                {
                    _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {successCount}/{mapsList.Count} Bản Đồ Add-on!");
                    await LoadInstalledMapsAsync();
                }

                // The flags and StagedAddonMap are recomputed from whatever failed to install,
                // becoming false and null when the collection is empty.
                HasStagedAddonMap = StagedAddonMaps.Count > 0;
                IsMultipleStagedAddonMaps = StagedAddonMaps.Count > 1;
                StagedAddonMap = StagedAddonMaps.FirstOrDefault();
                OnPropertyChanged("BatchAddonMapTotalFee");

                if (StagedAddonMaps.Count == 0)
                {
                    IsBatchAddonMapModalOpen = false;
                }
            }
            finally
            {
                IsInstallingAddonMap = false;
            }
        }
    }
}
