/*
 * Installs queued ("staged") add-ons into the selected game: batches of maps, Menyoo maps, peds
 * and replacement vehicles, plus a single script. Each batch method runs in the same order. It
 * returns early when nothing is staged, an install of that kind is running or no game is selected.
 * It then deducts the token fee once for the whole queue and installs a snapshot of the queue one
 * item at a time, removing each success from the live collection. Afterwards it reloads the
 * installed list only if something succeeded, recomputes the staged flags and shown item, and
 * closes the batch modal once the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;

namespace GTA5ModInstaller.ViewModels;

public partial class AddonManagerViewModel : BaseViewModel
{
    public async Task InstallStagedMapsAsync()
    {
        // IsInstallingMap stays true across every await below, so a second call made while a batch
        // is running returns here instead of installing the same items twice.
        if (StagedMaps.Count == 0 || IsInstallingMap) return;

        var game = _gameDetectionService.SelectedInstall;
        if (game == null) return;

        // The fee is read before any item is removed, because removals during the loop change
        // BatchMapTotalFee.
        int totalFee = BatchMapTotalFee;
        if (!CheckAndDeductTokens(totalFee, $"Cài đặt {StagedMaps.Count} Bản Đồ"))
            return;

        try
        {
            IsInstallingMap = true;
            _logger.Log($"⏳ Bắt đầu cài đặt {StagedMaps.Count} Bản Đồ theo phân loại tự động...");

            // The loop walks a copy because it removes from StagedMaps as it goes; calling Remove
            // on the collection being enumerated would break its enumerator.
            var copied = StagedMaps.ToList();
            int successCount = 0;

            foreach (var m in copied)
            {
                bool success = false;
                // A MapType not handled by any case leaves success false, so that map stays
                // staged.
                switch (m.MapType)
                {
                    case MapType.AddonDlc:
                        // The Enhanced check only adds a log line; the same service call is made
                        // for both game kinds.
                        if (game.IsEnhanced)
                        {
                            _logger.Log($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho DLC Map '{m.Name}'...");
                        }
                        success = await _mapService.InstallAddonDlcAsync(game, m);
                        break;
                    case MapType.Ymap:
                        if (game.IsEnhanced)
                        {
                            _logger.Log($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho Bản Đồ YMAP '{m.Name}'...");
                        }
                        success = await _mapService.InstallYmapAsync(game, m);
                        break;
                    case MapType.MenyooXml:
                        success = await _mapService.InstallMenyooAsync(game, m);
                        break;
                }

                // Example: with 3 maps staged and 2 succeeding, 1 stays queued, the log reads
                // "2/3", HasStagedMap is true, IsMultipleStagedMaps is false, ActiveReviewMap
                // becomes the failed map and the modal stays open.
                if (success)
                {
                    successCount++;
                    StagedMaps.Remove(m);
                    // Notifications are raised per removal so that bound fee and count displays
                    // update while later items are still installing.
                    OnPropertyChanged(nameof(BatchMapTotalFee));
                    OnPropertyChanged(nameof(StagedMapsCount));
                    OnPropertyChanged(nameof(HasMultipleStagedMaps));
                }
            }

            if (successCount > 0)
            {
                _logger.LogSuccess($"🎉 ĐÃ HOÀN TẤT CÀI ĐẶT THÀNH CÔNG {successCount}/{copied.Count} BẢN ĐỒ!");
                await LoadInstalledMapsAsync();
            }

            // These flags are plain properties set here rather than derived from the collection,
            // so they must be refreshed after every batch.
            HasStagedMap = StagedMaps.Count > 0;
            IsMultipleStagedMaps = StagedMaps.Count > 1;
            ActiveReviewMap = StagedMaps.FirstOrDefault();
            OnPropertyChanged(nameof(BatchMapTotalFee));
            OnPropertyChanged(nameof(StagedMapsCount));
            OnPropertyChanged(nameof(HasMultipleStagedMaps));

            if (StagedMaps.Count == 0)
            {
                IsBatchMapModalOpen = false;
            }
        }
        catch (Exception ex)
        {
            // Maps removed before a throw stay removed, and the remaining ones stay queued; the
            // busy flag is still cleared by finally.
            _logger.LogError($"Lỗi cài đặt bản đồ: {ex.Message}", ex);
        }
        finally
        {
            IsInstallingMap = false;
        }
    }

    /// <summary>
    /// Unlike the map batch, this method has no catch, so an exception reaches the caller after
    /// finally resets IsInstallingMenyooMap.
    /// </summary>
    public async Task InstallStagedMenyooMapsAsync()
    {
        if (StagedMenyooMaps.Count == 0 || IsInstallingMenyooMap) return;

        var game = _gameDetectionService.SelectedInstall;
        if (game == null) return;

        // The fee is one token per staged item, so 4 queued Menyoo maps cost 4 tokens.
        int totalFee = StagedMenyooMaps.Count;
        if (!CheckAndDeductTokens(totalFee, $"Cài đặt {StagedMenyooMaps.Count} Bản Đồ Menyoo"))
            return;

        try
        {
            IsInstallingMenyooMap = true;
            _logger.Log($"⏳ Bắt đầu nạp hàng loạt {StagedMenyooMaps.Count} file Spooner vào menyooStuff/Spooner...");

            var copied = StagedMenyooMaps.ToList();
            int successCount = 0;

            foreach (var m in copied)
            {
                if (await _mapService.InstallMenyooAsync(game, m))
                {
                    successCount++;
                    StagedMenyooMaps.Remove(m);
                    OnPropertyChanged(nameof(BatchMenyooMapTotalFee));
                }
            }

            if (successCount > 0)
            {
                _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {successCount}/{copied.Count} Bản Đồ Menyoo!");
                await LoadInstalledMapsAsync();
            }

            HasStagedMenyooMap = StagedMenyooMaps.Count > 0;
            IsMultipleStagedMenyooMaps = StagedMenyooMaps.Count > 1;
            // FirstOrDefault leaves StagedMenyooMap null when every item installed.
            StagedMenyooMap = StagedMenyooMaps.FirstOrDefault();
            OnPropertyChanged(nameof(BatchMenyooMapTotalFee));

            if (StagedMenyooMaps.Count == 0)
            {
                IsBatchMenyooMapModalOpen = false;
            }
        }
        finally
        {
            IsInstallingMenyooMap = false;
        }
    }

    /// <summary>
    /// Ped batches also charge one token per item, and each success is reported through
    /// OnPedInstallCompleted before it leaves the queue.
    /// </summary>
    public async Task InstallStagedPedsAsync()
    {
        if (StagedPeds.Count == 0 || IsInstallingPed) return;

        var game = _gameDetectionService.SelectedInstall;
        // Unlike the map batches, a missing game selection is written to the log before returning.
        if (game == null) { _logger.Log("Chưa chọn thư mục game!"); return; }

        int totalFee = StagedPeds.Count;
        if (!CheckAndDeductTokens(totalFee, $"Cài đặt {StagedPeds.Count} Ped"))
            return;

        try
        {
            IsInstallingPed = true;
            _logger.Log($"⏳ Đang tiến hành nạp {StagedPeds.Count} nhân vật Ped vào game...");

            var copied = StagedPeds.ToList();
            int successCount = 0;

            foreach (var p in copied)
            {
                if (game.IsEnhanced)
                {
                    _logger.Log($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho nhân vật Ped '{p.Name}'...");
                }
                if (await _pedService.InstallPedModAsync(game, p))
                {
                    successCount++;
                    // This runs before Remove, so the handler receives the ped while it is still
                    // in StagedPeds.
                    OnPedInstallCompleted(p);
                    StagedPeds.Remove(p);
                    OnPropertyChanged(nameof(BatchPedTotalFee));
                }
            }

            if (successCount > 0)
            {
                _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {successCount}/{copied.Count} Nhân Vật Ped!");
                await LoadInstalledPedsAsync();
            }

            HasStagedPed = StagedPeds.Count > 0;
            IsMultipleStagedPeds = StagedPeds.Count > 1;
            // The first remaining ped, or null, becomes the single staged ped shown after the
            // batch.
            StagedPed = StagedPeds.FirstOrDefault();
            OnPropertyChanged(nameof(BatchPedTotalFee));

            if (StagedPeds.Count == 0)
            {
                IsBatchPedModalOpen = false;
            }
        }
        finally
        {
            IsInstallingPed = false;
        }
    }

    /// <summary>
    /// Same flow as the ped batch, with vehicle installs and a final reload of installed vehicles.
    /// </summary>
    public async Task InstallStagedReplacesAsync()
    {
        if (StagedReplaces.Count == 0 || IsInstallingReplace) return;

        var game = _gameDetectionService.SelectedInstall;
        if (game == null) { _logger.Log("Chưa chọn thư mục game!"); return; }

        int totalFee = StagedReplaces.Count;
        if (!CheckAndDeductTokens(totalFee, $"Cài đặt {StagedReplaces.Count} Xe Replace"))
            return;

        try
        {
            IsInstallingReplace = true;
            // The log line names vehicles.rpf, but the shown code leaves the target choice to
            // InstallVehicleModAsync.
            _logger.Log($"⏳ Đang tiến hành nạp {StagedReplaces.Count} xe Replace vào vehicles.rpf...");

            var copied = StagedReplaces.ToList();
            int successCount = 0;

            foreach (var v in copied)
            {
                if (game.IsEnhanced)
                {
                    _logger.Log($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho xe Replace '{v.Name}'...");
                }
                if (await _vehicleService.InstallVehicleModAsync(game, v))
                {
                    successCount++;
                    // OnVehicleInstallCompleted is called before the vehicle is removed from
                    // StagedReplaces.
                    OnVehicleInstallCompleted(v);
                    StagedReplaces.Remove(v);
                    OnPropertyChanged(nameof(BatchReplaceTotalFee));
                }
            }

            if (successCount > 0)
            {
                _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {successCount}/{copied.Count} Xe Replace!");
                await LoadInstalledVehiclesAsync();
            }

            HasStagedReplace = StagedReplaces.Count > 0;
            IsMultipleStagedReplaces = StagedReplaces.Count > 1;
            StagedReplace = StagedReplaces.FirstOrDefault();
            OnPropertyChanged(nameof(BatchReplaceTotalFee));

            if (StagedReplaces.Count == 0)
            {
                IsBatchReplaceModalOpen = false;
            }
        }
        finally
        {
            IsInstallingReplace = false;
        }
    }

    /// <summary>
    /// The RelayCommand attribute generates a bindable command that calls this method, so the UI
    /// can invoke it without a hand-written command property.
    /// </summary>
    [RelayCommand]
    public async Task InstallStagedScriptAsync()
    {
        if (StagedScript == null) return;

        var game = _gameDetectionService.SelectedInstall;
        if (game == null) return;

        // A script always costs one token, deducted before the install is tried.
        if (!CheckAndDeductTokens(1, $"Cài đặt Script/Plugin {StagedScript.Name}"))
            return;

        try
        {
            IsInstallingScript = true;
            // A false result shows an error dialog and leaves the script staged for another
            // attempt. On success the script is cleared and the installed list reloaded before the
            // confirmation dialog opens.
            bool res = await _scriptService.InstallScriptModAsync(game, StagedScript);
            if (res)
            {
                StagedScript = null;
                HasStagedScript = false;
                await LoadInstalledScriptsAsync();
                MessageDialog.Show("Cài đặt thành công Script / Plugin vào game!", "Thành Công", MessageButtons.OK, MessageIcon.Information);
            }
            else
            {
                MessageDialog.Show("Cài đặt script thất bại. Vui lòng kiểm tra log để biết thêm chi tiết!", "Lỗi Cài Đặt", MessageButtons.OK, MessageIcon.Error);
            }
        }
        catch (Exception ex)
        {
            // An exception only reaches the log; no dialog is shown for this path.
            _logger.LogError($"Lỗi khi cài đặt Script: {ex.Message}", ex);
        }
        finally
        {
            // IsInstallingScript is reset even after a failure or exception, so the busy state
            // never stays on.
            IsInstallingScript = false;
        }
    }
}
