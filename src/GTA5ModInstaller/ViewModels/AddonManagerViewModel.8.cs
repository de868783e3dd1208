using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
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
        // ---- 8. QUẢN LÝ BẢN ĐỒ THẾ GIỚI (MENYOO & YMAP PATCH) ----
        [RelayCommand]
        private void RemoveStagedMenyooMapItem(MapModItem item)
        {
            // The Contains check keeps the count and display notifications from firing when
            // nothing was removed.
            if (item != null && CurrentStagedMenyooMapModels.Contains(item))
            {
                CurrentStagedMenyooMapModels.Remove(item);
                OnPropertyChanged(nameof(StagedMenyooMapModelsCountText));
                OnPropertyChanged(nameof(StagedMenyooMapModelsDisplayText));
            }
        }

        [RelayCommand]
        private void CancelStagedMenyooMap()
        {
            CurrentStagedMenyooMapModels.Clear();
            OnPropertyChanged(nameof(StagedMenyooMapModelsCountText));
            OnPropertyChanged(nameof(StagedMenyooMapModelsDisplayText));
        }

        // ---- DUYỆT CÁC FOLDER MÔ HÌNH MAP TỰ DO CỦA USER ----
        [RelayCommand]
        private void BrowseYmapMapFiles()
        {
            var browser = _services?.UIService?.CreateNativeFolderOrFileBrowser(BrowserMode.File);
            if (browser == null)
            {
                StagedYmapMapPath = string.Empty;
                return;
            }

            browser.Title = "Chọn thư mục chứa các file .rpf, .ymap, .ytyp, .meta, .nvmeta, .ytd, .ytf, .ydr, .yft";
            browser.Filters = new List<FileBrowserFilter>
            {
                new FileBrowserFilter("Các thư mục & file Bản đồ Tùy chỉnh (*.rpf, *.ymap, *.ytyp, *.meta, *.nvmeta, *.ytd, *.ytf, *.ydr, *.yft)", new[] { "*.rpf", "*.ymap", "*.ytyp", "*.meta", "*.nvmeta", "*.ytd", "*.ytf", "*.ydr", "*.yft" })
            };

            ulong handle = OpenFileDialogTracker.Register();
            string rawFolder = browser.GetResultFolder(handle);
            // The single-result call is tried first, then the first entry of the multi-result
            // call, with the cancel flag checked after each. File.Exists rejects directory paths,
            // so only a file path is staged.
            if (!OpenFileDialogTracker.TryConsumeCancelled(handle) && !string.IsNullOrWhiteSpace(rawFolder) && File.Exists(rawFolder))
            {
                StagedYmapMapPath = rawFolder;
            }
            else
            {
                string[] folders = browser.GetResultFolders(handle);
                if (!OpenFileDialogTracker.TryConsumeCancelled(handle) && folders != null && folders.Length > 0 && !string.IsNullOrWhiteSpace(folders[0]) && File.Exists(folders[0]))
                {
                    StagedYmapMapPath = folders[0];
                }
                else
                {
                    StagedYmapMapPath = string.Empty;
                }
            }
        }

        [RelayCommand]
        private void OpenBatchYmapMapModal()
        {
            StagedYmapMapName = string.Empty;
            CurrentStagedYmapMapModels.Clear();
            // When ShowModalCommand is set, opening the modal is left to it and the modal flag is
            // not set here.
            if (ShowModalCommand != null)
            {
                ShowModalCommand.Execute(null);
            }
            else
            {
                IsBatchYmapMapInstallModalOpen = true;
            }
        }

        [RelayCommand]
        private void CloseBatchYmapMapModal()
        {
            IsBatchYmapMapInstallModalOpen = false;
            // Closing resets the name, the path and the staged list, so the next open starts
            // empty.
            StagedYmapMapName = string.Empty;
            StagedYmapMapPath = string.Empty;
            CurrentStagedYmapMapModels.Clear();
        }

        [RelayCommand]
        private void RemoveStagedYmapMapItem(MapModItem item)
        {
            if (item != null && CurrentStagedYmapMapModels.Contains(item))
            {
                CurrentStagedYmapMapModels.Remove(item);
                OnPropertyChanged(nameof(StagedYmapMapModelsCountText));
                OnPropertyChanged(nameof(StagedYmapMapModelsDisplayText));
            }
        }

        [RelayCommand]
        private async Task InstallStagedYmapMapAsync()
        {
            var selectedItems = StagedYmapMapModels.Where(x => x.IsSelected).ToList();
            // Selection order is checked items first, then items whose Name matches
            // ActiveAddonName ignoring case, then every staged item if no name matches.
            if (selectedItems.Count == 0 && !string.IsNullOrWhiteSpace(ActiveAddonName))
            {
                selectedItems = StagedYmapMapModels.Where(x => string.Equals(x.Name, ActiveAddonName, StringComparison.OrdinalIgnoreCase)).ToList();
                if (selectedItems.Count == 0)
                    selectedItems = StagedYmapMapModels.ToList();
            }
            // With nothing checked and no active name, the whole list is used, so a single staged
            // item installs without being ticked.
            if (selectedItems.Count == 0 && StagedYmapMapModels.Count > 0)
                selectedItems = StagedYmapMapModels.ToList();

            // Nothing is charged until a mod name is set and at least one item is selected.
            if (string.IsNullOrWhiteSpace(StagedYmapMapName) || selectedItems.Count == 0)
            {
                _logger.LogError("❌ Cần nhập tên mod bản đồ và kiểm tra nội dung thư mục hợp lệ!");
                return;
            }

            var gameInfo = _gameDetectionService.GetPreferredGameInfo();
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            // One token is deducted before InstallMapAsync runs, so a false result still costs it.
            // Exceptions are not caught on this path; the finally only resets the busy flag and
            // the error propagates.
            if (selectedItems.Count == 1)
            {
                var item = selectedItems[0];
                int ymapMapFee = 1;
                // A false return ends the command before the busy flag is set.
                if (!CheckAndDeductTokens(ymapMapFee, "Cài đặt Bản Đồ " + item.Name)) return;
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

                        CurrentStagedMaps.Remove(item);
                        // This is recomputed after the removal; going from 3 staged items to 2
                        // keeps it true, and going from 2 to 1 makes it false.
                        HasMultipleStagedMaps = CurrentStagedMaps.Count > 1;
                        StagedMapInstall = CurrentStagedMaps.FirstOrDefault();

                        // When the queue is empty, review mode ends and the review path is
                        // cleared.
                        ActiveReviewMap = CurrentStagedMaps.FirstOrDefault();
                        if (ActiveReviewMap == null)
                        {
                            IsReviewingMap = false;
                            ReviewMapPath = string.Empty;
                        }
                        OnPropertyChanged(nameof(StagedMapsCount));
                        OnPropertyChanged(nameof(BatchMapsTotalFee));
                    }
                }
                finally
                {
                    IsInstallingAddon = false;
                }
                return;
            }

            // Signals any batch still running from an earlier command to stop at its next per-item
            // token check.
            _batchCts?.Cancel();
            _batchCts = new CancellationTokenSource();
            var token = _batchCts.Token;

            IsStaging = true;
            SelectedNavIndex = 2;
            OnPropertyChanged(nameof(SelectedNavIndex));

            int totalInstalled = 0;
            int successCount = 0;
            int failCount = 0;

            try
            {
                // The loop body runs once, ending at the break below. The pending list is a
                // snapshot, so items checked while the batch runs are not picked up.
                while (true)
                {
                    // Only checked items are installed here. When the selection above came from
                    // the name match or the whole-list fallback with nothing checked, this list is
                    // empty and the batch installs nothing.
                    var pendingItems = StagedYmapMapModels.Where(x => x.IsSelected).ToList();
                    if (pendingItems.Count == 0) break;

                    int loopInstalledCount = 0;
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        // Cancellation is checked before each item, so an item already inside
                        // InstallMapAsync finishes. The throw goes to the outer catch, which skips
                        // the reload, the removal of checked items and closing the modal.
                        token.ThrowIfCancellationRequested();
                        var item = pendingItems[i];

                        int fee = 1;
                        // A failed token check returns at once. The finally block still clears
                        // IsStaging and drops the token source, but items installed earlier in
                        // this pass stay in the staged list, still checked.
                        if (!CheckAndDeductTokens(fee, "Cài đặt Bản Đồ " + item.Name)) return;
                        IsInstallingAddon = true;
                        // Any error other than cancellation counts as one failure and the batch
                        // moves on. OperationCanceledException passes the filter and ends the
                        // batch.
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
                            _logger.LogError($"Lỗi ghi xe '{item.Name}': {ex.Message}");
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

                await LoadInstalledMapsAsync();
                // These reset the review state even for items that failed.
                StagedMapInstall = null;
                ActiveReviewMap = null;
                IsReviewingMap = false;
                // This walks backwards so RemoveAt does not shift items not yet visited. Every
                // checked item is removed, including ones that failed.
                for (int i = StagedYmapMapModels.Count - 1; i >= 0; i--)
                {
                    if (StagedYmapMapModels[i].IsSelected)
                        StagedYmapMapModels.RemoveAt(i);
                }
                HasMultipleStagedMaps = StagedYmapMapModels.Count > 1;

                // For example, 0 installed with 3 items still staged logs the stop warning.
                // Otherwise a summary is logged if anything was attempted, such as "Thành công: 2,
                // Thất bại: 1".
                if (totalInstalled == 0 && StagedYmapMapModels.Count > 0)
                {
                    _logger.LogWarning($"⚠️ Đã dừng cài đặt. Không tiến hành cài đặt mod bản đồ nào trong hàng đợi.");
                }
                else if (successCount > 0 || failCount > 0)
                {
                    _logger.LogInfo($"🎉 Đã cài đặt hoàn tất hàng đợi. Thành công: {successCount}, Thất bại: {failCount}.");
                }

                // The modal closes only when the batch completes normally; after cancellation it
                // stays open.
                IsBatchYmapMapInstallModalOpen = false;
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("⚠️ Đã dừng cài đặt bản đồ.");
            }
            finally
            {
                IsStaging = false;
                // Disposing and clearing the field lets the next install command start with a new
                // source.
                _batchCts?.Dispose();
                _batchCts = null;
            }
        }

        [RelayCommand]
        private void CancelStagedYmapMap()
        {
            foreach (var item in StagedYmapMapModels)
            {
                item.ActionStatus = "Đã hủy bỏ";
            }
            // Statuses change at once, but clearing the list is queued on the UI thread. It
            // therefore runs after the current handler returns, and bound views show "Đã hủy bỏ"
            // before the items disappear.
            Dispatcher.UIThread.Post(() =>
            {
                StagedYmapMapModels.Clear();
                StagedMapInstall = null;
                OnPropertyChanged(nameof(StagedMapsCount));
                OnPropertyChanged(nameof(BatchMapsTotalFee));
            });
        }

        // ---- DUYỆT MỌI LOẠI FILE VẬT LÝ TÙY Ý TỪ FILE PICKER ----
        [RelayCommand]
        private void BrowseUnifiedMapFiles()
        {
            var browser = _services?.UIService?.CreateNativeFolderOrFileBrowser(BrowserMode.File);
            if (browser == null)
            {
                StagedMapInstallDirectPath = string.Empty;
                return;
            }

            browser.Title = "Chọn file map gốc (meta, ytyp, ymap, ydr, yft, ytd, rpf)";
            browser.Filters = new List<FileBrowserFilter>
            {
                new FileBrowserFilter("Bản đồ & Vật thể (*.rpf, *.meta, *.ytyp, *.ymap, *.ydr, *.yft, *.ytd)", new[] { "*.rpf", "*.meta", "*.ytyp", "*.ymap", "*.ydr", "*.yft", "*.ytd" })
            };

            ulong handle = OpenFileDialogTracker.Register();
            string[] files = browser.GetResultFolders(handle);
            // Only the first returned path is kept; a cancelled, empty or missing path clears the
            // staged path.
            if (!OpenFileDialogTracker.TryConsumeCancelled(handle) && files != null && files.Length > 0 && files[0] != null && !string.IsNullOrWhiteSpace(files[0]) && File.Exists(files[0]))
            {
                StagedMapInstallDirectPath = files[0];
            }
            else
            {
                StagedMapInstallDirectPath = string.Empty;
            }
        }

        [RelayCommand]
        private void OpenBatchMapModal()
        {
            StagedMapInstallName = string.Empty;
            CurrentStagedMaps.Clear();
            if (ShowModalCommand != null)
            {
                ShowModalCommand.Execute(null);
            }
            else
            {
                IsBatchMapInstallModalOpen = true;
            }
        }

        [RelayCommand]
        private void CloseBatchMapModal()
        {
            IsBatchMapInstallModalOpen = false;
            StagedMapInstallName = string.Empty;
            StagedMapInstallDirectPath = string.Empty;
            CurrentStagedMaps.Clear();
        }

        [RelayCommand]
        private void RemoveStagedMapItem(MapModItem item)
        {
            if (item != null && CurrentStagedMaps.Contains(item))
            {
                CurrentStagedMaps.Remove(item);
                OnPropertyChanged(nameof(StagedMapsCount));
                OnPropertyChanged(nameof(StagedMapsDisplayText));
            }
        }

        [RelayCommand]
        private async Task InstallStagedMapAsync()
        {
            var selectedItems = StagedMaps.Where(x => x.IsSelected).ToList();
            // Same selection order as the ymap command: checked items, then a name match, then
            // every staged item.
            if (selectedItems.Count == 0 && !string.IsNullOrWhiteSpace(ActiveAddonName))
            {
                selectedItems = StagedMaps.Where(x => string.Equals(x.Name, ActiveAddonName, StringComparison.OrdinalIgnoreCase)).ToList();
                if (selectedItems.Count == 0)
                    selectedItems = StagedMaps.ToList();
            }
            if (selectedItems.Count == 0 && StagedMaps.Count > 0)
                selectedItems = StagedMaps.ToList();

            if (string.IsNullOrWhiteSpace(StagedMapInstallName) || selectedItems.Count == 0)
            {
                _logger.LogError("❌ Cần nhập tên mod bản đồ và kiểm tra nội dung thư mục hợp lệ!");
                return;
            }

            var gameInfo = _gameDetectionService.GetPreferredGameInfo();
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            // Cài đơn lẻ
            if (selectedItems.Count == 1)
            {
                // Same single-item path as the ymap command: one token is charged before the
                // install, whatever the result.
                var item = selectedItems[0];
                int mapFee = 1;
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

                        CurrentStagedMaps.Remove(item);
                        HasMultipleStagedMaps = CurrentStagedMaps.Count > 1;
                        StagedMapInstall = CurrentStagedMaps.FirstOrDefault();

                        ActiveReviewMap = CurrentStagedMaps.FirstOrDefault();
                        if (ActiveReviewMap == null)
                        {
                            IsReviewingMap = false;
                            ReviewMapPath = string.Empty;
                        }
                        OnPropertyChanged(nameof(StagedMapsCount));
                        OnPropertyChanged(nameof(BatchMapsTotalFee));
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

            IsStaging = true;
            SelectedNavIndex = 2;
            OnPropertyChanged(nameof(SelectedNavIndex));

            int totalInstalled = 0;
            int successCount = 0;
            int failCount = 0;

            try
            {
                while (true)
                {
                    var pendingItems = StagedMaps.Where(x => x.IsSelected).ToList();
                    if (pendingItems.Count == 0) break;

                    int loopInstalledCount = 0;
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        // Same per-item cancellation check as the ymap batch; the item in progress
                        // finishes before the stop.
                        token.ThrowIfCancellationRequested();
                        var item = pendingItems[i];

                        int fee = 1;
                        // A failed token check leaves installed items still staged and checked, as
                        // in the ymap batch.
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

                await LoadInstalledMapsAsync();
                StagedMapInstall = null;
                ActiveReviewMap = null;
                IsReviewingMap = false;
                // This walks backwards so RemoveAt does not skip items; failed items are removed
                // along with installed ones.
                for (int i = StagedMaps.Count - 1; i >= 0; i--)
                {
                    if (StagedMaps[i].IsSelected)
                        StagedMaps.RemoveAt(i);
                }
                HasMultipleStagedMaps = StagedMaps.Count > 1;

                if (totalInstalled == 0 && StagedMaps.Count > 0)
                {
                    _logger.LogWarning($"⚠️ Đã dừng cài đặt. Không tiến hành cài đặt mod bản đồ nào trong hàng đợi.");
                }
                else if (successCount > 0 || failCount > 0)
                {
                    _logger.LogInfo($"🎉 Đã cài đặt hoàn tất hàng đợi. Thành công: {successCount}, Thất bại: {failCount}.");
                }

                // The modal stays open after cancellation.
                IsBatchMapInstallModalOpen = false;
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("⚠️ Đã dừng cài đặt bản đồ.");
            }
            finally
            {
                IsStaging = false;
                _batchCts?.Dispose();
                _batchCts = null;
            }
        }

        [RelayCommand]
        private void CancelStagedMap()
        {
            foreach (var item in StagedMaps)
            {
                item.ActionStatus = "Đã hủy bỏ";
            }
            Dispatcher.UIThread.Post(() =>
            {
                StagedMaps.Clear();
                StagedMapInstall = null;
                OnPropertyChanged(nameof(StagedMapsCount));
                OnPropertyChanged(nameof(BatchMapsTotalFee));
            });
        }

        [RelayCommand]
        private async Task InstallSelectedMapsAsync()
        {
            var selectedItems = StagedMaps.Where(x => x.IsSelected).ToList();
            if (selectedItems.Count == 0) return;

            // The game found at GameInstallPath is tried first, then the preferred game. This
            // command needs no mod name and has no fallback selection, so it does nothing when
            // nothing is checked.
            var gameInfo = _gameDetectionService.GetGameInfo(GameInstallPath);
            if (gameInfo == null)
            {
                gameInfo = _gameDetectionService.GetPreferredGameInfo();
                if (gameInfo == null)
                {
                    _logger.LogError("Chưa chọn thư mục game!");
                    return;
                }
            }

            _batchCts?.Cancel();
            _batchCts = new CancellationTokenSource();
            var token = _batchCts.Token;

            IsStaging = true;
            SelectedNavIndex = 2;
            OnPropertyChanged(nameof(SelectedNavIndex));

            int totalInstalled = 0;

            try
            {
                while (true)
                {
                    // Cancellation is also checked before the snapshot is taken, as well as before
                    // each item.
                    token.ThrowIfCancellationRequested();
                    var pendingItems = StagedMaps.Where(x => x.IsSelected).ToList();
                    if (pendingItems.Count == 0) break;

                    int loopInstalledCount = 0;
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        token.ThrowIfCancellationRequested();
                        var map = pendingItems[i];
                        int mapFee = 1;
                        // The token is deducted before the install, so a false result still costs
                        // it. A false result is neither logged nor counted here.
                        if (!CheckAndDeductTokens(mapFee, "Cài đặt Bản Đồ " + map.Name)) return;
                        try
                        {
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
                StagedMapInstall = null;
                ActiveReviewMap = null;
                IsReviewingMap = false;
                for (int i = StagedMaps.Count - 1; i >= 0; i--)
                {
                    if (StagedMaps[i].IsSelected)
                        StagedMaps.RemoveAt(i);
                }
                HasMultipleStagedMaps = StagedMaps.Count > 1;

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
                IsStaging = false;
                _batchCts?.Dispose();
                _batchCts = null;
            }
        }

        [RelayCommand]
        private async Task InstallVehicleAsync()
        {
            // ActiveReviewVehicle is read once into a local. It is reassigned below, and the local
            // keeps the vehicle that was installed as the one removed from staging.
            if (ActiveReviewVehicle == null) return;
            var vehicle = ActiveReviewVehicle;

            var gameInfo = _gameDetectionService.GetPreferredGameInfo();
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            // Addon and replace mode both cost one token.
            int vehicleFee = vehicle.IsAddonMode ? 1 : 1;
            if (!CheckAndDeductTokens(vehicleFee, "Cài đặt " + vehicle.Name)) return;
            IsInstallingAddon = true;
            try
            {
                // This branch only logs; the same install call follows for both game editions.
                if (gameInfo.IsEnhanced)
                {
                    _logger.LogInfo("⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho '" + vehicle.Name + "'...");
                }
                _logger.LogInfo($"⏳ Đang tiến hành cài đặt xe '{vehicle.Name}' ({vehicle.ModeDisplay})...");
                bool result = await _vehicleService.InstallVehicleAsync(gameInfo, vehicle);
                if (result)
                {
                    _logger.LogSuccess($"🎉 Đã cài đặt thành công xe '{vehicle.Name}'!");
                    OnVehicleInstallCompleted(vehicle);
                    await LoadInstalledVehiclesAsync();

                    // The vehicle is taken out of all three staging lists before the flags are
                    // recomputed, so the flags match the new counts. For example, going from two
                    // addons to one leaves HasStagedAddon true and IsMultipleStagedAddons false.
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
            var browser = _services?.UIService?.CreateNativeFolderOrFileBrowser(BrowserMode.File);
            if (browser == null)
            {
                StagedScriptPath = string.Empty;
                return;
            }

            browser.Title = "Chọn file mod Script (.dll hoặc .cs)";
            browser.Filters = new List<FileBrowserFilter>
            {
                new FileBrowserFilter("Các file Script (*.dll, *.cs)", new[] { "*.dll", "*.cs" })
            };

            ulong handle = OpenFileDialogTracker.Register();
            string rawFolder = browser.GetResultFolder(handle);
            // The first result is accepted only as an existing .cs or .dll file, matched ignoring
            // case. The fallback accepts any existing file without an extension check.
            if (!OpenFileDialogTracker.TryConsumeCancelled(handle) && !string.IsNullOrWhiteSpace(rawFolder) && (rawFolder.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) || rawFolder.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) && File.Exists(rawFolder))
            {
                StagedScriptPath = rawFolder;
            }
            else
            {
                string[] folders = browser.GetResultFolders(handle);
                if (!OpenFileDialogTracker.TryConsumeCancelled(handle) && folders != null && folders.Length > 0 && folders[0] != null && !string.IsNullOrWhiteSpace(folders[0]) && File.Exists(folders[0]))
                {
                    StagedScriptPath = folders[0];
                }
                else
                {
                    StagedScriptPath = string.Empty;
                }
            }
        }

        [RelayCommand]
        private void CancelStagedScript()
        {
            StagedScriptPath = string.Empty;
            StagedScriptName = string.Empty;
            StagedScriptPack = null;
            IsReviewingScript = false;
        }

        [RelayCommand]
        private async Task InstallStagedScriptAsync()
        {
            if (string.IsNullOrWhiteSpace(StagedScriptPath))
            {
                _logger.LogError("❌ Chưa chọn file mod Script (.dll, .cs)!");
                return;
            }

            var gameInfo = _gameDetectionService.GetPreferredGameInfo();
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            int scriptFee = 1;
            // The label falls back to the path only when the name is null; an empty name is used
            // as is.
            if (!CheckAndDeductTokens(scriptFee, "Cài đặt Script " + (StagedScriptName ?? StagedScriptPath))) return;
            IsInstallingAddon = true;
            try
            {
                _logger.LogInfo($"⏳ Đang tiến hành cài đặt Script '{StagedScriptName}' vào thư mục Scripts...");
                bool result = await _scriptService.InstallScriptAsync(gameInfo, StagedScriptName, StagedScriptPath);
                if (result)
                {
                    _logger.LogSuccess($"🎉 Cài đặt thành công mod Script '{StagedScriptName}'!");
                    // Staging is cleared only on success, so after a false result the same file
                    // stays staged and the token is already spent.
                    CancelStagedScript();
                }
            }
            finally
            {
                IsInstallingAddon = false;
            }
        }

        [RelayCommand]
        private async Task UninstallScriptItemAsync(ModHistoryItem item)
        {
            // Only script history entries are handled; anything else is ignored without a message.
            if (item == null || item.ModType != ModType.Script)
                return;

            var gameInfo = _gameDetectionService.GetPreferredGameInfo();
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            // The prompt appears only after a game folder is found.
            bool confirmed = await ConfirmUninstallAsync($"Bạn có chắc chắn muốn gỡ cài đặt mod Script '{item.Name}'?");
            if (!confirmed) return;

            _logger.LogInfo($"⏳ Đang gỡ hoàn tất file dll của mod script '{item.Name}'...");
            bool result = await _scriptService.UninstallScriptAsync(gameInfo, item);
            if (result)
            {
                _logger.LogSuccess($"🎉 Đã gỡ cài thành công mod script '{item.Name}'!");

                // Remove manually from the active collection or reload:
                if (InstalledHistoryItems.Contains(item)) InstalledHistoryItems.Remove(item);
                
                await LoadInstalledScriptsAsync();
            }
        }

        [RelayCommand]
        private void OpenScriptsFolder()
        {
            var gameInfo = _gameDetectionService.GetPreferredGameInfo();
            if (gameInfo == null)
            {
                _logger.LogError("Chưa chọn thư mục game!");
                return;
            }

            string scriptsDir = gameInfo.ScriptsPath;
            // An empty ScriptsPath falls back to the launcher scripts directory.
            if (string.IsNullOrWhiteSpace(scriptsDir))
            {
                scriptsDir = ModToolsPaths.GetLauncherScriptsDirectory();
            }

            try
            {
                // The folder is created first so the shell always opens an existing path. Errors
                // from creating or opening it are logged, not thrown.
                if (!Directory.Exists(scriptsDir))
                {
                    Directory.CreateDirectory(scriptsDir);
                }

                ModToolsPaths.OpenDirectoryInShell(scriptsDir);
                _logger.LogInfo($"📂 Đã mở thư mục Scripts tại: {scriptsDir}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Không thể mở thư mục Scripts: {ex.Message}", ex);
            }
        }
    }
}
