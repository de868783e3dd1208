/*
 * Installs staged map and vehicle mods into the selected game install, and handles script mods:
 * browsing for files, clearing the staged script, uninstalling one, and opening the scripts
 * folder. Each install command takes a token fee through CheckAndDeductTokens before the install
 * service runs. After a success it calls the matching completion hook, reloads the installed list,
 * removes the item from the staging collections, and raises property changes for the counts and
 * fees bound to the UI. The two map batch commands share _batchCts. Starting a batch cancels the
 * one still running, and each batch disposes and clears the source in its finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.Services;
using System.Security.Cryptography;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using CodeWalker.GameFiles;

namespace GTA5ModInstaller.ViewModels
{
    public partial class AddonManagerViewModel : BaseViewModel
    {
        /// <summary>Cancels a map batch still running when the next one starts.</summary>
        private CancellationTokenSource? _batchCts;

        /// <summary>The mod name the user enters before installing staged maps.</summary>
        [ObservableProperty]
        private string _stagedMapInstallName = string.Empty;

        /// <summary>Runs after each map installs; maps have no follow-up step (vehicles and peds save a Menyoo snapshot).</summary>
        partial void OnMapInstallCompleted(MapModItem map);

        /// <summary>
        /// Installs a single map directly, or hands a larger selection to the cancellable batch
        /// path below. The mod name is checked here but is not passed to the map service.
        /// </summary>
        [RelayCommand]
        private async Task InstallStagedMapAsync()
        {
            // The selection falls back in steps. Checked items come first. If none are checked,
            // staged maps whose name matches the reviewed map (ignoring case) are used, and
            // failing that, every staged map. For example, with 3 staged maps, none checked, and
            // "Harbor" under review, only the map named Harbor is chosen. If no map has that name,
            // all 3 are chosen.
            var selectedItems = StagedMaps.Where(x => x.IsSelected).ToList();
            if (selectedItems.Count == 0 && !string.IsNullOrWhiteSpace(ActiveReviewMap?.Name))
            {
                selectedItems = StagedMaps.Where(x => string.Equals(x.Name, ActiveReviewMap?.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                if (selectedItems.Count == 0)
                    selectedItems = StagedMaps.ToList();
            }
            // This covers the case where no reviewed map name exists, so the step above was
            // skipped.
            if (selectedItems.Count == 0 && StagedMaps.Count > 0)
                selectedItems = StagedMaps.ToList();

            if (string.IsNullOrWhiteSpace(StagedMapInstallName) || selectedItems.Count == 0)
            {
                _logger.LogError("❌ Cần nhập tên mod bản đồ và kiểm tra nội dung thư mục hợp lệ!");
                return;
            }

            var gameInfo = _gameDetectionService.SelectedInstall;
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            // Cài đơn lẻ
            if (selectedItems.Count == 1)
            {
                var item = selectedItems[0];
                int mapFee = 1;
                // The fee is taken before the install runs. If CheckAndDeductTokens refuses,
                // nothing is installed and the busy flag is never set.
                if (!CheckAndDeductTokens(mapFee, "Cài đặt Bản Đồ " + item.Name)) return;
                IsInstallingAddon = true;
                try
                {
                    _logger.LogInfo($"⏳ Đang tiến hành cài đặt Bản đồ '{item.Name}'...");
                    bool result = await _mapService.InstallMapAsync(gameInfo, item);
                    if (result)
                    {
                        _logger.LogSuccess($"🎉 Cài đặt thành công bản đồ '{item.Name}'!");
                        OnMapInstallCompleted(item);
                        await LoadInstalledMapsAsync();

                        // The installed map leaves the staging list, and review moves to the first
                        // remaining map, or to null when the list is now empty.
                        StagedMaps.Remove(item);
                        OnPropertyChanged(nameof(HasMultipleStagedMaps));

                        ActiveReviewMap = StagedMaps.FirstOrDefault();
                        OnPropertyChanged(nameof(StagedMapsCount));
                        OnPropertyChanged(nameof(BatchMapTotalFee));
                    }
                }
                finally
                {
                    IsInstallingAddon = false;
                }
                return;
            }

            // Cài hàng loạt (Batch)
            _batchCts?.Cancel();
            _batchCts = new CancellationTokenSource();
            var token = _batchCts.Token;

            IsInstallingMap = true;
            SelectedTabIndex = 2;
            OnPropertyChanged(nameof(SelectedTabIndex));

            // successCount and failCount feed the summary log. totalInstalled decides whether the
            // "nothing installed" warning is shown.
            int totalInstalled = 0;
            int successCount = 0;
            int failCount = 0;

            try
            {
                // The loop body runs one pass: it installs every currently checked map, then the
                // break after the for loop ends it.
                while (true)
                {
                    var pendingItems = StagedMaps.Where(x => x.IsSelected).ToList();
                    if (pendingItems.Count == 0) break;

                    int loopInstalledCount = 0;
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        // Cancellation is checked before each map. The OperationCanceledException
                        // skips the rest of the batch, the reload and the staging cleanup, and
                        // goes to the outer catch.
                        token.ThrowIfCancellationRequested();
                        var item = pendingItems[i];

                        int fee = 1;
                        // Returning here leaves the method mid-batch. The outer finally still
                        // runs, so IsInstallingMap is reset and the source is disposed.
                        if (!CheckAndDeductTokens(fee, "Cài đặt Bản Đồ " + item.Name)) return;
                        IsInstallingAddon = true;
                        try
                        {
                            _logger.LogInfo($"⏳ Đang tiến hành cài đặt Bản đồ '{item.Name}'...");
                            bool result = await _mapService.InstallMapAsync(gameInfo, item);
                            if (result)
                            {
                                _logger.LogSuccess($"🎉 Cài đặt thành công bản đồ '{item.Name}'!");
                                OnMapInstallCompleted(item);
                                successCount++;
                                loopInstalledCount++;
                            }
                            else
                            {
                                failCount++;
                            }
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                            _logger.LogError($"Lỗi ghi map '{item.Name}': {ex.Message}");
                            failCount++;
                        }
                        finally
                        {
                            IsInstallingAddon = false;
                        }
                    }

                    totalInstalled += loopInstalledCount;
                    break;
                }

                // Each selected map is removed whether its install succeeded or failed. The loop
                // walks backward so that RemoveAt does not shift indexes it has yet to visit.
                await LoadInstalledMapsAsync();
                ActiveReviewMap = null;
                for (int i = StagedMaps.Count - 1; i >= 0; i--)
                {
                    if (StagedMaps[i].IsSelected)
                        StagedMaps.RemoveAt(i);
                }
                OnPropertyChanged(nameof(HasMultipleStagedMaps));

                // The warning fires only when nothing was installed and maps are still staged.
                // Otherwise a summary is logged if at least one map was attempted.
                if (totalInstalled == 0 && StagedMaps.Count > 0)
                {
                    _logger.LogWarning($"⚠️ Đã dừng cài đặt. Không tiến hành cài đặt mod bản đồ nào trong hàng đợi.");
                }
                else if (successCount > 0 || failCount > 0)
                {
                    _logger.LogInfo($"🎉 Đã cài đặt hoàn tất hàng đợi. Thành công: {successCount}, Thất bại: {failCount}.");
                }

                // The batch modal closes only on normal completion. After a cancellation it stays
                // open.
                IsBatchMapModalOpen = false;
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("⚠️ Đã dừng cài đặt bản đồ.");
            }
            finally
            {
                // The source is cleared to null so the next batch's Cancel call does nothing on a
                // disposed source.
                IsInstallingMap = false;
                _batchCts?.Dispose();
                _batchCts = null;
            }
        }

        /// <summary>
        /// This follows the same single-pass batch as above, with three differences. It keeps no
        /// failure count, it does not toggle IsInstallingAddon, and it also checks for cancellation
        /// before reading the checked items.
        /// </summary>
        [RelayCommand]
        private async Task InstallSelectedMapsAsync()
        {
            var selectedItems = StagedMaps.Where(x => x.IsSelected).ToList();
            if (selectedItems.Count == 0) return;

            // The selected game's folder is read again first, then the selected game is used. This
            // command needs no mod name and has no fallback selection, so it does nothing when
            // nothing is checked.
            var gameInfo = _gameDetectionService.GetInstallInfo(_gameDetectionService.SelectedInstall?.GamePath);
            // If re-reading the game path yields nothing, the already selected install is used.
            // The command stops only when both are null.
            if (gameInfo == null)
            {
                gameInfo = _gameDetectionService.SelectedInstall;
                if (gameInfo == null)
                {
                    _logger.LogError("Chưa chọn thư mục game!");
                    return;
                }
            }

            _batchCts?.Cancel();
            _batchCts = new CancellationTokenSource();
            var token = _batchCts.Token;

            IsInstallingMap = true;
            SelectedTabIndex = 2;
            OnPropertyChanged(nameof(SelectedTabIndex));

            int totalInstalled = 0;

            try
            {
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    var pendingItems = StagedMaps.Where(x => x.IsSelected).ToList();
                    if (pendingItems.Count == 0) break;

                    int loopInstalledCount = 0;
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        token.ThrowIfCancellationRequested();
                        var map = pendingItems[i];
                        int mapFee = 1;
                        if (!CheckAndDeductTokens(mapFee, "Cài đặt Bản Đồ " + map.Name)) return;
                        try
                        {
                            // A false result is neither logged nor counted here. Only successes
                            // raise loopInstalledCount.
                            bool result = await _mapService.InstallMapAsync(gameInfo, map);
                            if (result)
                            {
                                _logger.LogSuccess($"🎉 Cài đặt thành công bản đồ '{map.Name}'!");
                                OnMapInstallCompleted(map);
                                loopInstalledCount++;
                            }
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                            _logger.LogError($"Lỗi cài bản đồ '{map.Name}': {ex.Message}");
                        }
                    }

                    totalInstalled += loopInstalledCount;
                    break;
                }

                await LoadInstalledMapsAsync();
                ActiveReviewMap = null;
                for (int i = StagedMaps.Count - 1; i >= 0; i--)
                {
                    if (StagedMaps[i].IsSelected)
                        StagedMaps.RemoveAt(i);
                }
                OnPropertyChanged(nameof(HasMultipleStagedMaps));

                // With nothing installed and no maps left staged, neither message is logged.
                if (totalInstalled == 0 && StagedMaps.Count > 0)
                {
                    _logger.LogWarning($"⚠️ Đã dừng cài đặt. Không tiến hành cài đặt mod bản đồ nào trong hàng đợi.");
                }
                else if (totalInstalled > 0)
                {
                    _logger.LogSuccess($"🎉 Đã cài đặt hoàn tất {totalInstalled} mod bản đồ đã chọn!");
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("⚠️ Đã dừng cài đặt bản đồ.");
            }
            finally
            {
                IsInstallingMap = false;
                _batchCts?.Dispose();
                _batchCts = null;
            }
        }

        /// <summary>
        /// Installs the vehicle under review. On success it removes the vehicle from every staging
        /// collection and recomputes the flags that drive the add-on and replace panels.
        /// </summary>
        [RelayCommand]
        private async Task InstallVehicleAsync()
        {
            if (ActiveReviewVehicle == null) return;
            // The vehicle is captured locally because ActiveReviewVehicle is reassigned after a
            // successful install, while the removals further down still need the installed
            // vehicle.
            var vehicle = ActiveReviewVehicle;

            var gameInfo = _gameDetectionService.SelectedInstall;
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            int vehicleFee = vehicle.IsAddonMode ? 1 : 1;
            if (!CheckAndDeductTokens(vehicleFee, "Cài đặt " + vehicle.Name)) return;
            IsInstallingAddon = true;
            try
            {
                // Enhanced installs only get an extra log line here. The same service call runs
                // for both editions.
                if (gameInfo.IsEnhanced)
                {
                    _logger.LogInfo("⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho '" + vehicle.Name + "'...");
                }
                _logger.LogInfo($"⏳ Đang tiến hành cài đặt xe '{vehicle.Name}' ({vehicle.ModeDisplay})...");
                bool result = await _vehicleService.InstallVehicleModAsync(gameInfo, vehicle);
                if (result)
                {
                    _logger.LogSuccess($"🎉 Đã cài đặt thành công xe '{vehicle.Name}'!");
                    OnVehicleInstallCompleted(vehicle);
                    await LoadInstalledVehiclesAsync();

                    // A vehicle sits in CurrentStagedVehicles and in one of the add-on or replace
                    // lists, so it is removed from whichever holds it. For example, with 2 add-ons
                    // and 1 replace staged, installing an add-on leaves 2 staged vehicles.
                    // HasMultipleStagedVehicles stays true, IsMultipleStagedAddons becomes false,
                    // and HasStagedReplace stays true.
                    CurrentStagedVehicles.Remove(vehicle);
                    if (StagedAddons.Contains(vehicle))
                        StagedAddons.Remove(vehicle);
                    if (StagedReplaces.Contains(vehicle))
                        StagedReplaces.Remove(vehicle);

                    HasMultipleStagedVehicles = CurrentStagedVehicles.Count > 1;
                    HasStagedAddon = StagedAddons.Count > 0;
                    HasStagedReplace = StagedReplaces.Count > 0;
                    IsMultipleStagedAddons = StagedAddons.Count > 1;
                    IsMultipleStagedReplaces = StagedReplaces.Count > 1;
                    StagedAddon = StagedAddons.FirstOrDefault();
                    StagedReplace = StagedReplaces.FirstOrDefault();

                    // When no staged vehicle remains, review mode is closed and the model path is
                    // cleared, so the viewer does not keep showing the installed vehicle.
                    ActiveReviewVehicle = CurrentStagedVehicles.FirstOrDefault();
                    if (ActiveReviewVehicle == null)
                    {
                        IsReviewingVehicle = false;
                        ReviewModelPath = string.Empty;
                    }
                    OnPropertyChanged(nameof(StagedVehiclesCount));
                    OnPropertyChanged(nameof(BatchVehiclesTotalFee));
                    OnPropertyChanged(nameof(BatchAddonTotalFee));
                    OnPropertyChanged(nameof(BatchReplaceTotalFee));
                }
            }
            finally
            {
                IsInstallingAddon = false;
            }
        }

        // ---- 5. DUYỆT CÁC TẬP TIN TỪ MÁY (KIỂM TRA FILE VẬT LÝ TRƯỚC) ----
        [RelayCommand]
        private void BrowseScriptFiles()
        {
            var dialog = new FileDialogOpener();
            dialog.SetTitle("Chọn tệp Script / Plugin (.dll, .asi, .cs, .xml, .zip, .rar, .7z)");
            // The filter string alternates a description and its pattern list, separated by '|'.
            // This gives two choices: script and plugin types, and all files.
            dialog.SetFilter("Tệp Script & Plugin (*.dll;*.asi;*.cs;*.xml;*.zip;*.rar;*.7z)|*.dll;*.asi;*.cs;*.xml;*.zip;*.rar;*.7z|Tất cả tệp (*.*)|*.*");
            dialog.SetMultiselect(true);

            // ShowDialog returns a nullable bool. GetValueOrDefault treats null as a cancelled
            // dialog.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // Processing is started without being awaited, so the command returns at once. Any
                // exception that call reports through its task is not observed here.
                _ = ProcessScriptDropAsync(dialog.GetFileNames());
            }
        }

        [RelayCommand]
        private void CancelStagedScript()
        {
            // Both are cleared together so the visibility flag stays consistent with the staged
            // script being gone.
            StagedScript = null;
            HasStagedScript = false;
        }

        [RelayCommand]
        private async Task UninstallScriptItemAsync(ModHistoryItem item)
        {
            // A null item or a non-script history entry is ignored, so this command cannot
            // uninstall other mod types.
            if (item == null || item.ModType != ModType.Script)
                return;

            var gameInfo = _gameDetectionService.SelectedInstall;
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            bool confirmed = MessageDialog.Show($"Bạn có chắc chắn muốn gỡ cài đặt mod Script '{item.ModName}'?", "Xác Nhận Gỡ Bỏ Script", MessageButtons.YesNo, MessageIcon.Question) == MessageResult.Yes;
            if (!confirmed) return;

            _logger.LogInfo($"⏳ Đang gỡ hoàn tất file dll của mod script '{item.ModName}'...");
            // The history service does the file removal using the game path and the entry's Id. On
            // failure, nothing is logged here and the list is left as is.
            bool result = await _historyService.UninstallModAsync(gameInfo.GamePath, item.Id, item);
            if (result)
            {
                _logger.LogSuccess($"🎉 Đã gỡ cài thành công mod script '{item.ModName}'!");

                // Remove manually from the active collection or reload:
                if (InstalledScripts.Contains(item)) InstalledScripts.Remove(item);
                
                // The item is removed at once for immediate UI feedback, then the list is reloaded
                // from the install to match what is on disk.
                await LoadInstalledScriptsAsync();
            }
        }

        [RelayCommand]
        private void OpenScriptsFolder()
        {
            var gameInfo = _gameDetectionService.SelectedInstall;
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            string scriptsDir = gameInfo.ScriptsPath;

            try
            {
                // The folder is created first, because the shell cannot open a folder that does
                // not exist.
                if (!Directory.Exists(scriptsDir))
                {
                    Directory.CreateDirectory(scriptsDir);
                }

                // UseShellExecute is required to open a folder path in the system file browser.
                // Without it, Process.Start treats the path as an executable and fails.
                Process.Start(new ProcessStartInfo { FileName = scriptsDir, UseShellExecute = true });
                _logger.LogInfo($"📂 Đã mở thư mục Scripts tại: {scriptsDir}");
            }
            catch (Exception ex)
            {
                // Any failure, from folder creation or the shell launch, is logged with the
                // exception instead of being rethrown out of the command.
                _logger.LogError($"Không thể mở thư mục Scripts: {ex.Message}", ex);
            }
        }
    }
}
