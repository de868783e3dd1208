/*
 * Backs a screen that loads a gameconfig XML from one of three sources (a bundled version list,
 * the installed game's own archive, or a user-picked file that may hold several variants), shows
 * its vehicle, pedestrian and memory numbers as editable fields with matching presets, and writes
 * the edited result into the game or out to a file. Every load path ends in LoadXmlIntoFields,
 * which caches the raw XML in _activeRawXml and fills the numeric fields. Install and export then
 * serialize the current field values over that cached XML through the gameconfig service. Preset
 * strings and numeric fields are kept in step by paired change hooks that share the
 * _isInternalPresetUpdating guard. The async load and install operations set IsBusy and
 * BusyStatusText and clear them in finally blocks, and outcomes are reported through overlay
 * dialogs and the logger.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using App.Notifications;
using Bindings;

namespace GTA5ModInstaller.ViewModels
{
    /// <summary>
    /// ViewModel phân tích & chỉnh sửa cấu hình gameconfig.xml bản quyền Nexus ModMaster.
    /// </summary>
    public partial class GameconfigViewModel : BaseViewModel
    {
        private readonly IGameconfigService _gameconfigService;
        /// <summary>
        /// Supplies SelectedInstall, which is read fresh at the start of each operation rather than
        /// cached, so a game folder chosen after construction is picked up by the next command.
        /// </summary>
        private readonly IGameLocator _gameDetectionService;
        /// <summary>
        /// Gates installs: CanUseFeature(1) is checked before any work, and CheckFeatureAccess(1,
        /// ...) is called only after a successful write.
        /// </summary>
        private readonly IAuthService _authService;
        private readonly ILogger _logger;
        private readonly OverlayDialogService _overlayDialogService;

        /// <summary>
        /// Set to true only after InstallToGameAsync writes successfully; nothing in this class
        /// sets it back to false.
        /// </summary>
        [ObservableProperty] private bool _isModdedConfigInstalled;

        // ===== PHIÊN BẢN BUILD GTA V TÍCH HỢP (BUILT-IN GAMECONFIG VERSIONS) =====
        [ObservableProperty] private ObservableCollection<BuiltinGameconfigItem> _builtinConfigs = new();
        /// <summary>
        /// Assigning this runs OnSelectedBuiltinConfigChanged, which starts a load of the chosen
        /// version unless IsBusy is already true.
        /// </summary>
        [ObservableProperty] private BuiltinGameconfigItem? _selectedBuiltinConfig;

        // ===== TRẠNG THÁI & BIẾN THỂ (STATE & VARIANTS) =====
        [ObservableProperty] private string _gameStatusText = "Chưa phát hiện game";
        /// <summary>
        /// Shown as "N/A" when no game is selected; otherwise built from the install's build number
        /// and product version.
        /// </summary>
        [ObservableProperty] private string _detectedBuildText = "Chưa xác định";
        [ObservableProperty] private string _currentConfigName = "Chưa nạp cấu hình";
        [ObservableProperty] private string _loadedSourceBadge = "Kho tích hợp";
        [ObservableProperty] private string _loadedFileDetails = "Chưa nạp file";
        /// <summary>
        /// Stays empty until LoadBuiltinVersionsList finds at least one bundled version, and is
        /// left unchanged when the list comes back empty.
        /// </summary>
        [ObservableProperty] private string _recommendationNoticeText = string.Empty;
        /// <summary>
        /// Filled by ProcessFileDropAsync from the service's variant list; cleared and refilled on
        /// each successful file load, so variants from an earlier file never mix with the new ones.
        /// </summary>
        [ObservableProperty] private ObservableCollection<GameconfigVariant> _foundVariants = new();
        /// <summary>
        /// Assigning a variant with non-blank XmlContent loads that XML into the editable fields
        /// through OnSelectedVariantChanged.
        /// </summary>
        [ObservableProperty] private GameconfigVariant? _selectedVariant;
        /// <summary>
        /// True only when the loaded file produced two or more variants, so a variant chooser is
        /// only needed then.
        /// </summary>
        [ObservableProperty] private bool _hasMultipleVariants;
        /// <summary>
        /// Besides driving the busy overlay, this flag stops OnSelectedBuiltinConfigChanged from
        /// starting a second load while another load or install is running.
        /// </summary>
        [ObservableProperty] private bool _isBusy;
        [ObservableProperty] private string _busyStatusText = string.Empty;
        [ObservableProperty] private bool _hasLoadedFile;
        [ObservableProperty] private string _loadedFileName = string.Empty;

        /// <summary>
        /// Re-entrancy guard shared by every preset/count hook pair, LoadXmlIntoFields and
        /// ResetToStock. While it is true, a write made by one hook does not trigger the opposite
        /// hook. For example, choosing a traffic preset sets VehiclesCount, and
        /// OnVehiclesCountChanged returns at once instead of reselecting the preset.
        /// </summary>
        private bool _isInternalPresetUpdating;
        /// <summary>
        /// Order matters: other methods select entries by index (0 = 1.0x, 1 = 0.5x, 2 = 0x, 3 =
        /// 1.5x, 4 = 2.0x, 5 = 3.0x, 6 = the manual-entry item). Entries are also matched by their
        /// leading text through StartsWith, so reordering entries or changing their prefixes breaks
        /// both mappings.
        /// </summary>
        public ObservableCollection<string> TrafficPresets { get; } = new()
        {
            "1.0x (Chuẩn GTA V - Khuyên dùng)",
            "0.5x (Xe thưa / Giảm lag máy yếu)",
            "0x (Không có xe / No Traffic)",
            "1.5x (Xe đông vừa / Nhộn nhịp)",
            "2.0x (Xe rất đông / Cao điểm)",
            "3.0x (Tắc đường / Thử thách)",
            "Tùy chỉnh (Nhập số tay)"
        };

        /// <summary>
        /// Indexed the same way as TrafficPresets but with one fewer entry: 0 = 1.0x, 1 = 0.5x, 2 =
        /// 0x, 3 = 1.5x, 4 = 2.0x, and 5 is the manual-entry item.
        /// </summary>
        public ObservableCollection<string> PedPresets { get; } = new()
        {
            "1.0x (Chuẩn GTA V - Khuyên dùng)",
            "0.5x (Người thưa / Tăng FPS)",
            "0x (Không có người / No Peds)",
            "1.5x (Người đông vừa / Tấp nập)",
            "2.0x (Người rất đông / Lễ hội)",
            "Tùy chỉnh (Nhập số tay)"
        };

        /// <summary>
        /// Index 0 is the 4000-handling tier, 1 the 2000 tier, 2 the 8000 tier, 3 the 12000 tier
        /// and 4 the manual-entry item. OnSelectedAddonMemoryPresetChanged matches on each entry's
        /// first word, and LoadXmlIntoFields picks entries by index.
        /// </summary>
        public ObservableCollection<string> AddonMemoryPresets { get; } = new()
        {
            "Mở rộng (~150 xe Add-on - Khuyên dùng chuẩn)",
            "Tiêu chuẩn (~50 xe Add-on - Bản nhẹ)",
            "Khổng lồ (~300+ xe Add-on - Dành cho Garage VIP)",
            "Cực đại (~500+ xe Add-on - Unlimited Mod)",
            "Tùy chỉnh (Nhập số tay)"
        };

        /// <summary>
        /// Initial preset and count agree: TrafficPresets[0] corresponds to 240 vehicles in both
        /// hooks.
        /// </summary>
        [ObservableProperty] private string _selectedTrafficPreset = "1.0x (Chuẩn GTA V - Khuyên dùng)";
        [ObservableProperty] private int _vehiclesCount = 240;

        /// <summary>
        /// PedPresets[0] corresponds to 140 pedestrians, matching the initial PedsCount below.
        /// </summary>
        [ObservableProperty] private string _selectedPedPreset = "1.0x (Chuẩn GTA V - Khuyên dùng)";
        [ObservableProperty] private int _pedsCount = 140;

        /// <summary>
        /// These five starting values equal the tier that AddonMemoryPresets[0] applies
        /// (4000/4000/4096/4000/2000), and ResetToStock restores the same numbers.
        /// </summary>
        [ObservableProperty] private string _selectedAddonMemoryPreset = "Mở rộng (~150 xe Add-on - Khuyên dùng chuẩn)";
        [ObservableProperty] private int _handlingData = 4000;
        [ObservableProperty] private int _cHandlingDataStore = 4000;
        [ObservableProperty] private int _vehicleStreamRenderGfx = 4096;
        [ObservableProperty] private int _cVehicleModelInfoStore = 4000;
        [ObservableProperty] private int _dlcVehicles = 2000;

        // XML text nạp sẵn trong bộ nhớ đệm
        private string _activeRawXml = string.Empty;

        /// <summary>
        /// Only stores dependencies. InitializeAsync must be called afterwards to fill the bundled
        /// version list and load the recommended config.
        /// </summary>
        public GameconfigViewModel(IGameconfigService gameconfigService, IGameLocator gameDetectionService, IAuthService authService, ILogger logger, OverlayDialogService overlayDialogService)
        {
            _gameconfigService = gameconfigService;
            _gameDetectionService = gameDetectionService;
            _authService = authService;
            _logger = logger;
            _overlayDialogService = overlayDialogService;
        }

        /// <summary>
        /// Tự động nhận diện game, tạo danh sách nút bấm cấu hình gameconfig tích hợp và tự nạp cái khuyên dùng.
        /// </summary>
        public async Task InitializeAsync()
        {
            // With no selected install, the bundled list is still built, using build number 0 for
            // the recommendation lookup, and nothing is loaded.
            var game = _gameDetectionService.SelectedInstall;
            if (game != null)
            {
                GameStatusText = $"🎮 Game: {game.GamePath}";
                DetectedBuildText = $"Build {game.BuildNumber} (v{game.ProductVersion})";
                // This may set SelectedBuiltinConfig to the recommended item or to the first item,
                // which decides what the load below reads.
                LoadBuiltinVersionsList(game.BuildNumber);

                // Tự động nạp bản config khuyên dùng ngay lập tức
                if (SelectedBuiltinConfig != null)
                {
                    // Awaited so that the recommended config's values are in the fields when
                    // initialization finishes.
                    await LoadBuiltinConfigInternalAsync(SelectedBuiltinConfig.Version);
                }
            }
            else
            {
                GameStatusText = "Chưa phát hiện hoặc chưa chọn thư mục GTA 5";
                DetectedBuildText = "N/A";
                LoadBuiltinVersionsList(0);
            }
        }

        /// <summary>
        /// Tự động nạp file cấu hình gameconfig cấu trúc gốc (vanilla) nguyên bản từ file update.rpf trong game.
        /// </summary>
        [RelayCommand]
        public async Task ReloadFromVanillaGameAsync()
        {
            // Vanilla reading needs the game folder, so the method stops with an information
            // dialog when no install is selected.
            var game = _gameDetectionService.SelectedInstall;
            if (game == null)
            {
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Chưa Chọn Game",
                    Subtitle = "Chưa phát hiện thư mục GTA 5",
                    Icon = "⚠️",
                    PrimaryMessage = "Vui lòng chọn thư mục cài đặt GTA 5 trước khi đọc dữ liệu game gốc!",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            // There is no catch block here: an exception from the service propagates to the
            // caller, and the finally block still clears the busy state.
            IsBusy = true;
            BusyStatusText = "Đang đọc gameconfig.xml từ archive game gốc update\\update.rpf (Vanilla)...";
            try
            {
                // A blank or whitespace result is treated as a failed read and leads to the "not
                // found" dialog; the current fields are left untouched.
                string vanillaXml = await _gameconfigService.ReadGameconfigAsync(game.GamePath, true);
                if (!string.IsNullOrWhiteSpace(vanillaXml))
                {
                    // Loads the fields before the source labels below are set, so the success
                    // dialog's bullet points show the values just parsed.
                    LoadXmlIntoFields(vanillaXml);
                    LoadedFileName = $"gameconfig.xml (Game Gốc Vanilla)";
                    LoadedFileDetails = $"Đọc trực tiếp từ update\\update.rpf\\common\\data\\ (Không qua mods)";
                    LoadedSourceBadge = "Game Gốc (Vanilla Clean)";
                    HasLoadedFile = true;
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Đọc Game Gốc Thành Công",
                        Subtitle = "Đã trích xuất cấu hình từ file gốc sạch",
                        Icon = "✅",
                        PrimaryMessage = "ĐÃ ĐỌC THÀNH CÔNG GAMECONFIG TỪ GAME GỐC!",
                        FeatureBulletPoints = new List<string>
                        {
                            $"Nguồn trích xuất: [GTA V]\\update\\update.rpf\\common\\data\\gameconfig.xml",
                            $"Trạng thái: File sạch ban đầu của game Rockstar Games",
                            $"Thông số hiện tại: {VehiclesCount} xe, {PedsCount} người đi bộ, Handling={HandlingData}"
                        },
                        NoteMessage = "Bạn có thể chỉnh sửa các thông số theo ý muốn, sau đó nhấn 'Nạp Vào Game' để đưa vào mods\\update\\update.rpf.",
                        ConfirmButtonText = "✓ Tiếp Tục",
                        CancelButtonText = string.Empty
                    });
                }
                else
                {
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Không Tìm Thấy File Gốc",
                        Subtitle = "Không thể mở file update\\update.rpf gốc",
                        Icon = "❌",
                        PrimaryMessage = "Không thể trích xuất gameconfig.xml từ [GamePath]\\update\\update.rpf.",
                        NoteMessage = "Vui lòng kiểm tra lại file update.rpf trong thư mục update của GTA 5 xem có bị khóa hay thiếu không.",
                        ConfirmButtonText = "✓ Đóng",
                        CancelButtonText = string.Empty
                    });
                }
            }
            finally
            {
                IsBusy = false;
                BusyStatusText = string.Empty;
            }
        }

        /// <summary>
        /// Lấy danh sách các phiên bản config tích hợp sẵn và đánh dấu bản khuyên dùng.
        /// </summary>
        private void LoadBuiltinVersionsList(int gameBuildNumber)
        {
            // GetGameconfigNames supplies the bundled versions, and GetGameconfigNameForPatch
            // supplies the one suited to the given build, or an empty value if none suits it.
            var versions = _gameconfigService.GetGameconfigNames();
            string recommended = _gameconfigService.GetGameconfigNameForPatch(gameBuildNumber);

            // Cleared before refilling so that repeated calls (for example after a game change) do
            // not duplicate entries.
            BuiltinConfigs.Clear();
            BuiltinGameconfigItem? defaultSelection = null;

            foreach (var v in versions)
            {
                // Match is case-insensitive, and an empty recommendation marks nothing. If several
                // names compared equal, the last one wins as defaultSelection.
                bool isRec = !string.IsNullOrEmpty(recommended) && string.Equals(v, recommended, StringComparison.OrdinalIgnoreCase);
                var item = new BuiltinGameconfigItem
                {
                    Version = v,
                    IsRecommended = isRec,
                    Subtitle = isRec ? "Khuyên dùng cho game hiện tại" : $"Bản cấu hình Build {v}"
                };
                BuiltinConfigs.Add(item);
                if (isRec) defaultSelection = item;
            }

            // Selection falls back to the first item when nothing was recommended. With an empty
            // list, neither SelectedBuiltinConfig nor RecommendationNoticeText is changed.
            if (defaultSelection != null)
            {
                SelectedBuiltinConfig = defaultSelection;
                RecommendationNoticeText = $"💡 Hệ thống phát hiện GTA 5 của bạn là Build {gameBuildNumber} ➜ Đã tự động đề xuất cấu hình Build {defaultSelection.Version} tối ưu nhất.";
            }
            else if (BuiltinConfigs.Count > 0)
            {
                SelectedBuiltinConfig = BuiltinConfigs[0];
                RecommendationNoticeText = "💡 Chọn phiên bản cấu hình từ kho tích hợp tương ứng với GTA V của bạn.";
            }
        }

        /// <summary>
        /// Reloads the selected version explicitly, which also covers re-applying the same item:
        /// the change hook does not run when the selection is unchanged.
        /// </summary>
        [RelayCommand]
        public async Task ApplySelectedBuiltinConfigAsync()
        {
            if (SelectedBuiltinConfig == null) return;
            await LoadBuiltinConfigInternalAsync(SelectedBuiltinConfig.Version);
        }

        /// <summary>
        /// Shared by initialization, the apply command and the selection hook. Every exception is
        /// caught and logged here, so fire-and-forget callers never see a fault.
        /// </summary>
        private async Task LoadBuiltinConfigInternalAsync(string version)
        {
            IsBusy = true;
            BusyStatusText = $"Đang nạp Gameconfig Build {version} từ kho...";

            try
            {
                // On a blank result the fields keep their previous values and only an error is
                // logged; no dialog is shown on this path.
                string rawXml = await _gameconfigService.ReadGameconfigForVersionAsync(version);
                if (!string.IsNullOrWhiteSpace(rawXml))
                {
                    LoadXmlIntoFields(rawXml);
                    LoadedFileName = $"Gameconfig (Build {version})";
                    LoadedFileDetails = $"Kho tích hợp Nexus ModMaster / Thư mục Gameconfig/{version}";
                    LoadedSourceBadge = $"Kho Bản Quyền [Build {version}]";
                    HasLoadedFile = true;
                    _logger.LogInfo($"[✓] Đã sẵn sàng cấu hình Gameconfig Build {version}.");
                }
                else
                {
                    _logger.LogError($"[!] Không thể đọc Gameconfig Build {version}.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi nạp config tích hợp: {ex.Message}", ex);
            }
            finally
            {
                IsBusy = false;
                BusyStatusText = string.Empty;
            }
        }

        [RelayCommand]
        public async Task BrowseGameconfigFileAsync()
        {
            var dialog = new FileDialogOpener();
            dialog.SetTitle("Chọn tệp Gameconfig (gameconfig.xml hoặc gói nén .zip, .rar, .7z, .oiv)");
            dialog.SetFilter("Gói Gameconfig (*.xml;*.zip;*.rar;*.7z;*.oiv)|*.xml;*.zip;*.rar;*.7z;*.oiv|Tất cả tệp (*.*)|*.*");

            // ShowDialog returns a nullable bool here, so only an explicit true (the user
            // confirmed) leads to a file being processed.
            if (dialog.ShowDialog() == true)
            {
                await ProcessFileDropAsync(dialog.GetFileName());
            }
        }

        /// <summary>
        /// Public so that drag-and-drop and the browse command share one path. A blank or missing
        /// path returns silently, before the busy state is ever set.
        /// </summary>
        public async Task ProcessFileDropAsync(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return;

            IsBusy = true;
            BusyStatusText = $"Đang đọc & phân tích: {Path.GetFileName(filePath)}...";

            try
            {
                // The service may return several variants from one archive. An empty list produces
                // the invalid-file dialog, and the previously loaded variants and fields are kept.
                var variants = await _gameconfigService.LoadVariantsAsync(filePath);
                if (variants.Count == 0)
                {
                    _logger.LogError($"[!] Không tìm thấy file gameconfig.xml hợp lệ trong '{Path.GetFileName(filePath)}'.");
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Gameconfig Không Hợp Lệ",
                        Subtitle = "Không tìm thấy cấu trúc gameconfig phù hợp",
                        Icon = "⚠️",
                        PrimaryMessage = "Không tìm thấy file 'gameconfig.xml' hợp lệ trong tệp bạn vừa chọn.",
                        NoteMessage = "Vui lòng kiểm tra lại gói mod hoặc giải nén thủ công trước khi nạp.",
                        ConfirmButtonText = "✓ Đã Hiểu",
                        CancelButtonText = string.Empty
                    });
                    return;
                }

                FoundVariants.Clear();
                foreach (var v in variants) FoundVariants.Add(v);

                HasMultipleVariants = FoundVariants.Count > 1;
                LoadedFileName = Path.GetFileName(filePath);
                HasLoadedFile = true;
                // Set before SelectedVariant is assigned, so if the variant hook runs it replaces
                // this badge with its own variant badge.
                LoadedSourceBadge = $"Tệp Bên Ngoài";

                // Prefers a variant whose DisplayName contains both "1x" and "traffic", ignoring
                // case. For example, a variant named "Traffic 1x" is chosen over "Traffic 2x", and
                // with no such name the first variant is used. The list is known to be non-empty
                // here.
                var selDefault = FoundVariants.FirstOrDefault(v => v.DisplayName.Contains("1x", StringComparison.OrdinalIgnoreCase) && v.DisplayName.Contains("traffic", StringComparison.OrdinalIgnoreCase)) ?? FoundVariants[0];
                // This assignment triggers OnSelectedVariantChanged, which loads the variant's XML
                // into the fields, unless the same variant object was already selected or its
                // XmlContent is blank.
                SelectedVariant = selDefault;

                // Written after the variant hook, so this summary replaces the details text the
                // hook set.
                LoadedFileDetails = $"Tìm thấy {variants.Count} bản config. Đang chọn: {selDefault.DisplayName}";
                _logger.LogInfo($"[✓] Đã nạp thành công Gameconfig từ '{LoadedFileName}' ({selDefault.DisplayName}).");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi xử lý file gameconfig: {ex.Message}", ex);
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Lỗi Đọc File",
                    Subtitle = "Không thể phân tích gói cấu hình",
                    Icon = "❌",
                    PrimaryMessage = $"Lỗi đọc file: {ex.Message}",
                    ConfirmButtonText = "✓ Đóng",
                    CancelButtonText = string.Empty
                });
            }
            finally
            {
                IsBusy = false;
                BusyStatusText = string.Empty;
            }
        }

        /// <summary>
        /// Runs only when the selection actually changes. It is skipped while IsBusy is true, and
        /// the load is started without awaiting because partial change hooks are synchronous.
        /// </summary>
        partial void OnSelectedBuiltinConfigChanged(BuiltinGameconfigItem? value)
        {
            if (value != null && !IsBusy)
            {
                _ = LoadBuiltinConfigInternalAsync(value.Version);
            }
        }

        /// <summary>
        /// Variants with blank XmlContent are ignored here, so the fields keep showing the previous
        /// config.
        /// </summary>
        partial void OnSelectedVariantChanged(GameconfigVariant? value)
        {
            if (value != null && !string.IsNullOrWhiteSpace(value.XmlContent))
            {
                LoadXmlIntoFields(value.XmlContent);
                LoadedFileDetails = $"Đang chọn biến thể: {value.DisplayName}";
                LoadedSourceBadge = "Tệp Bên Ngoài (Biến thể)";
            }
        }

        /// <summary>
        /// Maps a traffic preset to its vehicle count by prefix: "1.5x ..." sets 360. "0x" does not
        /// match "0.5x ..." because that entry's second character is a dot. The manual-entry item
        /// matches no prefix and leaves VehiclesCount as it is.
        /// </summary>
        partial void OnSelectedTrafficPresetChanged(string value)
        {
            if (_isInternalPresetUpdating) return;
            _isInternalPresetUpdating = true;
            if (value.StartsWith("0x")) VehiclesCount = 20;
            else if (value.StartsWith("0.5x")) VehiclesCount = 120;
            else if (value.StartsWith("1.0x")) VehiclesCount = 240;
            else if (value.StartsWith("1.5x")) VehiclesCount = 360;
            else if (value.StartsWith("2.0x")) VehiclesCount = 480;
            else if (value.StartsWith("3.0x")) VehiclesCount = 720;
            // Cleared even when no branch matched, so later manual edits can resync the preset.
            _isInternalPresetUpdating = false;
        }

        /// <summary>
        /// Reverse of the preset mapping. A count of 360 selects TrafficPresets[3]. Any count
        /// outside the six preset values, such as 300, selects the manual-entry item at index 6,
        /// and the guard stops that selection from overwriting the typed count.
        /// </summary>
        partial void OnVehiclesCountChanged(int value)
        {
            if (_isInternalPresetUpdating) return;
            _isInternalPresetUpdating = true;
            if (value == 20) SelectedTrafficPreset = TrafficPresets[2];
            else if (value == 120) SelectedTrafficPreset = TrafficPresets[1];
            else if (value == 240) SelectedTrafficPreset = TrafficPresets[0];
            else if (value == 360) SelectedTrafficPreset = TrafficPresets[3];
            else if (value == 480) SelectedTrafficPreset = TrafficPresets[4];
            else if (value == 720) SelectedTrafficPreset = TrafficPresets[5];
            else SelectedTrafficPreset = TrafficPresets[6];
            _isInternalPresetUpdating = false;
        }

        /// <summary>
        /// Same prefix scheme as traffic, for pedestrians: "2.0x ..." sets 280 and "0x ..." sets
        /// 10. There is no 3.0x pedestrian tier, and the manual-entry item leaves PedsCount
        /// unchanged.
        /// </summary>
        partial void OnSelectedPedPresetChanged(string value)
        {
            if (_isInternalPresetUpdating) return;
            _isInternalPresetUpdating = true;
            if (value.StartsWith("0x")) PedsCount = 10;
            else if (value.StartsWith("0.5x")) PedsCount = 70;
            else if (value.StartsWith("1.0x")) PedsCount = 140;
            else if (value.StartsWith("1.5x")) PedsCount = 210;
            else if (value.StartsWith("2.0x")) PedsCount = 280;
            _isInternalPresetUpdating = false;
        }

        /// <summary>
        /// A count of 210 selects PedPresets[3]. Anything not in {10, 70, 140, 210, 280}, such as
        /// 100, selects the manual-entry item at index 5.
        /// </summary>
        partial void OnPedsCountChanged(int value)
        {
            if (_isInternalPresetUpdating) return;
            _isInternalPresetUpdating = true;
            if (value == 10) SelectedPedPreset = PedPresets[2];
            else if (value == 70) SelectedPedPreset = PedPresets[1];
            else if (value == 140) SelectedPedPreset = PedPresets[0];
            else if (value == 210) SelectedPedPreset = PedPresets[3];
            else if (value == 280) SelectedPedPreset = PedPresets[4];
            else SelectedPedPreset = PedPresets[5];
            _isInternalPresetUpdating = false;
        }

        /// <summary>
        /// Applies a whole memory tier by the preset's first word. In every tier DlcVehicles is
        /// half of HandlingData, while VehicleStreamRenderGfx follows its own steps (2048, 4096,
        /// 8192, 16384). The manual-entry item leaves all five values as they are.
        /// </summary>
        partial void OnSelectedAddonMemoryPresetChanged(string value)
        {
            if (_isInternalPresetUpdating) return;
            _isInternalPresetUpdating = true;
            if (value.StartsWith("Tiêu chuẩn"))
            {
                HandlingData = 2000; CHandlingDataStore = 2000; VehicleStreamRenderGfx = 2048; CVehicleModelInfoStore = 2000; DlcVehicles = 1000;
            }
            else if (value.StartsWith("Mở rộng"))
            {
                HandlingData = 4000; CHandlingDataStore = 4000; VehicleStreamRenderGfx = 4096; CVehicleModelInfoStore = 4000; DlcVehicles = 2000;
            }
            else if (value.StartsWith("Khổng lồ"))
            {
                HandlingData = 8000; CHandlingDataStore = 8000; VehicleStreamRenderGfx = 8192; CVehicleModelInfoStore = 8000; DlcVehicles = 4000;
            }
            else if (value.StartsWith("Cực đại"))
            {
                HandlingData = 12000; CHandlingDataStore = 12000; VehicleStreamRenderGfx = 16384; CVehicleModelInfoStore = 12000; DlcVehicles = 6000;
            }
            _isInternalPresetUpdating = false;
        }

        [RelayCommand]
        public async Task InstallToGameAsync()
        {
            var game = _gameDetectionService.SelectedInstall;
            if (game == null)
            {
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Chưa Chọn Game",
                    Subtitle = "Chưa xác định thư mục cài đặt GTA 5",
                    Icon = "⚠️",
                    PrimaryMessage = "Vui lòng chọn thư mục cài đặt GTA 5 trước khi nạp gameconfig!",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            // Checked before validation and writing, so a user with no uses left sees the limit
            // dialog even if the values are invalid.
            if (!_authService.CanUseFeature(1))
            {
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Hết Lượt Sử Dụng Hôm Nay",
                    Subtitle = "Cần thêm lượt mod để thực hiện tác vụ",
                    Icon = "⚡",
                    PrimaryMessage = "Bạn đã dùng hết lượt mod trong ngày hôm nay!",
                    FeatureBulletPoints = new List<string>
                    {
                        $"Số lượt còn lại: {_authService.GetTokensRemaining()} lượt"
                    },
                    NoteMessage = "Vui lòng gửi đóng góp ý kiến (+2 lượt) hoặc nâng cấp lên gói VIP Gamer / Studio Vĩnh Viễn để mod không giới hạn.",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            // Any non-positive value blocks the install. The lowest presets still pass, because
            // the 0x presets map to 20 vehicles and 10 pedestrians rather than zero.
            if (VehiclesCount <= 0 || PedsCount <= 0 || HandlingData <= 0 || CHandlingDataStore <= 0 || VehicleStreamRenderGfx <= 0 || CVehicleModelInfoStore <= 0 || DlcVehicles <= 0)
            {
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Thông Số Chưa Hợp Lệ",
                    Subtitle = "Phát hiện thông số đang bị để trống hoặc nhỏ hơn 1",
                    Icon = "⚠️",
                    PrimaryMessage = "Vui lòng nhập đầy đủ các số nguyên dương hợp lệ (các ô viền đỏ) trước khi nạp vào game!",
                    FeatureBulletPoints = new List<string>
                    {
                        "Các thông số không được để trống hoặc mang giá trị không hợp lệ.",
                        "Bạn có thể chọn một Preset ở trên hoặc chọn phiên bản để tự động khôi phục mức khuyên dùng."
                    },
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            IsBusy = true;
            BusyStatusText = $"Đang tinh chỉnh thông số và nạp vào mods/update/update.rpf/common/data/gameconfig.xml...";

            try
            {
                // ConfigName takes the first space-separated word of each preset string; for the
                // traffic preset "1.5x (Xe ...)" that word is "1.5x".
                var model = new GameconfigModel
                {
                    ConfigName = $"Nexus ModMaster Config ({SelectedAddonMemoryPreset.Split(' ')[0]} - {SelectedTrafficPreset.Split(' ')[0]} Xe)",
                    HandlingData = HandlingData,
                    CHandlingDataStore = CHandlingDataStore,
                    VehicleStreamRenderGfx = VehicleStreamRenderGfx,
                    CVehicleModelInfoStore = CVehicleModelInfoStore,
                    DlcVehicles = DlcVehicles,
                    Vehicles = VehiclesCount,
                    Peds = PedsCount
                };

                // The edited values are merged into the cached XML of the last loaded source, so
                // the parts of that XML the model does not cover come from that source.
                string modifiedXml = _gameconfigService.SerializeGameconfig(_activeRawXml, model);
                // A false result shows the failure dialog and leaves _activeRawXml,
                // CurrentConfigName and IsModdedConfigInstalled unchanged.
                bool ok = await _gameconfigService.WriteGameconfigAsync(game.GamePath, modifiedXml);

                if (ok)
                {
                    // Called only after a successful write, so a failed or throwing write never
                    // reaches this call.
                    _authService.CheckFeatureAccess(1, $"Nạp Gameconfig vào Game ({model.ConfigName})");
                    // Caching the written XML means later installs and exports build on what is
                    // now in the game rather than on the earlier loaded source.
                    _activeRawXml = modifiedXml;
                    CurrentConfigName = model.ConfigName;
                    IsModdedConfigInstalled = true;
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Cài Đặt Thành Công",
                        Subtitle = "Hệ thống tự động đã nạp Gameconfig và tối ưu bộ nhớ",
                        Icon = "🎉",
                        PrimaryMessage = "HỆ THỐNG ĐÃ NẠP GAMECONFIG THÀNH CÔNG VÀO GAME!",
                        FeatureBulletPoints = new List<string>
                        {
                            $"Vị trí nạp: mods\\update\\update.rpf\\common\\data\\gameconfig.xml",
                            $"Bộ nhớ xe Add-on: HandlingData = {HandlingData:N0}, GFX = {VehicleStreamRenderGfx:N0}",
                            $"Mật độ giao thông: {VehiclesCount} xe, {PedsCount} người đi bộ",
                            _authService.IsOnline() ? "Đặc quyền VIP: Vô hạn lượt sử dụng" : $"Lượt mod còn lại hôm nay: {_authService.GetTokensRemaining()} lượt"
                        },
                        NoteMessage = "Bản sao lưu dự phòng tự động đã được lưu trong thư mục Nexus_Backups/Gameconfig.",
                        ConfirmButtonText = "✓ Hoàn Tất",
                        CancelButtonText = string.Empty
                    });
                }
                else
                {
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Cài Đặt",
                        Subtitle = "Không thể ghi dữ liệu vào archive update.rpf",
                        Icon = "❌",
                        PrimaryMessage = "Quá trình nạp gameconfig vào mods/update/update.rpf thất bại.",
                        NoteMessage = "Vui lòng kiểm tra tab Nhật Ký / Console Log để xem chi tiết lỗi kỹ thuật.",
                        ConfirmButtonText = "✓ Đã Hiểu",
                        CancelButtonText = string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi nạp gameconfig: {ex.Message}", ex);
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Lỗi Cài Đặt",
                    Subtitle = "Phát sinh ngoại lệ trong quá trình nạp",
                    Icon = "❌",
                    PrimaryMessage = $"Lỗi: {ex.Message}",
                    ConfirmButtonText = "✓ Đóng",
                    CancelButtonText = string.Empty
                });
            }
            finally
            {
                IsBusy = false;
                BusyStatusText = string.Empty;
            }
        }

        /// <summary>
        /// Xuất cấu hình gameconfig.xml đã chỉnh sửa kèm các thông số memory hiện tại ra máy.
        /// </summary>
        [RelayCommand]
        public async Task ExportXml()
        {
            // Export needs some loaded XML to serialize over. Before any load, the method stops at
            // this dialog.
            if (string.IsNullOrWhiteSpace(_activeRawXml))
            {
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Thông Báo",
                    Subtitle = "Chưa có dữ liệu XML để xuất",
                    Icon = "⚠️",
                    PrimaryMessage = "Chưa có dữ liệu XML để xuất! Vui lòng nạp hoặc chọn cấu hình trước.",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            var saveDialog = new FileDialogSaver();
            saveDialog.SetTitle("Xuất file gameconfig.xml đã tùy chỉnh");
            saveDialog.SetFilter("Tệp XML (*.xml)|*.xml");
            saveDialog.SetFileName("gameconfig.xml");
            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    // Unlike the install path, this ConfigName includes only the memory preset's
                    // first word, and the result does not replace _activeRawXml.
                    var model = new GameconfigModel
                    {
                        ConfigName = $"Nexus ModMaster Config ({SelectedAddonMemoryPreset.Split(' ')[0]})",
                        HandlingData = HandlingData,
                        CHandlingDataStore = CHandlingDataStore,
                        VehicleStreamRenderGfx = VehicleStreamRenderGfx,
                        CVehicleModelInfoStore = CVehicleModelInfoStore,
                        DlcVehicles = DlcVehicles,
                        Vehicles = VehiclesCount,
                        Peds = PedsCount
                    };

                    string modifiedXml = _gameconfigService.SerializeGameconfig(_activeRawXml, model);
                    // Encoding.UTF8 makes File.WriteAllText write a UTF-8 byte order mark, and an
                    // existing file at the chosen path is overwritten.
                    File.WriteAllText(saveDialog.GetFileName(), modifiedXml, System.Text.Encoding.UTF8);
                    _logger.LogInfo($"[✓] Đã xuất file gameconfig.xml tại: {saveDialog.GetFileName()}");
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Xuất File Hoàn Tất",
                        Subtitle = "Đã lưu tệp gameconfig.xml tùy chỉnh",
                        Icon = "💾",
                        PrimaryMessage = "Đã xuất file cấu hình ra máy tính thành công!",
                        FeatureBulletPoints = new List<string>
                        {
                            $"Vị trí: {saveDialog.GetFileName()}"
                        },
                        ConfirmButtonText = "✓ Hoàn Tất",
                        CancelButtonText = string.Empty
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Lỗi khi ghi file: {ex.Message}", ex);
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Xuất File",
                        Subtitle = "Không thể lưu tệp vào ổ đĩa",
                        Icon = "❌",
                        PrimaryMessage = $"Lỗi khi ghi file: {ex.Message}",
                        ConfirmButtonText = "✓ Đóng",
                        CancelButtonText = string.Empty
                    });
                }
            }
        }

        [RelayCommand]
        public void ResetToStock()
        {
            // The guard is held across all assignments because presets and counts are set together
            // explicitly; without it, each preset assignment would recompute the counts through
            // the hooks.
            _isInternalPresetUpdating = true;
            SelectedTrafficPreset = TrafficPresets[0];
            VehiclesCount = 240;
            SelectedPedPreset = PedPresets[0];
            PedsCount = 140;
            SelectedAddonMemoryPreset = AddonMemoryPresets[0];
            HandlingData = 4000;
            CHandlingDataStore = 4000;
            VehicleStreamRenderGfx = 4096;
            CVehicleModelInfoStore = 4000;
            DlcVehicles = 2000;
            _isInternalPresetUpdating = false;

            // Only the fields are reset; the cached XML and the loaded-source labels stay as they
            // were.
            _logger.Log("[Gameconfig] Đã đưa các thông số về mức Chuẩn Khuyên Dùng (Mở rộng 150 xe, Traffic 1.0x).");
        }

        /// <summary>
        /// Shared endpoint of the vanilla, bundled and variant loads. The raw XML is cached first
        /// so that later install and export serialize over this exact text.
        /// </summary>
        private void LoadXmlIntoFields(string xmlContent)
        {
            _activeRawXml = xmlContent;
            var parsed = _gameconfigService.ParseGameconfig(xmlContent);
            CurrentConfigName = parsed.ConfigName;

            // The guard suppresses the count hooks, so the presets are derived explicitly below
            // from the parsed numbers instead.
            _isInternalPresetUpdating = true;
            VehiclesCount = parsed.Vehicles;
            PedsCount = parsed.Peds;
            HandlingData = parsed.HandlingData;
            CHandlingDataStore = parsed.CHandlingDataStore;
            VehicleStreamRenderGfx = parsed.VehicleStreamRenderGfx;
            CVehicleModelInfoStore = parsed.CVehicleModelInfoStore;
            DlcVehicles = parsed.DlcVehicles;

            // Same table as OnVehiclesCountChanged: a parsed count of 480 selects
            // TrafficPresets[4], and an unlisted value such as 500 selects the manual-entry item.
            if (VehiclesCount == 20) SelectedTrafficPreset = TrafficPresets[2];
            else if (VehiclesCount == 120) SelectedTrafficPreset = TrafficPresets[1];
            else if (VehiclesCount == 240) SelectedTrafficPreset = TrafficPresets[0];
            else if (VehiclesCount == 360) SelectedTrafficPreset = TrafficPresets[3];
            else if (VehiclesCount == 480) SelectedTrafficPreset = TrafficPresets[4];
            else if (VehiclesCount == 720) SelectedTrafficPreset = TrafficPresets[5];
            else SelectedTrafficPreset = TrafficPresets[6];

            if (PedsCount == 10) SelectedPedPreset = PedPresets[2];
            else if (PedsCount == 70) SelectedPedPreset = PedPresets[1];
            else if (PedsCount == 140) SelectedPedPreset = PedPresets[0];
            else if (PedsCount == 210) SelectedPedPreset = PedPresets[3];
            else if (PedsCount == 280) SelectedPedPreset = PedPresets[4];
            else SelectedPedPreset = PedPresets[5];

            // The memory preset is chosen from HandlingData alone. A file with HandlingData 8000
            // shows AddonMemoryPresets[2] even if its other four values differ from that tier, and
            // 5000 selects the manual-entry item at index 4.
            if (HandlingData == 2000) SelectedAddonMemoryPreset = AddonMemoryPresets[1];
            else if (HandlingData == 4000) SelectedAddonMemoryPreset = AddonMemoryPresets[0];
            else if (HandlingData == 8000) SelectedAddonMemoryPreset = AddonMemoryPresets[2];
            else if (HandlingData == 12000) SelectedAddonMemoryPreset = AddonMemoryPresets[3];
            else SelectedAddonMemoryPreset = AddonMemoryPresets[4];
            // Released only after all three preset selections, so none of them feed back into the
            // counts just loaded.
            _isInternalPresetUpdating = false;
        }
    }
}
