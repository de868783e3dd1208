/*
 * Handles files dropped onto the add-on manager, plus the uninstall commands for installed maps,
 * peds, scripts, vehicles and weapons. A vehicle drop first sets aside files flagged by
 * ModFileScanner.IsSuspiciousFile and splits folders holding several dlc.rpf archives into
 * separate paths. It then imports each path through the vehicle service and pairs the flagged XML
 * files with matching vehicles. The result is copied into StagedAddons, CurrentStagedVehicles and
 * the review properties. A script drop hands the capped batch to the script service, and each
 * uninstall command needs a selected game install before calling its service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Controls.ApplicationLifetimes;
using App.Notifications;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;

namespace GTA5ModInstaller.ViewModels;

public partial class AddonManagerViewModel : BaseViewModel
{
    /// <summary>
    /// StagedAddons is cleared before the import loop, so each drop replaces the previously staged
    /// vehicles rather than adding to them. The scanning flags and status text are reset in the
    /// finally block even if an import or the list sync throws.
    /// </summary>
    public async Task ProcessAddonDropAsync(string[] rawFiles)
    {
        if (rawFiles == null || rawFiles.Length == 0) return;

        // The same predicate is evaluated twice, so the two collections split the input: flagged
        // files become XML candidates and every other path goes to the importer.
        var elsXmls = rawFiles.Where(f => ModFileScanner.IsSuspiciousFile(f)).ToList();
        var filesToScan = rawFiles.Where(f => !ModFileScanner.IsSuspiciousFile(f)).ToArray();

        // A drop made only of flagged files stages nothing. Each file is copied into the selected
        // game folder through TryCopyToSubfolder, and the method returns before any staging list
        // is touched.
        if (filesToScan.Length == 0 && elsXmls.Count > 0)
        {
            var detectedELS = _gameDetectionService.SelectedInstall;
            if (detectedELS != null)
            {
                foreach (var xmlPath in elsXmls)
                {
                    if (ModFileScanner.TryCopyToSubfolder(xmlPath, detectedELS.GamePath, out string elsDest))
                    {
                        _logger.LogSuccess("[✓] ĐÃ TỰ ĐỘNG NẠP CẤU HÌNH ELS XML VÀO: ELS\\pack_default\\" + System.IO.Path.GetFileName(elsDest));
                    }
                    else
                    {
                        _logger.LogError("[!] Không thể nạp file ELS vào ELS\\pack_default: " + System.IO.Path.GetFileName(xmlPath), null);
                    }
                }
            }
            else
            {
                _logger.LogWarning("Chưa chọn hoặc chưa phát hiện thư mục game GTA 5 để nạp file ELS.");
            }
            return;
        }

        var expandedPaths = new List<string>();
        foreach (var path in filesToScan)
        {
            if (Directory.Exists(path))
            {
                // A folder with two or more dlc.rpf files anywhere beneath it is split into one
                // path per archive. With zero or one match, the folder itself is passed on whole.
                // For example, car1\dlc.rpf plus car2\dlc.rpf yields two entries, while a folder
                // with a single archive yields one entry for the folder.
                var subRpfs = Directory.GetFiles(path, "dlc.rpf", SearchOption.AllDirectories);
                if (subRpfs.Length > 1)
                {
                    expandedPaths.AddRange(subRpfs);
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

        // EnforceBatchLimit may shorten the list, and both the progress counter and the final
        // success message use the limited length.
        var filesArray = EnforceBatchLimit(expandedPaths.ToArray(), "Xe Add-on");
        _logger.LogInfo($"[*] Đang quét & phân tích {filesArray.Length} gói Xe Add-on... Vui lòng đợi trong giây lát.");
        IsScanning = true;
        IsScanningAddon = true;

        try
        {
            StagedAddons.Clear();
            int count = 0;
            foreach (var filePath in filesArray)
            {
                count++;
                var fileName = System.IO.Path.GetFileName(filePath);
                ScanningStatus = $"[{count}/{filesArray.Length}] Đang phân tích: {fileName}...";
                
                // Each import has its own try block, so one failing file is logged and the loop
                // moves on to the next path.
                try
                {
                    var detected = await _vehicleService.ImportVehicleModAsync(filePath);
                    if (detected != null)
                    {
                        if (!detected.HasEls && elsXmls.Count > 0)
                        {
                            // Names are matched case-insensitively in either direction: the XML
                            // base name contains the vehicle name, or the vehicle name contains
                            // the XML base name with "vehicles_" removed. For example,
                            // vehicles_police3.xml matches a vehicle named police3. Only vehicles
                            // without HasEls are paired, and one XML can be linked to several
                            // vehicles.
                            string? matchedXml = elsXmls.FirstOrDefault(x =>
                                System.IO.Path.GetFileNameWithoutExtension(x).Contains(detected.Name, StringComparison.OrdinalIgnoreCase) ||
                                detected.Name.Contains(System.IO.Path.GetFileNameWithoutExtension(x).Replace("vehicles_", "", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase));

                            // When there is exactly one package and exactly one XML, they are
                            // paired even if their names share nothing.
                            if (matchedXml == null && filesArray.Length == 1 && elsXmls.Count == 1)
                            {
                                matchedXml = elsXmls[0];
                            }

                            if (matchedXml != null)
                            {
                                // The vehicle records the path of the scratch copy returned by
                                // CopyToScratch, not the path of the dropped file.
                                string sourceXmlPath = ModFileScanner.CopyToScratch(matchedXml);
                                detected.HasEls = true;
                                detected.ElsXmlFileName = System.IO.Path.GetFileName(sourceXmlPath);
                                detected.ElsXmlPath = sourceXmlPath;
                                _logger.LogInfo($"[+] Đã liên kết cấu hình ELS XML '{detected.ElsXmlFileName}' với xe '{detected.Name}'");
                            }
                        }

                        // An existing entry with the same name, or one sharing any file path, is
                        // replaced in place. The later import therefore wins but keeps the earlier
                        // entry's position, so the list holds no duplicates.
                        var existingIndex = StagedAddons.ToList().FindIndex(a =>
                            string.Equals(a.Name, detected.Name, StringComparison.OrdinalIgnoreCase) ||
                            (a.FilePaths != null && a.FilePaths.Any(p => detected.FilePaths != null && detected.FilePaths.Any(dp => string.Equals(p, dp, StringComparison.OrdinalIgnoreCase)))));

                        if (existingIndex >= 0)
                        {
                            StagedAddons[existingIndex] = detected;
                            _logger.LogInfo($"[~] Đã đồng bộ cập nhật gói xe '{detected.Name}' (tránh trùng lặp danh sách)");
                        }
                        else
                        {
                            StagedAddons.Add(detected);
                        }
                    }
                    else
                    {
                        _logger.LogWarning("[!] Không nhận diện được cấu trúc Xe Add-on từ file: " + fileName);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Lỗi khi phân tích " + fileName + ": " + ex.Message, ex);
                }
            }

            // When the auth service reports offline and more than one vehicle is staged, only the
            // first one in staging order is kept.
            if (!_authService.IsOnline() && StagedAddons.Count > 1)
            {
                var firstOnly = StagedAddons[0];
                StagedAddons.Clear();
                StagedAddons.Add(firstOnly);
                _logger.LogWarning("[👑 ĐẶC QUYỀN VIP] Tài khoản FREE chỉ hỗ trợ mod 1 xe mỗi lần. Chỉ giữ lại '" + firstOnly.Name + "'. Vui lòng nâng cấp VIP để cài đặt không giới hạn!");
            }

            HasStagedAddon = StagedAddons.Count > 0;
            IsMultipleStagedAddons = StagedAddons.Count > 1;

            // StagedAddon is null when nothing was recognized. The fee properties are computed
            // from the lists, so change notifications are raised here to make bound totals
            // recompute.
            StagedAddon = StagedAddons.FirstOrDefault();
            OnPropertyChanged(nameof(BatchAddonTotalFee));

            // Sync the active staging lists directly
            CurrentStagedVehicles.Clear();
            // CurrentStagedVehicles is refilled from StagedAddons, so both lists end up with the
            // same items in the same order.
            foreach (var addon in StagedAddons)
            {
                CurrentStagedVehicles.Add(addon);
            }
            HasMultipleStagedVehicles = CurrentStagedVehicles.Count > 1;
            OnPropertyChanged(nameof(StagedVehiclesCount));
            OnPropertyChanged(nameof(BatchVehiclesTotalFee));

            if (StagedAddon != null)
            {
                ActiveReviewVehicle = StagedAddon;
                IsReviewingVehicle = true;
                // The preview path is chosen in this order: the first .yft file, then the first
                // .rpf file, then SourcePath, then an empty string.
                ReviewModelPath = StagedAddon.FilePaths?.FirstOrDefault(f => f.EndsWith(".yft", StringComparison.OrdinalIgnoreCase))
                                  ?? StagedAddon.FilePaths?.FirstOrDefault(f => f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
                                  ?? StagedAddon.SourcePath
                                  ?? string.Empty;
            }

            // The batch modal is closed whether or not anything was staged.
            IsBatchAddonModalOpen = false;

            if (HasStagedAddon)
            {
                _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedAddons.Count}/{filesArray.Length} gói Xe Add-on sẵn sàng cài đặt.");
            }
        }
        finally
        {
            IsScanning = false;
            IsScanningAddon = false;
            ScanningStatus = string.Empty;
        }
    }

    /// <summary>
    /// The batch limit is applied before the install check. Without a selected install, a warning
    /// dialog is shown and nothing is imported. A null result from the script service shows an
    /// information dialog and leaves any earlier StagedScript unchanged.
    /// </summary>
    public async Task ProcessScriptDropAsync(string[] rawFiles)
    {
        if (rawFiles == null || rawFiles.Length == 0) return;

        var filesArray = EnforceBatchLimit(rawFiles, "Script / Plugin");

        if (_gameDetectionService.SelectedInstall == null)
        {
            MessageDialog.Show("Vui lòng chọn đường dẫn thư mục GTA 5 trước khi cài đặt Script / Plugin!", "Chưa Chọn Game", MessageButtons.OK, MessageIcon.Warning);
            return;
        }

        try
        {
            _logger.LogInfo($"[*] Đang quét và tự động lập luận định tuyến cho {filesArray.Length} file/thư mục Script...");
            // The whole capped list goes to the service in one call with the route "AUTO", and the
            // service returns at most one staged script.
            var staged = await _scriptService.ImportScriptModAsync(filesArray, "AUTO");
            if (staged != null)
            {
                StagedScript = staged;
                HasStagedScript = true;
                _logger.LogSuccess($"[✓] Đã nạp thành công Script '{staged.Name}' [{staged.CategoryBadge}] - Đích đến: {staged.DestinationPath}");
            }
            else
            {
                MessageDialog.Show("Không nhận diện được file script (.dll, .asi, .cs) hoặc cấu hình ELS (.xml) trong các tệp vừa kéo thả!", "Không Tìm Thấy Script Hợp Lệ", MessageButtons.OK, MessageIcon.Information);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Lỗi khi xử lý kéo thả Script: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Does nothing when the item is null or no install is selected. Exceptions from the service
    /// are not caught here, but IsBusy and StatusMessage are still cleared in the finally block.
    /// The item stays in InstalledMaps when the service returns false.
    /// </summary>
    [RelayCommand]
    private async Task UninstallMapAsync(MapModItem item)
    {
        if (item == null) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;

        IsBusy = true;
        StatusMessage = "Đang gỡ bỏ bản đồ " + item.Name + "...";
        try
        {
            bool success = await _mapService.UninstallModAsync(gameInfo, item);
            if (success)
            {
                InstalledMaps.Remove(item);
            }
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }

    /// <summary>
    /// Follows the map uninstall pattern: it is skipped without an item or an install, and the ped
    /// is removed from InstalledPeds only when the service reports success.
    /// </summary>
    [RelayCommand]
    private async Task UninstallPedAsync(PedModItem item)
    {
        if (item == null) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;

        IsBusy = true;
        StatusMessage = "Đang gỡ bỏ ped " + item.Name + "...";
        try
        {
            bool success = await _pedService.UninstallPedModAsync(gameInfo, item);
            if (success)
            {
                InstalledPeds.Remove(item);
            }
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }

    /// <summary>
    /// Nothing happens unless the user answers Yes. Unlike the other uninstall commands, this one
    /// does not set IsBusy, and it logs failures instead of letting them propagate.
    /// </summary>
    [RelayCommand]
    private async Task RemoveScriptFromHistoryAsync(ModHistoryItem item)
    {
        if (item == null) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;

        if (MessageDialog.Show("Bạn có chắc chắn muốn gỡ bỏ hoàn toàn Script / Plugin '" + item.ModName + "' khỏi game không?\n\nThao tác này sẽ xóa các file đã cài tương ứng một cách an toàn.", "Xác Nhận Gỡ Bỏ Script", MessageButtons.YesNo, MessageIcon.Question) != MessageResult.Yes)
        {
            return;
        }

        try
        {
            await _historyService.UninstallModAsync(gameInfo.GamePath, item.Id, item);
            // The installed scripts are reloaded from their source after the uninstall rather than
            // removing the item locally.
            await LoadInstalledScriptsAsync();
            _logger.LogSuccess("[✓] Đã gỡ bỏ thành công Script '" + item.ModName + "'");
        }
        catch (Exception ex)
        {
            _logger.LogError("Lỗi khi gỡ bỏ Script " + item.ModName + ": " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Follows the map uninstall pattern: the vehicle leaves InstalledVehicles only when the
    /// vehicle service returns true.
    /// </summary>
    [RelayCommand]
    private async Task UninstallVehicleAsync(VehicleModItem item)
    {
        if (item == null) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;

        IsBusy = true;
        StatusMessage = "Đang gỡ bỏ xe " + item.Name + "...";
        try
        {
            bool success = await _vehicleService.UninstallVehicleModAsync(gameInfo, item);
            if (success)
            {
                InstalledVehicles.Remove(item);
            }
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }

    /// <summary>
    /// Follows the map uninstall pattern: the weapon leaves InstalledWeapons only when the weapon
    /// service returns true.
    /// </summary>
    [RelayCommand]
    private async Task UninstallWeaponAsync(WeaponModItem item)
    {
        if (item == null) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;

        IsBusy = true;
        StatusMessage = "Đang gỡ bỏ vũ khí " + item.Name + "...";
        try
        {
            bool success = await _weaponService.UninstallWeaponModAsync(gameInfo, item);
            if (success)
            {
                InstalledWeapons.Remove(item);
            }
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }
}
