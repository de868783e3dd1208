using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace GTA5ModInstaller.ViewModels
{
    public partial class HandlingEditorViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the editor state for one loaded handling source. VehicleList mirrors
        /// CurrentContainer.Vehicles, and RawXmlEditorText starts from
        /// CurrentContainer.RawXmlContent. Every write path goes through PrepareUpdatedXml.
        /// </summary>
        private readonly HandlingService _handlingService;
        private readonly IGameLocator _gameDetectionService;
        private readonly ILogger _logger;
        private readonly IAuthService _authService;
        private readonly OverlayDialogService _overlayDialogService;

        public int HandlingFee => 1;

        [ObservableProperty]
        private bool _isBusy;

        [ObservableProperty]
        private string _busyStatusText = string.Empty;

        [ObservableProperty]
        private bool _hasLoadedFile;

        [ObservableProperty]
        private string _loadedFileName = "Chưa có file";

        [ObservableProperty]
        private string _loadedFileDetails = "Kéo thả file .zip, .rar, .7z, dlc.rpf hoặc handling.meta vào đây";

        [ObservableProperty]
        private HandlingContainerResult? _currentContainer;

        [ObservableProperty]
        private ObservableCollection<HandlingItemModel> _vehicleList = new();

        [ObservableProperty]
        private HandlingItemModel? _selectedVehicle;

        [ObservableProperty]
        private ObservableCollection<SupportInfo> _installedAddons = new();

        [ObservableProperty]
        private SupportInfo? _selectedInstalledAddon;

        [ObservableProperty]
        private bool _hasInstalledAddons;

        [ObservableProperty]
        private bool _isRawXmlMode;

        [ObservableProperty]
        private string _rawXmlEditorText = string.Empty;

        public ObservableCollection<string> DrivingPresets { get; } = new()
        {
            "-- Chọn Nhanh Preset Lái --",
            "🏎️ Siêu Xe Đua (AWD Tốc Độ)",
            "💨 Vua Drift (RWD Đốt Lốp)",
            "🚙 Cơ Bắp Mỹ (RWD Bốc)",
            "🛡️ Cân Bằng (Đầm Chắc)",
            "🚚 Địa Hình (Offroad 4x4)"
        };

        [ObservableProperty]
        private string _selectedDrivingPreset = "-- Chọn Nhanh Preset Lái --";

        public HandlingEditorViewModel(
            HandlingService handlingService,
            IGameLocator gameDetectionService,
            ILogger logger,
            IAuthService authService,
            OverlayDialogService overlayDialogService)
        {
            _handlingService = handlingService;
            _gameDetectionService = gameDetectionService;
            _logger = logger;
            _authService = authService;
            _overlayDialogService = overlayDialogService;
        }

        private async Task<bool> CheckTokensAsync(int fee)
        {
            if (!_authService.CanUseFeature(fee))
            {
                // The dialog only informs the user. The method returns false whichever button is
                // pressed.
                await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                {
                    Title = "Hết Lượt Sử Dụng Hôm Nay",
                    Subtitle = "Cần thêm lượt mod để thực hiện thao tác",
                    Icon = "⚡",
                    PrimaryMessage = "Bạn đã dùng hết lượt mod trong ngày hôm nay!",
                    FeatureBulletPoints = new List<string> { $"Số lượt còn lại: {_authService.GetAvailableTokens()} lượt" },
                    NoteMessage = "Vui lòng gửi đóng góp ý kiến (+2 lượt) hoặc nâng cấp lên gói VIP Gamer / Studio Vĩnh Viễn để mod không giới hạn.",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loading the installed addon list is the only setup done here. No file is loaded until
        /// the user drops or picks one.
        /// </summary>
        public async Task InitializeAsync()
        {
            await LoadInstalledAddonsListAsync();
        }

        [RelayCommand]
        public async Task LoadInstalledAddonsListAsync()
        {
            try
            {
                // When no game install is detected, this quietly does nothing. It is not treated
                // as an error.
                var gameInfo = _gameDetectionService.GetGameInfo();
                if (gameInfo != null && !string.IsNullOrEmpty(gameInfo.GamePath))
                {
                    var addons = await _handlingService.GetInstalledAddonsAsync(gameInfo.GamePath);
                    // The list is cleared only after the await succeeds. On an exception the
                    // previous list and HasInstalledAddons stay as they were. When no game path is
                    // found, nothing is touched at all.
                    InstalledAddons.Clear();
                    foreach (var addon in addons)
                    {
                        InstalledAddons.Add(addon);
                    }
                    HasInstalledAddons = InstalledAddons.Count > 0;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Lỗi nạp danh sách xe Addon từ game: {ex.Message}");
            }
        }

        public async Task ProcessFileDropAsync(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            IsBusy = true;
            BusyStatusText = $"Đang đào & bóc tách handling.meta từ: {Path.GetFileName(filePath)}...";

            try
            {
                var container = await _handlingService.LoadHandlingFromPathAsync(filePath);
                // A missing result and a result with zero vehicles are treated alike. The current
                // state is kept, and IsBusy is still reset by the finally block.
                if (container == null || container.Vehicles.Count == 0)
                {
                    _logger.LogWarning($"[!] Không tìm thấy cấu trúc handling.meta hợp lệ trong '{Path.GetFileName(filePath)}'.");
                    await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                    {
                        Title = "Không Tìm Thấy Handling",
                        Subtitle = "Tệp không chứa cấu trúc CHandlingData",
                        Icon = "⚠️",
                        PrimaryMessage = "Không tìm thấy file 'handling.meta' hoặc cấu trúc CHandlingData hợp lệ trong tệp bạn vừa chọn.",
                        NoteMessage = "Vui lòng kiểm tra lại file .zip/.rar/.rpf hoặc file handling.meta!",
                        ConfirmButtonText = "✓ Đã Hiểu",
                        CancelButtonText = string.Empty
                    });
                    return;
                }

                // CurrentContainer is set before SelectedVehicle, so that OnSelectedVehicleChanged
                // reads the new container's XML and not the previous one's.
                CurrentContainer = container;
                VehicleList.Clear();
                foreach (var v in container.Vehicles)
                    VehicleList.Add(v);

                var firstVehicle = VehicleList.FirstOrDefault();
                // When no vehicle name is available, the file name without its extension is shown;
                // for example, "dlc.rpf" shows as "dlc".
                string displayFileName = firstVehicle?.HandlingName ?? Path.GetFileNameWithoutExtension(filePath);

                LoadedFileName = displayFileName;
                // Any ContainerType other than "rpf" or "archive" is labelled as Meta.
                string sourceType = container.ContainerType switch
                {
                    "rpf" => "RPF",
                    "archive" => "Gói nén",
                    _ => "Meta"
                };
                LoadedFileDetails = $"[{sourceType}] {container.Vehicles.Count} xe";
                HasLoadedFile = true;

                SelectedVehicle = firstVehicle;
                // This is set explicitly because the change handler does not run when
                // SelectedVehicle keeps the same value as before.
                RawXmlEditorText = container.RawXmlContent;

                _logger.LogSuccess($"[✓] Đã nạp thành công xe '{LoadedFileName}' ({container.Vehicles.Count} xe).");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi khi phân tích handling: {ex.Message}", ex);
                await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                {
                    Title = "Lỗi Handling Editor",
                    Subtitle = "Không thể phân tích dữ liệu tệp",
                    Icon = "❌",
                    PrimaryMessage = $"Lỗi phân tích file: {ex.Message}",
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

        [RelayCommand]
        public void ClearLoadedFile()
        {
            // The container is cleared first. OnSelectedVehicleChanged ignores null anyway, so
            // clearing SelectedVehicle does not refill the raw editor.
            CurrentContainer = null;
            VehicleList.Clear();
            SelectedVehicle = null;
            HasLoadedFile = false;
            LoadedFileName = "Chưa có file";
            LoadedFileDetails = "Kéo thả file .zip, .rar, .7z, dlc.rpf hoặc handling.meta vào đây";
            RawXmlEditorText = string.Empty;
            // Resetting this lets the same installed addon be selected again and reloaded.
            SelectedInstalledAddon = null;
        }

        [RelayCommand]
        public async Task BrowseFileAsync()
        {
            var picker = new FileDialogOpener();
            picker.SetTitle("Chọn file chứa handling (dlc.rpf, handling.meta, .zip, .rar, .7z)");
            picker.SetFilter("Tất cả định dạng hỗ trợ (*.rpf;*.meta;*.xml;*.zip;*.rar;*.7z)|*.rpf;*.meta;*.xml;*.zip;*.rar;*.7z|RPF Archives (*.rpf)|*.rpf|Handling Meta (*.meta;*.xml)|*.meta;*.xml|Gói nén (*.zip;*.rar;*.7z)|*.zip;*.rar;*.7z|Tất cả tệp (*.*)|*.*");

            // ShowDialog returns a nullable bool. Comparing it with true treats both null and
            // false as a cancel.
            if (picker.ShowDialog() == true)
            {
                await ProcessFileDropAsync(picker.GetFileName());
            }
        }

        [RelayCommand]
        public void SetDriveBias(string mode)
        {
            if (SelectedVehicle == null)
                return;

            // DriveBiasFront is the front share of drive: 0.0 is all rear, 1.0 all front, and 0.5
            // an even split. Matching ignores case, so "awd" also works. Any other mode is ignored
            // and leaves the value unchanged. A null mode throws here.
            switch (mode.ToUpperInvariant())
            {
                case "RWD":
                    SelectedVehicle.DriveBiasFront = 0.0f;
                    break;
                case "AWD":
                    SelectedVehicle.DriveBiasFront = 0.5f;
                    break;
                case "FWD":
                    SelectedVehicle.DriveBiasFront = 1.0f;
                    break;
            }
        }

        partial void OnSelectedVehicleChanged(HandlingItemModel? value)
        {
            if (value != null && CurrentContainer != null)
            {
                // The raw editor shows the whole file, not one vehicle. Changing the selection
                // reloads it from RawXmlContent, which discards raw edits that were not saved.
                RawXmlEditorText = CurrentContainer.RawXmlContent;
            }
        }

        partial void OnSelectedInstalledAddonChanged(SupportInfo? value)
        {
            if (value != null && File.Exists(value.Phone))
            {
                // This is fire-and-forget. ProcessFileDropAsync catches its own exceptions and
                // manages IsBusy. The setter generated by ObservableProperty only raises on a
                // change of value, so picking the same addon again does not reload it.
                // ClearLoadedFile resets the selection to null, which lets the same addon be
                // picked again.
                _ = ProcessFileDropAsync(value.Phone);
            }
        }

        partial void OnSelectedDrivingPresetChanged(string value)
        {
            // The placeholder entry starts with "--" and is ignored. Presets are matched by
            // substring of the display text, first match wins. Entries in DrivingPresets must keep
            // these substrings, or selecting them does nothing. Choosing the same preset twice in
            // a row does not reapply it, because the value has not changed.
            if (SelectedVehicle == null || string.IsNullOrWhiteSpace(value) || value.StartsWith("--"))
                return;

            if (value.Contains("Siêu Xe Đua"))
            {
                SelectedVehicle.InitialDriveForce = 0.48f;
                SelectedVehicle.InitialDriveMaxFlatVel = 240f;
                SelectedVehicle.DriveBiasFront = 0.35f;
                SelectedVehicle.InitialDriveGears = 7;
                SelectedVehicle.BrakeForce = 1.4f;
                SelectedVehicle.TractionCurveMax = 2.85f;
                SelectedVehicle.TractionCurveMin = 2.45f;
                SelectedVehicle.Mass = 1420f;
                _logger.LogInfo($"[Preset] Đã áp dụng cấu hình Siêu Xe Đua cho xe '{SelectedVehicle.HandlingName}'");
            }
            else if (value.Contains("Drift"))
            {
                SelectedVehicle.InitialDriveForce = 0.52f;
                SelectedVehicle.InitialDriveMaxFlatVel = 190f;
                SelectedVehicle.DriveBiasFront = 0.0f;
                SelectedVehicle.InitialDriveGears = 6;
                SelectedVehicle.BrakeForce = 1.1f;
                SelectedVehicle.TractionCurveMax = 1.95f;
                SelectedVehicle.TractionCurveMin = 1.65f;
                // Only this preset sets SteeringLock. The other presets leave the vehicle's
                // existing value as it is.
                SelectedVehicle.SteeringLock = 46f;
                SelectedVehicle.Mass = 1280f;
                _logger.LogInfo($"[Preset] Đã áp dụng cấu hình Drift King cho xe '{SelectedVehicle.HandlingName}'");
            }
            else if (value.Contains("Cơ Bắp"))
            {
                SelectedVehicle.InitialDriveForce = 0.44f;
                SelectedVehicle.InitialDriveMaxFlatVel = 210f;
                SelectedVehicle.DriveBiasFront = 0.0f;
                SelectedVehicle.InitialDriveGears = 5;
                SelectedVehicle.BrakeForce = 0.9f;
                SelectedVehicle.TractionCurveMax = 2.15f;
                SelectedVehicle.TractionCurveMin = 1.85f;
                SelectedVehicle.Mass = 1750f;
                _logger.LogInfo($"[Preset] Đã áp dụng cấu hình Xe Cơ Bắp Mỹ cho xe '{SelectedVehicle.HandlingName}'");
            }
            else if (value.Contains("Cân Bằng"))
            {
                SelectedVehicle.InitialDriveForce = 0.32f;
                SelectedVehicle.InitialDriveMaxFlatVel = 175f;
                SelectedVehicle.DriveBiasFront = 0.0f;
                SelectedVehicle.InitialDriveGears = 6;
                SelectedVehicle.BrakeForce = 0.85f;
                SelectedVehicle.TractionCurveMax = 2.35f;
                SelectedVehicle.TractionCurveMin = 2.05f;
                SelectedVehicle.Mass = 1550f;
                _logger.LogInfo($"[Preset] Đã áp dụng cấu hình Cân Bằng Đầm Chắc cho xe '{SelectedVehicle.HandlingName}'");
            }
            else if (value.Contains("Địa Hình"))
            {
                SelectedVehicle.InitialDriveForce = 0.38f;
                SelectedVehicle.InitialDriveMaxFlatVel = 160f;
                SelectedVehicle.DriveBiasFront = 0.5f;
                SelectedVehicle.InitialDriveGears = 6;
                SelectedVehicle.BrakeForce = 1.0f;
                SelectedVehicle.TractionCurveMax = 2.60f;
                SelectedVehicle.TractionCurveMin = 2.30f;
                SelectedVehicle.Mass = 2300f;
                _logger.LogInfo($"[Preset] Đã áp dụng cấu hình Vượt Địa Hình 4x4 cho xe '{SelectedVehicle.HandlingName}'");
            }
        }

        [RelayCommand]
        public async Task SaveDirectAsync()
        {
            if (CurrentContainer == null || SelectedVehicle == null)
            {
                await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                {
                    Title = "Thông Báo",
                    Subtitle = "Chưa có xe hoặc file được nạp",
                    Icon = "⚠️",
                    PrimaryMessage = "Chưa có xe hoặc file nào được nạp vào trình biên tập!",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            // Save is the only command that warns when nothing is loaded, and it does so before
            // checking tokens.
            if (!await CheckTokensAsync(HandlingFee))
                return;

            IsBusy = true;
            BusyStatusText = "Đang cập nhật và lưu đè trực tiếp...";

            try
            {
                string updatedXml = PrepareUpdatedXml();
                bool success = await _handlingService.SaveHandlingAsync(CurrentContainer, updatedXml);
                if (success)
                {
                    // The daily use is recorded only here, after the service reports a successful
                    // write. CheckTokensAsync above only checks the balance, so a failed save or
                    // an exception costs nothing.
                    _authService.CheckFeatureAccess(1, $"Lưu đè handling cho xe '{SelectedVehicle.HandlingName}'");
                    // Later saves and exports rebuild from RawXmlContent, so it must take the
                    // written XML. Otherwise the next save would start again from the originally
                    // loaded text.
                    CurrentContainer.RawXmlContent = updatedXml;
                    RawXmlEditorText = updatedXml;

                    await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                    {
                        Title = "Lưu Thành Công",
                        Subtitle = "Hệ thống tự động đã cập nhật thông số handling",
                        Icon = "🎉",
                        PrimaryMessage = $"ĐÃ LƯU ĐÈ THÀNH CÔNG THÔNG SỐ HANDLING CHO XE '{SelectedVehicle.HandlingName}'!",
                        FeatureBulletPoints = new List<string>
                        {
                            $"Mã xe (HandlingName): {SelectedVehicle.HandlingName}",
                            _authService.IsOnline() ? "Đặc quyền VIP: Vô hạn lượt sử dụng" : $"Lượt mod còn lại hôm nay: {_authService.GetAvailableTokens()} lượt"
                        },
                        NoteMessage = "Bản sao lưu dự phòng (.bak) đã được tạo tự động để bảo đảm an toàn.",
                        ConfirmButtonText = "✓ Hoàn Tất",
                        CancelButtonText = string.Empty
                    });
                }
                else
                {
                    await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Lưu",
                        Subtitle = "Không thể ghi dữ liệu đè lên tệp nguồn",
                        Icon = "❌",
                        PrimaryMessage = "Không thể lưu đè vào file. Vui lòng kiểm tra quyền ghi hoặc thử xuất file mới.",
                        ConfirmButtonText = "✓ Đã Hiểu",
                        CancelButtonText = string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lỗi khi lưu đè handling: {ex.Message}", ex);
                await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                {
                    Title = "Lỗi Lưu",
                    Subtitle = "Phát sinh ngoại lệ trong quá trình lưu dữ liệu",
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

        [RelayCommand]
        public async Task ExportXmlAsync()
        {
            // With nothing loaded this returns silently, unlike SaveDirectAsync, which shows a
            // dialog.
            if (CurrentContainer == null || SelectedVehicle == null)
                return;

            // As in ExportNewRpfAsync, this is checked before the picker opens. Cancelling the
            // picker or a failed export costs nothing.
            if (!await CheckTokensAsync(HandlingFee))
                return;

            var picker = new FileDialogSaver();
            picker.SetTitle("Xuất file handling.meta");
            picker.SetFilename("handling.meta");
            picker.SetFilter("Handling Meta (*.meta)|*.meta|XML File (*.xml)|*.xml|Tất cả tệp (*.*)|*.*");

            if (picker.ShowDialog() == true)
            {
                IsBusy = true;
                BusyStatusText = "Đang xuất file handling.meta...";
                try
                {
                    string updatedXml = PrepareUpdatedXml();
                    bool success = await _handlingService.ExportHandlingMetaAsync(picker.GetFileName(), updatedXml);
                    if (success)
                    {
                        _authService.CheckFeatureAccess(1, $"Xuất handling.meta cho xe '{SelectedVehicle.HandlingName}'");
                        await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                        {
                            Title = "Xuất File Thành Công",
                            Subtitle = "Đã xuất file handling.meta tùy chỉnh",
                            Icon = "💾",
                            PrimaryMessage = "ĐÃ XUẤT FILE HANDLING.META THÀNH CÔNG!",
                            FeatureBulletPoints = new List<string>
                            {
                                $"Mã xe: {SelectedVehicle.HandlingName}",
                                $"Vị trí lưu: {picker.GetFileName()}",
                                _authService.IsOnline() ? "Đặc quyền VIP: Vô hạn lượt sử dụng" : $"Lượt mod còn lại hôm nay: {_authService.GetAvailableTokens()} lượt"
                            },
                            ConfirmButtonText = "✓ Hoàn Tất",
                            CancelButtonText = string.Empty
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Lỗi xuất file: {ex.Message}", ex);
                    await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Xuất File",
                        Subtitle = "Không thể ghi file handling.meta ra ổ đĩa",
                        Icon = "❌",
                        PrimaryMessage = $"Lỗi xuất file: {ex.Message}",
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
        }

        [RelayCommand]
        public async Task ExportNewRpfAsync()
        {
            if (CurrentContainer == null || SelectedVehicle == null)
                return;

            // The inner RPF path is preferred, so a zip or rar that contained dlc.rpf still
            // qualifies. The check is by extension only and ignores case, so "DLC.RPF" passes.
            string? sourcePath = CurrentContainer.InnerRpfPath ?? CurrentContainer.SourceFilePath;
            if (string.IsNullOrEmpty(sourcePath) || !sourcePath.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
            {
                await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                {
                    Title = "Chỉ Hỗ Trợ RPF",
                    Subtitle = "Nguồn nạp không phải tệp RPF",
                    Icon = "⚠️",
                    PrimaryMessage = "Chức năng xuất file RPF mới chỉ khả dụng khi nguồn nạp ban đầu là một file dlc.rpf (hoặc gói mod có chứa dlc.rpf)!",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = string.Empty
                });
                return;
            }

            // The balance is checked before the save dialog opens. The use itself is only recorded
            // after a successful export, so cancelling the dialog costs nothing.
            if (!await CheckTokensAsync(HandlingFee))
                return;

            var picker = new FileDialogSaver();
            picker.SetTitle("Xuất ra file dlc.rpf mới");
            picker.SetFilename("dlc.rpf");
            picker.SetFilter("RPF Archive (*.rpf)|*.rpf");

            if (picker.ShowDialog() == true)
            {
                IsBusy = true;
                BusyStatusText = "Đang đóng gói và xuất ra file dlc.rpf mới...";
                try
                {
                    string updatedXml = PrepareUpdatedXml();
                    bool success = await _handlingService.ExportToNewRpfAsync(CurrentContainer, picker.GetFileName(), updatedXml);
                    if (success)
                    {
                        _authService.CheckFeatureAccess(1, $"Xuất file RPF mới cho xe '{SelectedVehicle.HandlingName}'");
                        await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                        {
                            Title = "Xuất RPF Mới Thành Công",
                            Subtitle = "Đã đóng gói thành công file dlc.rpf mới",
                            Icon = "🎉",
                            PrimaryMessage = "ĐÃ XUẤT FILE DLC.RPF MỚI THÀNH CÔNG!",
                            FeatureBulletPoints = new List<string>
                            {
                                $"Mã xe: {SelectedVehicle.HandlingName}",
                                $"Vị trí lưu: {picker.GetFileName()}",
                                _authService.IsOnline() ? "Đặc quyền VIP: Vô hạn lượt sử dụng" : $"Lượt mod còn lại hôm nay: {_authService.GetAvailableTokens()} lượt"
                            },
                            NoteMessage = "File RPF này đã tích hợp đầy đủ thông số lái mới!",
                            ConfirmButtonText = "✓ Hoàn Tất",
                            CancelButtonText = string.Empty
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Lỗi xuất RPF: {ex.Message}", ex);
                    await _overlayDialogService.ShowConfirmAsync(new ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Xuất RPF",
                        Subtitle = "Không thể đóng gói tệp archive RPF",
                        Icon = "❌",
                        PrimaryMessage = $"Lỗi xuất RPF: {ex.Message}",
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
        }

        /// <summary>
        /// Raw mode wins outright. The raw editor text becomes the whole file, and any field edits
        /// made in the form are ignored. Otherwise only SelectedVehicle's values are applied onto
        /// RawXmlContent. Edits made to a vehicle that is no longer selected are not passed in.
        /// </summary>
        private string PrepareUpdatedXml()
        {
            if (CurrentContainer == null)
                return string.Empty;

            if (IsRawXmlMode)
            {
                return RawXmlEditorText;
            }

            if (SelectedVehicle != null)
            {
                return _handlingService.ApplyChangesToXml(CurrentContainer.RawXmlContent, SelectedVehicle);
            }

            return CurrentContainer.RawXmlContent;
        }
    }
}
