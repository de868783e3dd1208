/*
 * Backs the installed-mods history screen. It merges the history store's records with mods found
 * on disk and in JSON files beside the application, filters that list by category and search text,
 * and drives per-mod uninstall and a three-step full reset. RefreshHistoryAsync rebuilds
 * HistoryItems from scratch and ends by calling ApplyFilter, so the bound FilteredHistoryItems is
 * always derived from HistoryItems. Uninstall and reset both call RefreshHistoryAsync after
 * success. Each of the three long commands sets IsBusy and StatusMessage and clears them in a
 * finally block. The refresh, uninstall and reset commands return without work when the locator
 * has no SelectedInstall.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace GTA5ModInstaller.ViewModels
{
    public partial class HistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the install history and performs uninstall and reset; each call passes the
        /// selected install's game path.
        /// </summary>
        private readonly IModHistoryStore _historyService;
        /// <summary>
        /// Read through SelectedInstall each time a command runs, not captured once in the
        /// constructor.
        /// </summary>
        private readonly IGameLocator _gameDetectionService;
        private readonly ILogger _logger;
        /// <summary>
        /// Only its IsOnline result is used, and it gates both opening and running the reset.
        /// </summary>
        private readonly IAuthService _authService;

        /// <summary>
        /// Only stores the dependencies; nothing is loaded until RefreshHistoryAsync runs.
        /// </summary>
        public HistoryViewModel(
            IModHistoryStore historyService,
            IGameLocator gameDetectionService,
            ILogger logger,
            IAuthService authService)
        {
            _historyService = historyService;
            _gameDetectionService = gameDetectionService;
            _logger = logger;
            _authService = authService;
        }

        // ═══════════════════════════════════════════════════════════════════════════════
        // OBSERVABLE PROPERTIES
        // ═══════════════════════════════════════════════════════════════════════════════

        [ObservableProperty]
        private ObservableCollection<ModHistoryItem> _historyItems = new();

        /// <summary>
        /// The visible subset of HistoryItems, narrowed by category and search. ApplyFilter
        /// rebuilds it in place, so the instance never changes and bound lists receive Clear and
        /// Add notifications.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ModHistoryItem> _filteredHistoryItems = new();

        /// <summary>
        /// The row picked in the list; the uninstall command falls back to it when it gets no item.
        /// </summary>
        [ObservableProperty]
        private ModHistoryItem? _selectedItem;

        /// <summary>
        /// The mod shown in the detail panel; null hides the panel, which IsInspectingMod reports.
        /// </summary>
        [ObservableProperty]
        private ModHistoryItem? _inspectedMod;

        /// <summary>
        /// Counts every entry in HistoryItems, including those found on disk or in JSON files, not
        /// only the filtered ones.
        /// </summary>
        [ObservableProperty]
        private int _totalModsCount;

        /// <summary>
        /// Sum of InstalledFiles counts over all entries; an entry whose list is null counts as
        /// zero.
        /// </summary>
        [ObservableProperty]
        private int _totalFilesCount;

        /// <summary>
        /// Readable size of the game's mods folder, set near the end of each refresh.
        /// </summary>
        [ObservableProperty]
        private string _modsFolderSizeDisplay = "0 MB";

        [ObservableProperty]
        private string _searchFilter = string.Empty;

        /// <summary>
        /// Category key matched in ApplyFilter; any value other than OIV, ADDON, REPLACE or SCRIPT,
        /// including ALL, lets every type through.
        /// </summary>
        [ObservableProperty]
        private string _selectedCategoryFilter = "ALL"; // ALL, OIV, REPLACE, ADDON, SCRIPT

        [ObservableProperty]
        private bool _isResetModalOpen;

        /// <summary>
        /// Only GoToResetStep2 and ConfirmAndExecuteResetAsync move it forward; a failed reset
        /// drops it back to 2 so the typed confirmation can be retried.
        /// </summary>
        [ObservableProperty]
        private int _resetStep = 1; // Step 1: Warning, Step 2: Typed confirmation, Step 3: Running

        [ObservableProperty]
        private string _resetConfirmText = string.Empty;

        /// <summary>
        /// Second condition of CanExecuteReset next to the typed word; it is cleared whenever the
        /// modal opens or closes.
        /// </summary>
        [ObservableProperty]
        private bool _isResetAcknowledged;

        public bool IsInspectingMod => InspectedMod != null;
        /// <summary>
        /// Reads the filtered list, so it is false when a search hides everything even though mods
        /// exist. ApplyFilter raises its change itself because the collection instance never
        /// changes.
        /// </summary>
        public bool HasMods => FilteredHistoryItems.Count > 0;
        /// <summary>
        /// Example: typing ' RESET ' passes after Trim, while 'reset' fails because the comparison
        /// is ordinal and case-sensitive; a null text trims to null and also fails.
        /// </summary>
        public bool CanExecuteReset => IsResetAcknowledged && string.Equals(ResetConfirmText?.Trim(), "RESET", StringComparison.Ordinal);

        /// <summary>
        /// These generated change hooks keep the computed properties notified and re-run the filter
        /// whenever the search text or the category changes.
        /// </summary>
        partial void OnInspectedModChanged(ModHistoryItem? value) => OnPropertyChanged(nameof(IsInspectingMod));
        partial void OnSearchFilterChanged(string value) => ApplyFilter();
        partial void OnSelectedCategoryFilterChanged(string value) => ApplyFilter();
        partial void OnResetConfirmTextChanged(string value) => OnPropertyChanged(nameof(CanExecuteReset));
        partial void OnIsResetAcknowledgedChanged(bool value) => OnPropertyChanged(nameof(CanExecuteReset));

        // ═══════════════════════════════════════════════════════════════════════════════
        // COMMANDS
        // ═══════════════════════════════════════════════════════════════════════════════

        [RelayCommand]
        public async Task RefreshHistoryAsync()
        {
            // With no selected install there is nothing to read, so it returns before touching
            // IsBusy.
            var game = _gameDetectionService.SelectedInstall;
            if (game == null) return;

            IsBusy = true;
            StatusMessage = "Đang nạp danh sách mod...";

            try
            {
                // HistoryItems is cleared only after this load returns, so a failing load leaves
                // the previous list in place.
                var items = await _historyService.LoadHistoryAsync(game.GamePath);
                
                HistoryItems.Clear();
                // Names already accounted for, compared case-insensitively: each history entry's
                // mod name plus the bare file name of every installed file. Each scan below skips
                // anything found here and adds its own names, so a mod known to several sources is
                // listed once.
                var registeredNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in items)
                {
                    HistoryItems.Add(item);
                    registeredNames.Add(item.ModName);
                    if (item.InstalledFiles != null)
                    {
                        foreach (var path in item.InstalledFiles)
                        {
                            var fn = Path.GetFileName(path);
                            if (!string.IsNullOrEmpty(fn)) registeredNames.Add(fn);
                        }
                    }
                }

                // Tìm kiếm các DLC Pack vật lý tồn tại trong thư mục Mods nhưng không có trong history
                var dlcDir = Path.Combine(game.GamePath, "mods", "update", "x64", "dlcpacks");
                // Each folder under the DLC packs directory that no entry claims becomes a
                // synthetic AddonDlc entry whose Id carries a dlc_ prefix.
                if (Directory.Exists(dlcDir))
                {
                    try
                    {
                        // A failure anywhere in this loop ends the folder scan, but entries
                        // already added stay and the refresh moves on to the scripts folder.
                        foreach (var dir in Directory.GetDirectories(dlcDir))
                        {
                            var dirName = Path.GetFileName(dir);
                            if (!registeredNames.Contains(dirName))
                            {
                                var dirInfo = new DirectoryInfo(dir);
                                // Paths are stored relative to the game root. An empty folder
                                // falls back to the folder's own path, so the entry still lists
                                // one path.
                                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                                var relativeFiles = files.Select(f => Path.GetRelativePath(game.GamePath, f)).ToList();
                                
                                var syntheticItem = new ModHistoryItem
                                {
                                    Id = "dlc_" + dirName,
                                    ModName = dirName,
                                    ModType = ModType.AddonDlc,
                                    Author = "DLC Package",
                                    InstalledAt = dirInfo.CreationTimeUtc,
                                    InstalledFiles = relativeFiles.Count > 0
                                        ? relativeFiles
                                        : new List<string> { Path.Combine("mods", "update", "x64", "dlcpacks", dirName) },
                                    XmlModifications = new List<XmlModificationEntry>
                                    {
                                        new XmlModificationEntry
                                        {
                                            // The entry records the dlclist line such a pack
                                            // needs, built from the folder name: a folder mycar
                                            // gives <Item>dlcpacks:/mycar/</Item>.
                                            InternalPath = "dlclist.xml",
                                            AddedLine = $"<Item>dlcpacks:/{dirName}/</Item>"
                                        }
                                    }
                                };
                                HistoryItems.Add(syntheticItem);
                                registeredNames.Add(dirName);
                            }
                        }
                    }
                    catch { }
                }

                // Tìm kiếm các Script files tồn tại trong thư mục scripts nhưng không có trong history
                var scriptsDir = Path.Combine(game.GamePath, "scripts");
                // Only top-level .dll and .cs files in scripts are considered; subfolders are not
                // scanned.
                if (Directory.Exists(scriptsDir))
                {
                    try
                    {
                        var files = Directory.GetFiles(scriptsDir, "*.*", SearchOption.TopDirectoryOnly)
                            .Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase));
                        foreach (var file in files)
                        {
                            var fileName = Path.GetFileName(file);
                            // Matching by bare file name works because the history pass registered
                            // the file names of installed files.
                            if (!registeredNames.Contains(fileName))
                            {
                                var fileInfo = new FileInfo(file);
                                var syntheticItem = new ModHistoryItem
                                {
                                    Id = "script_" + fileName,
                                    ModName = fileName,
                                    ModType = ModType.Script,
                                    Author = "Script Community",
                                    InstalledAt = fileInfo.CreationTimeUtc,
                                    InstalledFiles = new List<string> { Path.GetRelativePath(game.GamePath, file) }
                                };
                                HistoryItems.Add(syntheticItem);
                                registeredNames.Add(fileName);
                            }
                        }
                    }
                    catch { }
                }

                // Tìm kiếm an toàn trong file data JSON của Vehicle Mods, Map/Tile Mods và Ped Mods
                var baseDir = AppDomain.CurrentDomain.BaseDirectory;

                // 1. Phục hồi Vehicle Mods
                try
                {
                    // The four JSON lists are read from the application's own folder, not the game
                    // folder. Each is wrapped separately, so a missing or unreadable file skips
                    // only that category.
                    var vehiclePath = Path.Combine(baseDir, "installed_vehicles.json");
                    if (File.Exists(vehiclePath))
                    {
                        var vehJson = File.ReadAllText(vehiclePath, System.Text.Encoding.UTF8);
                        var vehicles = Newtonsoft.Json.JsonConvert.DeserializeObject<List<VehicleModItem>>(vehJson);
                        if (vehicles != null)
                        {
                            foreach (var veh in vehicles)
                            {
                                // A vehicle is skipped if either its display name or its spawn
                                // name is already registered; a spawn name can match a DLC folder
                                // registered by the folder scan.
                                if (registeredNames.Contains(veh.Name)) continue;
                                if (!string.IsNullOrEmpty(veh.SpawnName) && registeredNames.Contains(veh.SpawnName)) continue;

                                // Add-on vehicles become AddonDlc and others become Replace. An
                                // add-on with spawn name myveh gets one path,
                                // mods/update/x64/dlcpacks/myveh, plus a dlclist line, and an
                                // add-on without a spawn name gets no paths. A replacement uses
                                // its FilePaths, or an empty list when that is null.
                                bool isAddon = veh.InstallMode == VehicleInstallMode.Addon;
                                bool hasPack = isAddon && !string.IsNullOrEmpty(veh.SpawnName);
                                // InstalledAt is set to the current time for these entries, so it
                                // changes on every refresh.
                                var syntheticVeh = new ModHistoryItem
                                {
                                    Id = veh.Id,
                                    ModName = veh.Name,
                                    ModType = isAddon ? ModType.AddonDlc : ModType.Replace,
                                    Author = "Vehicle Mod",
                                    InstalledAt = DateTime.UtcNow,
                                    InstalledFiles = isAddon
                                        ? (hasPack ? new List<string> { Path.Combine("mods", "update", "x64", "dlcpacks", veh.SpawnName) } : new List<string>())
                                        : veh.FilePaths ?? new List<string>(),
                                    XmlModifications = hasPack
                                        ? new List<XmlModificationEntry>
                                        {
                                            new XmlModificationEntry
                                            {
                                                InternalPath = "dlclist.xml",
                                                AddedLine = $"<Item>dlcpacks:/{veh.SpawnName}/</Item>"
                                            }
                                        }
                                        : new List<XmlModificationEntry>()
                                };
                                HistoryItems.Add(syntheticVeh);
                                registeredNames.Add(veh.Name);
                                // Both names are registered so later sources cannot list the same
                                // vehicle again.
                                if (!string.IsNullOrEmpty(veh.SpawnName)) registeredNames.Add(veh.SpawnName);
                            }
                        }
                    }
                }
                catch { }

                // 2. Phục hồi Map/Tile Mods
                try
                {
                    var mapPath = Path.Combine(baseDir, "installed_maps.json");
                    if (File.Exists(mapPath))
                    {
                        var mapJson = File.ReadAllText(mapPath, System.Text.Encoding.UTF8);
                        var maps = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MapModItem>>(mapJson);
                        if (maps != null)
                        {
                            foreach (var map in maps)
                            {
                                if (registeredNames.Contains(map.Name)) continue;
                                if (!string.IsNullOrEmpty(map.FolderName) && registeredNames.Contains(map.FolderName)) continue;

                                // Map type picks the entry type: AddonDlc stays AddonDlc, Ymap
                                // becomes Replace, and any other type is listed as Script. Only
                                // add-on maps with a folder name get a pack path and a dlclist
                                // line; all others list no files.
                                bool isAddon = map.MapType == MapType.AddonDlc;
                                bool isYmap = map.MapType == MapType.Ymap;
                                bool hasPack = isAddon && !string.IsNullOrEmpty(map.FolderName);
                                var syntheticMap = new ModHistoryItem
                                {
                                    Id = map.Id,
                                    ModName = map.Name,
                                    ModType = isAddon ? ModType.AddonDlc : (isYmap ? ModType.Replace : ModType.Script),
                                    Author = "Map Community",
                                    InstalledAt = map.InstalledAt,
                                    InstalledFiles = hasPack
                                        ? new List<string> { Path.Combine("mods", "update", "x64", "dlcpacks", map.FolderName) }
                                        : new List<string>(),
                                    XmlModifications = hasPack
                                        ? new List<XmlModificationEntry>
                                        {
                                            new XmlModificationEntry
                                            {
                                                InternalPath = "dlclist.xml",
                                                AddedLine = $"<Item>dlcpacks:/{map.FolderName}/</Item>"
                                            }
                                        }
                                        : new List<XmlModificationEntry>()
                                };
                                HistoryItems.Add(syntheticMap);
                                registeredNames.Add(map.Name);
                                if (!string.IsNullOrEmpty(map.FolderName)) registeredNames.Add(map.FolderName);
                            }
                        }
                    }
                }
                catch { }

                // 3. Phục hồi Ped Mods
                try
                {
                    var pedPath = Path.Combine(baseDir, "installed_peds.json");
                    if (File.Exists(pedPath))
                    {
                        var pedJson = File.ReadAllText(pedPath, System.Text.Encoding.UTF8);
                        var peds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PedModItem>>(pedJson);
                        if (peds != null)
                        {
                            foreach (var ped in peds)
                            {
                                // Peds are matched on name alone and always listed as Replace,
                                // with the current time as their install date.
                                if (registeredNames.Contains(ped.Name)) continue;
                                var syntheticPed = new ModHistoryItem
                                {
                                    Id = ped.Id,
                                    ModName = ped.Name,
                                    ModType = ModType.Replace,
                                    Author = "Ped Community",
                                    InstalledAt = DateTime.UtcNow,
                                    InstalledFiles = ped.FilePaths ?? new List<string>()
                                };
                                HistoryItems.Add(syntheticPed);
                                registeredNames.Add(ped.Name);
                            }
                        }
                    }
                }
                catch { }

                // 4. Phục hồi Script Mods
                try
                {
                    var scriptJsonPath = Path.Combine(baseDir, "installed_scripts.json");
                    if (File.Exists(scriptJsonPath))
                    {
                        var scriptJson = File.ReadAllText(scriptJsonPath, System.Text.Encoding.UTF8);
                        var scripts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ScriptModItem>>(scriptJson);
                        if (scripts != null)
                        {
                            foreach (var scr in scripts)
                            {
                                // Script records keep their own install date. One whose name
                                // equals a file found by the scripts folder scan is skipped,
                                // because that scan registered file names.
                                if (registeredNames.Contains(scr.Name)) continue;
                                var syntheticScr = new ModHistoryItem
                                {
                                    Id = scr.Id,
                                    ModName = scr.Name,
                                    ModType = ModType.Script,
                                    Author = "Script Community",
                                    InstalledAt = scr.InstalledDate,
                                    InstalledFiles = scr.FilePaths ?? new List<string>()
                                };
                                HistoryItems.Add(syntheticScr);
                                registeredNames.Add(scr.Name);
                            }
                        }
                    }
                }
                catch { }

                // Counts are taken after every source is merged, so they include the synthetic
                // entries.
                TotalModsCount = HistoryItems.Count;
                TotalFilesCount = HistoryItems.Sum(x => x.InstalledFiles?.Count ?? 0);

                var modsDir = Path.Combine(game.GamePath, "mods");
                if (Directory.Exists(modsDir))
                {
                    // Summing every file length under mods runs on a thread-pool thread so a large
                    // folder does not block the caller. Any read failure replaces the size with a
                    // fixed status text.
                    await Task.Run(() =>
                    {
                        try
                        {
                            var dirSize = Directory.GetFiles(modsDir, "*", SearchOption.AllDirectories)
                                .Sum(f => new FileInfo(f).Length);
                            ModsFolderSizeDisplay = FormatBytes(dirSize);
                        }
                        catch
                        {
                            ModsFolderSizeDisplay = "Đang dùng";
                        }
                    });
                }
                else
                {
                    // A missing mods folder is shown as an unmodified game.
                    ModsFolderSizeDisplay = "0 MB (Bản gốc)";
                }

                // The filter runs last so the visible list reflects the rebuilt HistoryItems.
                ApplyFilter();
            }
            catch (Exception ex)
            {
                // Exceptions that escape the steps above are logged and not rethrown, and the
                // finally still clears the busy state.
                _logger.LogError($"Lỗi khi tải lịch sử: {ex.Message}", ex);
            }
            finally
            {
                IsBusy = false;
                StatusMessage = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds FilteredHistoryItems from HistoryItems in their order. An entry is kept only if
        /// it passes the category key and, when the search text is not blank, contains that text
        /// case-insensitively in its name, author or type badge text. Example: with category ADDON
        /// and search 'car', an AddonDlc named Supercar is kept and a Replace entry with the same
        /// name is dropped.
        /// </summary>
        private void ApplyFilter()
        {
            FilteredHistoryItems.Clear();

            var query = SearchFilter;
            var category = SelectedCategoryFilter;

            foreach (var item in HistoryItems)
            {
                bool matchesCategory = category switch
                {
                    "OIV" => item.ModType == ModType.OivPackage,
                    "ADDON" => item.ModType == ModType.AddonDlc,
                    "REPLACE" => item.ModType == ModType.Replace,
                    "SCRIPT" => item.ModType == ModType.Script,
                    _ => true
                };

                if (!matchesCategory) continue;

                // Blank or whitespace-only search text applies no text filter.
                if (!string.IsNullOrWhiteSpace(query))
                {
                    bool matchesQuery = item.ModName.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                        item.Author.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                        item.TypeBadgeText.Contains(query, StringComparison.OrdinalIgnoreCase);
                    if (!matchesQuery) continue;
                }

                FilteredHistoryItems.Add(item);
            }

            OnPropertyChanged(nameof(HasMods));
        }

        /// <summary>
        /// Takes the key from the command parameter; the property's change hook re-runs the filter.
        /// </summary>
        [RelayCommand]
        public void SetCategoryFilter(string category)
        {
            SelectedCategoryFilter = category;
        }

        [RelayCommand]
        public void InspectMod(ModHistoryItem item)
        {
            // Setting this shows the detail panel through IsInspectingMod.
            InspectedMod = item;
        }

        [RelayCommand]
        public void CloseInspectMod()
        {
            InspectedMod = null;
        }

        [RelayCommand]
        public async Task UninstallModItemAsync(ModHistoryItem item)
        {
            // An explicit item wins over the selected row; with neither, the call returns without
            // work.
            var modToUninstall = item ?? SelectedItem;
            var game = _gameDetectionService.SelectedInstall;
            if (game == null || modToUninstall == null) return;

            IsBusy = true;
            StatusMessage = $"Đang gỡ bỏ '{modToUninstall.ModName}'...";

            try
            {
                // The store receives both the Id and the full entry, including the file and
                // dlclist data of synthetic entries built during refresh.
                var success = await _historyService.UninstallModAsync(game.GamePath, modToUninstall.Id, modToUninstall);
                if (success)
                {
                    _logger.LogInfo($"[✓] Đã gỡ bỏ sạch sẽ toàn bộ file của mod '{modToUninstall.ModName}'!");
                    // The detail panel closes only when it shows the mod that was just removed.
                    if (InspectedMod?.Id == modToUninstall.Id)
                    {
                        InspectedMod = null;
                    }
                    // The refresh sets and clears IsBusy itself, so the busy state is already off
                    // when it returns, before the finally below.
                    await RefreshHistoryAsync();
                }
                else
                {
                    _logger.LogError($"[!] Không thể gỡ bỏ mod '{modToUninstall.ModName}'. Vui lòng kiểm tra log.", null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi khi gỡ mod: {ex.Message}", ex);
            }
            finally
            {
                IsBusy = false;
                StatusMessage = string.Empty;
            }
        }

        [RelayCommand]
        public async Task UninstallSelectedModAsync()
        {
            // A null selection passes through and ends in the early return there, because the
            // fallback is the same SelectedItem.
            await UninstallModItemAsync(SelectedItem!);
        }

        [RelayCommand]
        public void OpenResetModal()
        {
            // When IsOnline is false the modal does not open. A prompt instead offers to open the
            // upgrade page in the default browser, and any failure to launch it is ignored.
            if (!_authService.IsOnline())
            {
                var result = MessageDialog.Show(
                    "👑 ĐẶC QUYỀN DÀNH RIÊNG CHO GÓI VIP GAMER & STUDIO!\n\n" +
                    "Tính năng [KHÔI PHỤC BẢN GỐC (CLEAN VANILLA 1-CLICK)] tự động cách ly toàn bộ file mod, dọn dẹp thư mục và phục hồi game nguyên bản 100% sạch sẽ mà không phải tải lại 100GB game.\n\nBạn có muốn mở trang đăng ký nâng cấp gói VIP Gamer (499.000đ vĩnh viễn) ngay bây giờ không?",
                    "👑 Đặc Quyền VIP Gamer & Studio",
                    MessageButtons.YesNo,
                    MessageIcon.Information);

                if (result == MessageResult.Yes)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = "https://vip-store.example/p/checkout.html", UseShellExecute = true });
                    }
                    catch { }
                }
                return;
            }

            // Every modal field is reset before opening, so a previous attempt's step or typed
            // text does not carry over.
            ResetStep = 1;
            ResetConfirmText = string.Empty;
            IsResetAcknowledged = false;
            IsResetModalOpen = true;
        }

        [RelayCommand]
        public void CloseResetModal()
        {
            // Leaves the fields as OpenResetModal sets them, apart from the open flag; it also
            // runs after a successful reset.
            IsResetModalOpen = false;
            ResetStep = 1;
            ResetConfirmText = string.Empty;
            IsResetAcknowledged = false;
        }

        [RelayCommand]
        public void GoToResetStep2()
        {
            // Moving between steps leaves the typed text and the acknowledgement untouched.
            ResetStep = 2;
        }

        [RelayCommand]
        public void GoToResetStep1()
        {
            ResetStep = 1;
        }

        [RelayCommand]
        public async Task ConfirmAndExecuteResetAsync()
        {
            // The guards repeat the modal's conditions at run time: the typed RESET check, a
            // selected install, and IsOnline again.
            if (!CanExecuteReset) return;

            var game = _gameDetectionService.SelectedInstall;
            if (game == null) return;

            if (!_authService.IsOnline())
            {
                MessageDialog.Show(
                    "Tính năng Khôi phục Game Bản Gốc là đặc quyền của gói VIP Gamer & Studio!",
                    "Đặc Quyền VIP",
                    MessageButtons.OK,
                    MessageIcon.Warning);
                return;
            }

            // Step 3 marks the run as in progress before the awaited store call.
            ResetStep = 3;
            IsBusy = true;
            StatusMessage = "Đang dọn dẹp và khôi phục Game bản gốc...";

            try
            {
                // The whole reset is delegated to the store's BackupDirectoryAsync. On success the
                // modal closes and the list is reloaded from what remains.
                var success = await _historyService.BackupDirectoryAsync(game.GamePath);
                if (success)
                {
                    _logger.LogInfo("Game đã được khôi phục về trạng thái Bản gốc (Vanilla) nguyên bản!");
                    CloseResetModal();
                    await RefreshHistoryAsync(); // Refresh to empty list
                }
                else
                {
                    _logger.LogError("Có lỗi xảy ra trong quá trình khôi phục Game bản gốc!", null);
                    ResetStep = 2; // Back to step 2 on error
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi khôi phục: {ex.Message}", ex);
                // Exceptions take the same path as a false result: back to step 2 with the typed
                // text kept, so CanExecuteReset stays true for a retry.
                ResetStep = 2;
            }
            finally
            {
                IsBusy = false;
                StatusMessage = string.Empty;
            }
        }

        /// <summary>
        /// Divides by 1024 while the rounded quotient is at least 1 and a larger unit exists, then
        /// prints one decimal place. Example: 1536 gives 1.5 KB. 600 gives 0.6 KB because 600/1024
        /// ≈ 0.59 rounds to 1. 512 stays 512.0 B because 0.5 rounds to the even value 0. TB is the
        /// largest unit, so bigger sizes show as many TB.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            decimal dblBytes = bytes;
            while (Math.Round(dblBytes / 1024) >= 1 && i < suffix.Length - 1)
            {
                dblBytes /= 1024;
                i++;
            }
            // The n1 format uses the current culture, so the grouping and decimal marks vary by
            // locale.
            return $"{dblBytes:n1} {suffix[i]}";
        }
    }
}
