/*
 * Stages dropped or browsed map and weapon files in memory so they can be reviewed before
 * installation, and filters the installed-script list. Each Process*Async method trims the input
 * with EnforceBatchLimit, raises its scanning flags, clears its staged collection, asks the map or
 * weapon service to build items, and then recomputes the Has/IsMultiple flags, the current item
 * and the fee notification. A finally block clears the scanning flags even when a service throws.
 * The Browse commands feed dialog selections into the same Process methods, and the Remove and
 * Cancel commands keep the derived flags in step with the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;
using App.Notifications;
using Bindings;

namespace GTA5ModInstaller.ViewModels
{
    public partial class AddonManagerViewModel : BaseViewModel
    {
        #region Menyoo Map Installation (MVVM 3D Drag & Drop)

        /// <summary>
        /// Builds one Menyoo item per file through _mapService. A file that yields null only logs a
        /// warning. A file that throws is logged and skipped, so one bad file never stops the rest
        /// of the batch.
        /// </summary>
        public async Task ProcessMenyooMapDropAsync(string[] rawFiles)
        {
            if (rawFiles == null || rawFiles.Length == 0) return;

            // From here on, use files rather than rawFiles for counts and the loop, because
            // EnforceBatchLimit may return fewer entries than were dropped.
            var files = EnforceBatchLimit(rawFiles, "Bản Đồ Menyoo");

            _logger.LogInfo($"[*] Đang quét & bóc tách {files.Length} file/gói Bản Đồ Menyoo... Vui lòng đợi trong giây lát.");
            IsScanning = true;
            IsScanningMenyooMap = true;

            try
            {
                // Each drop replaces what was staged before instead of adding to it.
                StagedMenyooMaps.Clear();
                int idx = 0;
                foreach (var file in files)
                {
                    idx++;
                    string fileName = Path.GetFileName(file);
                    ScanningStatus = $"[{idx}/{files.Length}] Đang bóc tách: {fileName}...";

                    // The try is per file, so an exception only drops that one entry. With five
                    // files where one throws and one returns null, three are staged and the
                    // success log reports 3/5.
                    try
                    {
                        var item = await _mapService.BuildMenyooItemAsync(file);
                        if (item != null)
                        {
                            StagedMenyooMaps.Add(item);
                        }
                        else
                        {
                            _logger.LogWarning($"[!] Không tìm thấy file XML bản đồ trong: {fileName}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"Lỗi khi đọc {fileName}: {ex.Message}", ex);
                    }
                }

                // These flags are derived from the collection's count and must be recomputed after
                // every change to it. Otherwise the bound views show stale state.
                HasStagedMenyooMap = StagedMenyooMaps.Count > 0;
                IsMultipleStagedMenyooMaps = StagedMenyooMaps.Count > 1;

                // The first staged item becomes the single-item preview. It is null when nothing
                // was recognised.
                StagedMenyooMap = StagedMenyooMaps.FirstOrDefault();
                // The total fee is not set in this method, so its change is raised explicitly for
                // bindings to re-read it after the collection changed.
                OnPropertyChanged(nameof(BatchMenyooMapTotalFee));

                // The batch modal opens on its own only when two or more maps are staged. A single
                // map stays in the preview.
                if (IsMultipleStagedMenyooMaps)
                {
                    IsBatchMenyooMapModalOpen = true;
                }

                if (HasStagedMenyooMap)
                {
                    _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedMenyooMaps.Count}/{files.Length} bản đồ Menyoo sẵn sàng cài đặt.");
                }
            }
            finally
            {
                // Runs on both success and exception so the scanning indicator and status text
                // never stay stuck on.
                IsScanning = false;
                IsScanningMenyooMap = false;
                ScanningStatus = string.Empty;
            }
        }

        /// <summary>
        /// Lets the user pick several .xml or archive files and passes them to the same path as a
        /// drag and drop.
        /// </summary>
        [RelayCommand]
        public void BrowseMenyooMapFile()
        {
            var dialog = new FileDialogOpener
            {
                Title = "Chọn file Bản Đồ Menyoo Spooner (.xml hoặc file nén .zip/.rar/.7z)",
                Filter = "Bản Đồ Menyoo Spooner (*.xml;*.zip;*.rar;*.7z)|*.xml;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*",
                Multiselect = true
            };

            if (dialog.ShowDialog() == true)
            {
                // The task is discarded rather than awaited, so the command returns at once while
                // scanning continues. Progress is shown through IsScanning and ScanningStatus.
                _ = ProcessMenyooMapDropAsync(dialog.GetFileNames());
            }
        }

        [RelayCommand]
        public void OpenBatchMenyooMapModal()
        {
            if (StagedMenyooMaps.Any())
            {
                IsBatchMenyooMapModalOpen = true;
            }
        }

        /// <summary>
        /// Ignores null and items that are not staged. After a removal, the current item falls back
        /// to whatever is now first, even if a different item was removed.
        /// </summary>
        [RelayCommand]
        public void RemoveStagedMenyooMapItem(MapModItem item)
        {
            if (item == null) return;

            if (StagedMenyooMaps.Contains(item))
            {
                StagedMenyooMaps.Remove(item);
                HasStagedMenyooMap = StagedMenyooMaps.Count > 0;
                IsMultipleStagedMenyooMaps = StagedMenyooMaps.Count > 1;
                StagedMenyooMap = StagedMenyooMaps.FirstOrDefault();
                OnPropertyChanged(nameof(BatchMenyooMapTotalFee));

                // Closes the batch modal once the last item is gone, so it never shows an empty
                // list.
                if (StagedMenyooMaps.Count == 0)
                {
                    IsBatchMenyooMapModalOpen = false;
                }
            }
        }

        [RelayCommand]
        public void CancelStagedMenyooMap()
        {
            StagedMenyooMaps.Clear();
            StagedMenyooMap = null;
            HasStagedMenyooMap = false;
            IsMultipleStagedMenyooMaps = false;
            IsBatchMenyooMapModalOpen = false;
            OnPropertyChanged(nameof(BatchMenyooMapTotalFee));
        }

        #endregion

        #region YMAP Map Installation (MVVM 3D Drag & Drop)

        /// <summary>
        /// Stages custom YMAP maps. There is no catch here, so an exception from _mapService ends
        /// the scan after the finally block has reset the flags, and the exception reaches the
        /// caller.
        /// </summary>
        public async Task ProcessYmapMapDropAsync(string[] rawFiles)
        {
            if (rawFiles == null || rawFiles.Length == 0)
            {
                return;
            }

            var files = EnforceBatchLimit(rawFiles, "Bản Đồ YMAP");

            _logger.LogInfo($"[*] Đang quét & bóc tách {files.Length} file/gói Bản Đồ YMAP... Vui lòng đợi trong giây lát.");
            IsScanning = true;
            IsScanningYmapMap = true;
            ScanningStatus = "Đang quét & bóc tách file YMAP...";

            try
            {
                // The files are split by ArchiveExtractor.IsArchive. Each archive becomes its own
                // item, while all non-archive files are combined into one item. For example, two
                // archives plus three .ymap files give at most three staged items.
                StagedYmapMaps.Clear();

                // Auto-scan multiple dropped files and archives
                var zipsAndFolders = files.Where(f => ArchiveExtractor.IsArchive(f)).ToList();
                var looseFiles = files.Where(f => !ArchiveExtractor.IsArchive(f)).ToList();

                // 1. Process archives individually
                foreach (var file in zipsAndFolders)
                {
                    // Each archive is wrapped in a one-element array because BuildYmapItemAsync
                    // takes a list of paths.
                    var item = await _mapService.BuildYmapItemAsync(new[] { file });
                    if (item != null)
                    {
                        StagedYmapMaps.Add(item);
                    }
                }

                // 2. Process raw loose YMAP files as one batch
                if (looseFiles.Count > 0)
                {
                    // All loose files go in together so related .ymap/.ytyp/.ybn/.ydr/.ymf pieces
                    // end up in one map item.
                    var item = await _mapService.BuildYmapItemAsync(looseFiles);
                    if (item != null)
                    {
                        StagedYmapMaps.Add(item);
                    }
                }

                // The same derived-state refresh as in the Menyoo path: flags, first item as
                // preview, and the fee notification.
                HasStagedYmapMap = StagedYmapMaps.Count > 0;
                IsMultipleStagedYmapMaps = StagedYmapMaps.Count > 1;

                StagedYmapMap = StagedYmapMaps.FirstOrDefault();
                OnPropertyChanged(nameof(BatchYmapMapTotalFee));

                if (IsMultipleStagedYmapMaps)
                {
                    IsBatchYmapMapModalOpen = true;
                }

                if (HasStagedYmapMap)
                {
                    _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedYmapMaps.Count} Bản Đồ YMAP sẵn sàng cài đặt.");
                }
                else
                {
                    // Only reached when neither the archives nor the loose batch produced an item.
                    _logger.LogWarning("[!] Không tìm thấy file định dạng YMAP hợp lệ nào trong dữ liệu được chọn.");
                }
            }
            finally
            {
                IsScanning = false;
                IsScanningYmapMap = false;
                ScanningStatus = string.Empty;
            }
        }

        [RelayCommand]
        public void BrowseYmapMapFiles()
        {
            var dialog = new FileDialogOpener
            {
                Title = "Chọn các file YMAP (.ymap, .ytyp, .ybn, .ydr, _manifest.ymf hoặc file nén .zip/.rar/.7z)",
                Filter = "Bản Đồ YMAP (*.ymap;*.ytyp;*.ybn;*.ydr;*.ymf;*.zip;*.rar;*.7z)|*.ymap;*.ytyp;*.ybn;*.ydr;*.ymf;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*",
                Multiselect = true
            };

            if (dialog.ShowDialog() == true)
            {
                _ = ProcessYmapMapDropAsync(dialog.GetFileNames());
            }
        }

        [RelayCommand]
        public void OpenBatchYmapMapModal()
        {
            if (StagedYmapMaps.Any())
            {
                IsBatchYmapMapModalOpen = true;
            }
        }

        [RelayCommand]
        public void CloseBatchYmapMapModal()
        {
            IsBatchYmapMapModalOpen = false;
        }

        [RelayCommand]
        public void RemoveStagedYmapMapItem(MapModItem item)
        {
            if (item == null) return;

            if (StagedYmapMaps.Contains(item))
            {
                StagedYmapMaps.Remove(item);
                HasStagedYmapMap = StagedYmapMaps.Count > 0;
                IsMultipleStagedYmapMaps = StagedYmapMaps.Count > 1;
                StagedYmapMap = StagedYmapMaps.FirstOrDefault();
                OnPropertyChanged(nameof(BatchYmapMapTotalFee));

                if (StagedYmapMaps.Count == 0)
                {
                    IsBatchYmapMapModalOpen = false;
                }
            }
        }

        [RelayCommand]
        public void CancelStagedYmapMap()
        {
            StagedYmapMaps.Clear();
            StagedYmapMap = null;
            HasStagedYmapMap = false;
            IsMultipleStagedYmapMaps = false;
            IsBatchYmapMapModalOpen = false;
            OnPropertyChanged(nameof(BatchYmapMapTotalFee));
        }

        #endregion

        #region Unified Map Drag & Drop (Auto-Detect Maps DLC, YMAP, Menyoo)

        /// <summary>
        /// Classifies each dropped path as an add-on DLC map, a YMAP map or a Menyoo map, and
        /// stages the results in StagedMaps. Unlike the single-type paths, one catch covers the
        /// whole loop. If any file throws, the items detected so far are never staged and
        /// StagedMaps stays empty.
        /// </summary>
        public async Task ProcessMapDropAsync(string[] rawFiles)
        {
            if (rawFiles == null || rawFiles.Length == 0) return;

            var files = EnforceBatchLimit(rawFiles, "Bản Đồ (Map)");

            _logger.LogInfo($"[*] Đang phân tích thông minh {files.Length} file/gói Bản Đồ (MAP)... Vui lòng đợi trong giây lát.");
            IsScanning = true;
            IsScanningMap = true;
            ScanningStatus = "Đang quét & tự động phân loại bản đồ...";

            try
            {
                StagedMaps.Clear();

                var detectedItems = new List<MapModItem>();
                // YMAP-family files found loose are collected here and built into one combined
                // item after the loop.
                var looseYmaps = new List<string>();

                int idx = 0;
                foreach (var file in files)
                {
                    idx++;
                    string fileName = Path.GetFileName(file);
                    ScanningStatus = $"[{idx}/{files.Length}] Đang phân tích: {fileName}...";

                    // For folders and archives, the service calls run in order:
                    // ResolveModItemAsync, then BuildYmapItemAsync, then BuildMenyooItemAsync. The
                    // first non-null result wins, and later types are not tried.
                    if (Directory.Exists(file))
                    {
                        var mapItem = await _mapService.ResolveModItemAsync(file);
                        if (mapItem != null) detectedItems.Add(mapItem);
                        else
                        {
                            var ymapItem = await _mapService.BuildYmapItemAsync(new[] { file });
                            if (ymapItem != null) detectedItems.Add(ymapItem);
                            else
                            {
                                var menyooItem = await _mapService.BuildMenyooItemAsync(file);
                                if (menyooItem != null) detectedItems.Add(menyooItem);
                            }
                        }
                    }
                    else if (File.Exists(file))
                    {
                        // The extension is lower-cased so .RPF, .Xml and similar spellings match
                        // the comparisons below. Files with any other extension are skipped
                        // without a log, and paths that are neither a file nor a folder are
                        // skipped too.
                        string ext = Path.GetExtension(file).ToLowerInvariant();

                        if (ArchiveExtractor.IsArchive(file))
                        {
                            var mapItem = await _mapService.ResolveModItemAsync(file);
                            if (mapItem != null) detectedItems.Add(mapItem);
                            else
                            {
                                var ymapItem = await _mapService.BuildYmapItemAsync(new[] { file });
                                if (ymapItem != null) detectedItems.Add(ymapItem);
                                else
                                {
                                    var menyooItem = await _mapService.BuildMenyooItemAsync(file);
                                    if (menyooItem != null) detectedItems.Add(menyooItem);
                                    else _logger.LogWarning($"[!] Gói nén '{fileName}' không chứa dlc.rpf, file .ymap, hay .xml bản đồ hợp lệ.");
                                }
                            }
                        }
                        else if (ext == ".rpf")
                        {
                            // A loose .rpf is only tried as an add-on map, and a loose .xml only
                            // as a Menyoo map. Neither falls back to another type.
                            var mapItem = await _mapService.ResolveModItemAsync(file);
                            if (mapItem != null) detectedItems.Add(mapItem);
                        }
                        else if (ext == ".xml")
                        {
                            var menyooItem = await _mapService.BuildMenyooItemAsync(file);
                            if (menyooItem != null) detectedItems.Add(menyooItem);
                        }
                        else if (ext == ".ymap" || ext == ".ytyp" || ext == ".ybn" || ext == ".ydr" || ext == ".ymf")
                        {
                            // A loose YMAP-family file is deferred instead of built on its own.
                            looseYmaps.Add(file);
                        }
                    }
                }

                // The combined YMAP item is appended after all per-file items. For example,
                // dropping b.ymap, a.zip and d.xml stages a.zip's item, then d.xml's, then the
                // b.ymap batch.
                if (looseYmaps.Count > 0)
                {
                    var ymapItem = await _mapService.BuildYmapItemAsync(looseYmaps);
                    if (ymapItem != null) detectedItems.Add(ymapItem);
                }

                foreach (var item in detectedItems)
                {
                    StagedMaps.Add(item);
                }

                // When _authService.IsOnline() is false, only the first detected map is kept and
                // the user is warned about the rest.
                if (!_authService.IsOnline() && StagedMaps.Count > 1)
                {
                    var firstMap = StagedMaps[0];
                    StagedMaps.Clear();
                    StagedMaps.Add(firstMap);
                    _logger.LogWarning($"[👑 ĐẶC QUYỀN VIP] Tài khoản FREE chỉ hỗ trợ mod 1 bản đồ mỗi lần. Chỉ giữ lại '{firstMap.Name}'. Vui lòng nâng cấp VIP để cài đặt không giới hạn!");
                }

                HasStagedMap = StagedMaps.Count > 0;
                IsMultipleStagedMaps = StagedMaps.Count > 1;

                // The unified path previews through ActiveReviewMap instead of a Staged* property,
                // and it never opens the batch modal by itself.
                ActiveReviewMap = StagedMaps.FirstOrDefault();
                OnPropertyChanged(nameof(BatchMapTotalFee));
                // StagedMapsCount and HasMultipleStagedMaps are not assigned here, so they are
                // raised explicitly along with the fee.
                OnPropertyChanged(nameof(StagedMapsCount));
                OnPropertyChanged(nameof(HasMultipleStagedMaps));

                if (HasStagedMap)
                {
                    _logger.LogSuccess($"🎉 [THÀNH CÔNG] ĐÃ TỰ ĐỘNG PHÂN LOẠI {StagedMaps.Count} BẢN ĐỒ:\n" +
                                 string.Join("\n", StagedMaps.Select(m => $"   • [{m.TypeDisplay}] {m.Name} -> {m.TargetDestination}")));
                }
                else
                {
                    _logger.LogWarning("[!] Không nhận diện được bản đồ nào hợp lệ (cần dlc.rpf cho Addon, .ymap cho Custom YMAP, hoặc .xml cho Menyoo).");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged instead of rethrown, so callers of this method see a completed
                // task.
                _logger.LogError($"Lỗi phân tích bản đồ: {ex.Message}", ex);
            }
            finally
            {
                IsScanning = false;
                IsScanningMap = false;
                ScanningStatus = string.Empty;
            }
        }

        /// <summary>
        /// The dialog offers one all-maps filter plus per-type filters. Every selection goes
        /// through the same auto-detection as a drop.
        /// </summary>
        [RelayCommand]
        public void BrowseUnifiedMapFiles()
        {
            var dialog = new FileDialogOpener
            {
                Title = "Chọn file bản đồ (dlc.rpf, .ymap, .xml hoặc file nén .zip/.rar/.7z)",
                Filter = "Tất Cả Bản Đồ (*.rpf;*.ymap;*.ytyp;*.ybn;*.ydr;*.xml;*.zip;*.rar;*.7z)|*.rpf;*.ymap;*.ytyp;*.ybn;*.ydr;*.xml;*.zip;*.rar;*.7z|Gói DLC Add-on (*.rpf;*.zip;*.rar)|*.rpf;*.zip;*.rar|Bản Đồ YMAP (*.ymap;*.ytyp;*.ybn)|*.ymap;*.ytyp;*.ybn|Menyoo Spooner XML (*.xml)|*.xml|Tất cả file (*.*)|*.*",
                Multiselect = true
            };

            if (dialog.ShowDialog() == true)
            {
                _ = ProcessMapDropAsync(dialog.GetFileNames());
            }
        }

        [RelayCommand]
        public void OpenBatchMapModal()
        {
            if (StagedMaps.Any())
            {
                IsBatchMapModalOpen = true;
            }
        }

        [RelayCommand]
        public void CloseBatchMapModal()
        {
            IsBatchMapModalOpen = false;
        }

        [RelayCommand]
        public void RemoveStagedMapItem(MapModItem item)
        {
            if (item == null) return;

            if (StagedMaps.Contains(item))
            {
                StagedMaps.Remove(item);
                HasStagedMap = StagedMaps.Count > 0;
                IsMultipleStagedMaps = StagedMaps.Count > 1;

                // Unlike the Menyoo and YMAP remove commands, the preview only moves when the
                // removed item was the one being reviewed.
                if (ActiveReviewMap == item)
                {
                    ActiveReviewMap = StagedMaps.FirstOrDefault();
                }

                OnPropertyChanged(nameof(BatchMapTotalFee));
                OnPropertyChanged(nameof(StagedMapsCount));
                OnPropertyChanged(nameof(HasMultipleStagedMaps));

                if (StagedMaps.Count == 0)
                {
                    IsBatchMapModalOpen = false;
                }
            }
        }

        [RelayCommand]
        public void CancelStagedMap()
        {
            // The cancel resets state and raises the same three notifications as the remove
            // command, so every bound count and fee refreshes.
            StagedMaps.Clear();
            ActiveReviewMap = null;
            HasStagedMap = false;
            IsMultipleStagedMaps = false;
            IsBatchMapModalOpen = false;
            OnPropertyChanged(nameof(BatchMapTotalFee));
            OnPropertyChanged(nameof(StagedMapsCount));
            OnPropertyChanged(nameof(HasMultipleStagedMaps));
        }

        #endregion

        #region Weapon Drag & Drop (3D MVVM Notifications)

        /// <summary>
        /// Hands the whole trimmed batch to _weaponService in a single call and stages everything
        /// it returns. No catch is present, so a service exception propagates after the finally
        /// block resets the scanning flags.
        /// </summary>
        public async Task ProcessWeaponDropAsync(string[] rawFiles)
        {
            if (rawFiles == null || rawFiles.Length == 0) return;

            var files = EnforceBatchLimit(rawFiles, "Vũ khí");

            IsScanning = true;
            IsScanningWeapon = true;
            ScanningStatus = "Đang quét và giải nén file Vũ Khí (.ydr, .ytd, .yft)...";

            try
            {
                StagedWeapons.Clear();

                // The item order from ImportWeaponModsAsync decides which weapon survives the
                // single-item limit below and which one becomes the preview.
                var items = await _weaponService.ImportWeaponModsAsync(files);
                foreach (var item in items)
                {
                    StagedWeapons.Add(item);
                }

                // FREE ACOUNT LIMIT: Force exactly 1 weapon per operation for non-VIP
                if (!_authService.IsOnline() && StagedWeapons.Count > 1)
                {
                    // When IsOnline() is false and several weapons were found, the collection is
                    // rebuilt holding only the first one.
                    var firstWeapon = StagedWeapons[0];
                    StagedWeapons.Clear();
                    StagedWeapons.Add(firstWeapon);
                    _logger.LogWarning($"[👑 ĐẶC QUYỀN VIP] Tài khoản FREE chỉ hỗ trợ mod 1 vũ khí mỗi lần. Chỉ giữ lại '{firstWeapon.Name}'. Vui lòng nâng cấp VIP để cài đặt không giới hạn!");
                }

                HasStagedWeapon = StagedWeapons.Count > 0;
                IsMultipleStagedWeapons = StagedWeapons.Count > 1;

                StagedWeapon = StagedWeapons.FirstOrDefault();
                OnPropertyChanged(nameof(BatchWeaponTotalFee));

                // As with Menyoo and YMAP, the batch modal opens automatically only for two or
                // more weapons.
                if (IsMultipleStagedWeapons)
                {
                    IsBatchWeaponModalOpen = true;
                }

                if (HasStagedWeapon)
                {
                    _logger.LogSuccess($"[✓] Đã nhận diện thành công {StagedWeapons.Count} vũ khí sẵn sàng cài đặt.");
                }
                else
                {
                    _logger.LogWarning("[!] Không nhận diện được file Vũ Khí (.ydr, .ytd, .yft).");
                }
            }
            finally
            {
                IsScanning = false;
                IsScanningWeapon = false;
                ScanningStatus = string.Empty;
            }
        }

        /// <summary>
        /// The weapon filter also accepts .meta and .xml files, so they can be passed through to
        /// the weapon service with the model files.
        /// </summary>
        [RelayCommand]
        public void BrowseWeaponFiles()
        {
            var dialog = new FileDialogOpener
            {
                Title = "Chọn các file model Vũ khí (.ydr, .ytd, .yft hoặc file nén .zip/.rar/.7z)",
                Filter = "File Model Vũ khí (*.ydr;*.ytd;*.yft;*.meta;*.xml;*.zip;*.rar;*.7z)|*.ydr;*.ytd;*.yft;*.meta;*.xml;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*",
                Multiselect = true
            };

            if (dialog.ShowDialog() == true)
            {
                _ = ProcessWeaponDropAsync(dialog.GetFileNames());
            }
        }

        [RelayCommand]
        public void OpenBatchWeaponModal()
        {
            if (StagedWeapons.Any())
            {
                IsBatchWeaponModalOpen = true;
            }
        }

        [RelayCommand]
        public void CloseBatchWeaponModal()
        {
            IsBatchWeaponModalOpen = false;
        }

        [RelayCommand]
        public void RemoveStagedWeaponItem(WeaponModItem item)
        {
            if (item == null) return;

            if (StagedWeapons.Contains(item))
            {
                // Recomputes the flags and the preview from the remaining items. The modal closes
                // when none are left.
                StagedWeapons.Remove(item);
                HasStagedWeapon = StagedWeapons.Count > 0;
                IsMultipleStagedWeapons = StagedWeapons.Count > 1;
                StagedWeapon = StagedWeapons.FirstOrDefault();
                OnPropertyChanged(nameof(BatchWeaponTotalFee));

                if (StagedWeapons.Count == 0)
                {
                    IsBatchWeaponModalOpen = false;
                }
            }
        }

        [RelayCommand]
        public void CancelStagedWeapon()
        {
            // Clears the collection, the preview, both flags and the modal together, so the UI is
            // not left with a partly cleared state.
            StagedWeapons.Clear();
            StagedWeapon = null;
            HasStagedWeapon = false;
            IsMultipleStagedWeapons = false;
            IsBatchWeaponModalOpen = false;
            OnPropertyChanged(nameof(BatchWeaponTotalFee));
        }

        #endregion

        #region Script Mods (MVVM 3D Drag & Drop)

        /// <summary>
        /// Replaces FilteredInstalledScripts with a new collection each time instead of editing the
        /// existing one, so bindings see the whole list swapped at once.
        /// </summary>
        private void ApplyScriptFilter()
        {
            // A null, empty or whitespace-only filter shows every installed script.
            if (string.IsNullOrWhiteSpace(ScriptSearchFilter))
            {
                FilteredInstalledScripts = new System.Collections.ObjectModel.ObservableCollection<ModHistoryItem>(InstalledScripts);
            }
            else
            {
                // Trimming lets a filter such as "  abc " match a script named "ABCD". The match
                // is a case-insensitive substring test on ModName or Author.
                var filter = ScriptSearchFilter.Trim();
                // Null or empty names and authors are skipped before Contains, so such entries can
                // only match through their other field.
                var filtered = InstalledScripts.Where(s =>
                    (!string.IsNullOrEmpty(s.ModName) && s.ModName.Contains(filter, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(s.Author) && s.Author.Contains(filter, StringComparison.OrdinalIgnoreCase))).ToList();

                FilteredInstalledScripts = new System.Collections.ObjectModel.ObservableCollection<ModHistoryItem>(filtered);
            }
        }

        #endregion
    }
}
