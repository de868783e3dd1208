/*
 * Refreshes the add-on manager's lists of installed vehicles and scripts, and runs the batch
 * installs for staged weapons and YMAP maps. Each install command first checks that something is
 * staged, that no install of that kind is already running and that a game install is selected. It
 * then charges tokens for the whole batch and installs the items one at a time through the
 * matching service. Items that install successfully leave the staged collection and failed ones
 * stay, after which the staged flags, current item, fee and modal are rebuilt from what remains.
 * The script list merges install history, service-discovered scripts and files found on disk,
 * deduplicated by name.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;
using GTA5ModInstaller.Services;
using Avalonia.Threading;

namespace GTA5ModInstaller.ViewModels;
public partial class AddonManagerViewModel : BaseViewModel
{
    /// <summary>
    /// Rebuilds InstalledVehicles from the service's result, keeping a vehicle when the filter is
    /// blank or matches its name or spawn name, ignoring case; for example, filter "adder" keeps
    /// spawn name "ADDER".
    /// </summary>
    private async Task LoadInstalledVehiclesAsync()
    {
        // Raises the change notification first so bindings re-read IsEnhancedGame for the
        // currently selected install.
        OnPropertyChanged(nameof(IsEnhancedGame));
        var gameInfo = _gameDetectionService.SelectedInstall;
        var actualVehicles = await _vehicleService.GetInstalledVehicleModsAsync(gameInfo);
        
        // Clear followed by Add refills the existing collection instance instead of assigning a
        // new one.
        InstalledVehicles.Clear();
        foreach (var v in actualVehicles)
        {
            if (string.IsNullOrWhiteSpace(SearchFilter) || 
                v.Name.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase) ||
                v.SpawnName.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase))
            {
                InstalledVehicles.Add(v);
            }
        }
    }

    [RelayCommand]
    private async Task InstallStagedWeaponAsync()
    {
        // Stops an empty batch, and stops a second run while one is in progress.
        if (StagedWeapons.Count == 0 || IsInstallingWeapon) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null)
        {
            _logger.LogError("Chưa chọn thư mục game!");
            return;
        }

        int count = StagedWeapons.Count;
        // Tokens are deducted once, for the full staged count, before any install is attempted; if
        // the check fails nothing is installed and the flag stays false.
        if (!CheckAndDeductTokens(count, $"Cài đặt {StagedWeapons.Count} Vũ khí")) return;
        IsInstallingWeapon = true;
        _logger.LogInfo($"🚀 Đang tiến hành nạp {StagedWeapons.Count} vũ khí vào weapons.rpf...");

        try
        {
            // A snapshot is iterated because successful items are removed from StagedWeapons
            // inside the loop, which would shift indexes in the live collection.
            var itemsToInstall = StagedWeapons.ToList();
            int installedCount = 0;

            for (int i = 0; i < itemsToInstall.Count; i++)
            {
                var weapon = itemsToInstall[i];
                var success = await _weaponService.InstallWeaponModAsync(gameInfo, weapon);
                if (success)
                {
                    installedCount++;
                    // Only successful items are removed, so failures stay staged for another
                    // attempt, and the fee is re-raised after each removal.
                    StagedWeapons.Remove(weapon);
                    OnPropertyChanged(nameof(BatchWeaponTotalFee));
                }
            }

            // With 3 staged and 2 succeeding, this logs 2/3 and reloads the installed list, and
            // then HasStagedWeapon is true and IsMultipleStagedWeapons is false.
            if (installedCount > 0)
            {
                _logger.LogSuccess($"🎉 ĐÃ HOÀN TẤT CÀI ĐẶT {installedCount}/{itemsToInstall.Count} VŨ KHÍ VÀO WEAPONS.RPF THÀNH CÔNG!");
                await LoadInstalledWeaponsAsync();
            }

            HasStagedWeapon = StagedWeapons.Count > 0;
            IsMultipleStagedWeapons = StagedWeapons.Count > 1;
            StagedWeapon = StagedWeapons.FirstOrDefault();
            OnPropertyChanged(nameof(BatchWeaponTotalFee));
            if (StagedWeapons.Count == 0) IsBatchWeaponModalOpen = false;
        }
        finally
        {
            // Runs even if the service throws, so the command is never left blocked by the
            // in-progress flag.
            IsInstallingWeapon = false;
        }
    }
    [RelayCommand]
    private async Task InstallStagedYmapMapAsync()
    {
        // Unlike the weapon command, a missing game install returns here without logging.
        if (StagedYmapMaps.Count == 0 || IsInstallingYmapMap) return;
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;

        int count = StagedYmapMaps.Count;
        if (!CheckAndDeductTokens(count, $"Cài đặt {StagedYmapMaps.Count} Bản Đồ YMAP")) return;
        IsInstallingYmapMap = true;
        _logger.LogInfo($"⏳ Đang tiến hành nạp {StagedYmapMaps.Count} Bản Đồ YMAP vào custommap.rpf qua CodeWalker Engine...");

        try
        {
            // Snapshot for the same reason as the weapon loop: successful maps are removed from
            // StagedYmapMaps during iteration.
            var itemsToInstall = StagedYmapMaps.ToList();
            int installedCount = 0;

            for (int i = 0; i < itemsToInstall.Count; i++)
            {
                var mapItem = itemsToInstall[i];
                // For Enhanced installs this only adds a log line; the same InstallMapAsync call
                // follows in both cases.
                if (gameInfo.IsEnhanced)
                {
                    _logger.LogInfo($"⚡ [GEN9 CONVERTER] Game là GTA 5 Enhanced -> Tự động kích hoạt luồng nâng cấp Gen9 DX12 cho Bản Đồ YMAP '{mapItem.Name}'...");
                }
                var success = await _mapService.InstallMapAsync(gameInfo, mapItem);
                if (success)
                {
                    installedCount++;
                    StagedYmapMaps.Remove(mapItem);
                    OnPropertyChanged(nameof(BatchYmapMapTotalFee));
                }
            }

            if (installedCount > 0)
            {
                _logger.LogSuccess($"🎉 Đã hoàn tất cài đặt {installedCount}/{itemsToInstall.Count} Bản Đồ YMAP!");
                await LoadInstalledMapsAsync();
            }

            HasStagedYmapMap = StagedYmapMaps.Count > 0;
            IsMultipleStagedYmapMaps = StagedYmapMaps.Count > 1;
            StagedYmapMap = StagedYmapMaps.FirstOrDefault();
            OnPropertyChanged(nameof(BatchYmapMapTotalFee));
            if (StagedYmapMaps.Count == 0) IsBatchYmapMapModalOpen = false;
        }
        finally
        {
            IsInstallingYmapMap = false;
        }
    }

    /// <summary>
    /// Sources are merged in a fixed order (history, then the script service, then the scripts
    /// folder, then plugins), and the first source to claim a name wins.
    /// </summary>
    private async Task LoadInstalledScriptsAsync()
    {
        var gameInfo = _gameDetectionService.SelectedInstall;
        if (gameInfo == null) return;
        try
        {
            var history = await _historyService.LoadHistoryAsync(gameInfo.GamePath);
            var combined = new List<ModHistoryItem>();
            // Case-insensitive, so "Foo.dll" and "foo.DLL" count as one entry.
            var addedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var h in history.Where(x => x.ModType == ModType.Script))
            {
                combined.Add(h);
                addedNames.Add(h.ModName);
            }

            var discoveredScripts = await _scriptService.GetInstalledScriptModsAsync();
            foreach (var script in discoveredScripts)
            {
                if (!addedNames.Contains(script.Name))
                {
                    // Discovered scripts are wrapped as history items; a null FilePaths becomes an
                    // empty list.
                    combined.Add(new ModHistoryItem
                    {
                        Id = script.Id,
                        ModName = script.Name,
                        ModType = ModType.Script,
                        Author = script.CategoryBadge,
                        InstalledAt = script.InstalledDate,
                        InstalledFiles = script.FilePaths ?? new List<string>()
                    });
                    addedNames.Add(script.Name);
                }
            }

            // Disk entries are skipped only when an earlier entry's ModName equals the bare file
            // name, ignoring case.
            var scriptsDir = Path.Combine(gameInfo.GamePath, "scripts");
            if (Directory.Exists(scriptsDir))
            {
                // Errors while scanning this folder are swallowed, so the list is still built from
                // the other sources.
                try
                {
                    // Only top-level files ending in .dll or .cs are taken.
                    var files = Directory.GetFiles(scriptsDir, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase));
                    foreach (var file in files)
                    {
                        var fileName = Path.GetFileName(file);
                        if (!addedNames.Contains(fileName))
                        {
                            var info = new FileInfo(file);
                            // The file's UTC creation time stands in for the install date, and the
                            // path is stored relative to the game root.
                            combined.Add(new ModHistoryItem
                            {
                                Id = $"script_{fileName}",
                                ModName = fileName,
                                ModType = ModType.Script,
                                Author = "SHVDN (.NET)",
                                InstalledAt = info.CreationTimeUtc,
                                InstalledFiles = new List<string> { Path.GetRelativePath(gameInfo.GamePath, file) }
                            });
                            addedNames.Add(fileName);
                        }
                    }
                }
                catch
                {
                }
            }

            var pluginsDir = Path.Combine(gameInfo.GamePath, "plugins");
            if (Directory.Exists(pluginsDir))
            {
                try
                {
                    // Unlike the scripts folder, plugins are searched recursively, but only for
                    // .dll files.
                    var dllFiles = Directory.GetFiles(pluginsDir, "*.dll", SearchOption.AllDirectories);
                    foreach (var file in dllFiles)
                    {
                        var fileName = Path.GetFileName(file);
                        if (!addedNames.Contains(fileName))
                        {
                            var info = new FileInfo(file);
                            // The check is on the full path, so plugins/LSPDFR/x.dll is labelled
                            // as an LSPDFR plugin.
                            var isLspdfr = file.Contains("LSPDFR", StringComparison.OrdinalIgnoreCase);
                            combined.Add(new ModHistoryItem
                            {
                                Id = $"plugin_{fileName}",
                                ModName = fileName,
                                ModType = ModType.Script,
                                Author = isLspdfr ? "LSPDFR Plugin" : "RAGE Plugin",
                                InstalledAt = info.CreationTimeUtc,
                                InstalledFiles = new List<string> { Path.GetRelativePath(gameInfo.GamePath, file) }
                            });
                            addedNames.Add(fileName);
                        }
                    }
                }
                catch
                {
                }
            }

            // A new collection sorted newest first replaces the old one, and ApplyScriptFilter
            // runs on it afterwards.
            InstalledScripts = new ObservableCollection<ModHistoryItem>(combined.OrderByDescending(x => x.InstalledAt));
            ApplyScriptFilter();
        }
        catch (Exception ex)
        {
            // Failures loading history or discovered scripts land here, leaving InstalledScripts
            // as it was.
            _logger.LogError($"Lỗi khi tải danh sách Script đã cài: {ex.Message}", ex);
        }
    }
}
