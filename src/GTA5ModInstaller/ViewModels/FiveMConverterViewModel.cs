/*
 * Runs a two-way mod conversion screen. Mode 0 hands a picked package to IFiveMConverter, and mode
 * 1 hands a picked resource to IFiveMStoryConverter to build a story DLC. Each mode follows the
 * same path. A browse command passes the chosen path to a Process method, which disposes the
 * previous result and awaits the service, passing a callback that writes progress into
 * BusyStatusText. It then copies the result into bindable properties and collections and asks the
 * shared preview to load a model. Export commands write the user's edits back into the held result
 * before calling the service, and Clear commands dispose that result and reset the mode's
 * properties. Every conversion and export command first awaits EnsureStudioPermissionAsync.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GTA5ModInstaller.ViewModels
{
    /// <summary>
    /// ViewModel quản lý giao diện tìm, bung và tự động convert gói mod GTA Story Mode sang resource FiveM Standalone Script hoàn chỉnh.
    /// </summary>
    public partial class FiveMConverterViewModel : BaseViewModel
    {
        /// <summary>
        /// Mode 0 service: it produces _currentResult, exports it to a folder or ZIP, and releases
        /// it through CleanupConversion.
        /// </summary>
        private readonly IFiveMConverter _converterService;
        /// <summary>
        /// Mode 1 service: it produces _currentStoryResult, builds the dlc.rpf from it, and
        /// releases it through DisposeStoryResult.
        /// </summary>
        private readonly IFiveMStoryConverter _toStoryService;
        private readonly ILogger _logger;
        /// <summary>
        /// Optional. When it is null, the permission notice is logged instead of shown. Conversion
        /// failures in the Process methods then produce no dialog at all.
        /// </summary>
        private readonly OverlayDialogService? _overlayDialogService; // Modern Overlay UI modal
        /// <summary>
        /// Used only by SendToStoryAddonManagerAsync to resolve the main and addon manager view
        /// models. When it is null, that command does nothing after its file check.
        /// </summary>
        private readonly IServiceProvider? _serviceProvider;
        /// <summary>
        /// When null, EnsureStudioPermissionAsync lets every command through, while IsStudio still
        /// reports false.
        /// </summary>
        private readonly IAuthService? _authService;

        // Spawn Model Preview injection bridging story/FiveM conversion events to 3D Preview state
        [ObservableProperty]
        private GTA5ModInstaller.Avalonia.Preview.ViewModels.ModelPreview _preview = new GTA5ModInstaller.Avalonia.Preview.ViewModels.ModelPreview();

        /// <summary>
        /// Chooses the directory or file to load, picks the ped, weapon or vehicle loader from the
        /// loaded file lists and the mod type, and starts an asynchronous preview load. If the
        /// loader finds nothing in the chosen directory, it retries on the original path.
        /// </summary>
        private void TriggerPreviewLoadRequested(string path, string spawnName, string modType)
        {
            string loadTarget = path;

            // Automatically adapt the Preview loader target to the extracted working directory when it holds stream assets
            if (_currentResult != null && !string.IsNullOrWhiteSpace(_currentResult.TempWorkingDir) && Directory.Exists(_currentResult.TempWorkingDir))
            {
                // Switches the target to the extracted working directory only when its stream
                // subfolder holds at least one file directly (GetFiles is not recursive). For
                // example, a TempWorkingDir "C:\tmp\abc" holding "stream\car.yft" becomes the
                // target, while an empty stream folder leaves the target on the picked path.
                string streamDir = Path.Combine(_currentResult.TempWorkingDir, "stream");
                if (Directory.Exists(streamDir) && Directory.GetFiles(streamDir).Length > 0)
                {
                    loadTarget = _currentResult.TempWorkingDir;
                }
            }
            else if (_currentStoryResult != null && !string.IsNullOrWhiteSpace(_currentStoryResult.TempWorkingDir) && Directory.Exists(_currentStoryResult.TempWorkingDir))
            {
                // Reached only when the mode 0 result is absent or its working directory is blank
                // or missing on disk. So when both results are held, the mode 0 directory takes
                // precedence, even for a preview requested by mode 1.
                string streamDir = Path.Combine(_currentStoryResult.TempWorkingDir, "stream");
                if (Directory.Exists(streamDir) && Directory.GetFiles(streamDir).Length > 0)
                {
                    loadTarget = _currentStoryResult.TempWorkingDir;
                }
            }

            // Neither an existing file nor an existing directory means there is nothing to load,
            // so the preview is emptied instead of being left showing an earlier model.
            if (string.IsNullOrWhiteSpace(loadTarget) || (!System.IO.File.Exists(loadTarget) && !System.IO.Directory.Exists(loadTarget)))
            {
                Preview.Clear();
                return;
            }

            // A null spawn name becomes an empty string, so the loaders always receive a non-null,
            // trimmed value.
            string cleanSpawn = (spawnName ?? string.Empty).Trim();
            // Ped wins if either mode's stream list has any .ydd file, or the mod type mentions
            // Ped or Character, ignoring case. Because && binds tighter than ||, the null check
            // guards only the mod type test. Files still loaded in the other mode's lists also
            // count.
            bool isPedType = StreamFiles.Any(s => s.RelativePath.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase)) 
                          || StoryStreamFiles.Any(s => s.RelativePath.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase))
                          || !string.IsNullOrEmpty(modType) && (modType.Contains("Ped", StringComparison.OrdinalIgnoreCase) || modType.Contains("Character", StringComparison.OrdinalIgnoreCase));

            // Weapon applies only when the mod is not a ped. For example, a package with both .ydd
            // and .ydr files, or with mod type "Ped / Character", is loaded as a ped. A package
            // with only .ydr files, or with mod type "Weapon", is loaded as a weapon.
            bool isWeaponType = !isPedType && (StreamFiles.Any(s => s.RelativePath.EndsWith(".ydr", StringComparison.OrdinalIgnoreCase)) 
                             || StoryStreamFiles.Any(s => s.RelativePath.EndsWith(".ydr", StringComparison.OrdinalIgnoreCase))
                             || !string.IsNullOrEmpty(modType) && modType.Contains("Weapon", StringComparison.OrdinalIgnoreCase));

            // The preview receives a factory that takes a cancellation token and returns the
            // model. All three branches try loadTarget first and fall back to the original path
            // only when the first attempt returns null.
            Preview.LoadAsync((ct) => 
            {
                if (isPedType)
                {
                    var wModel = GTA5ModInstaller.Avalonia.Preview.Loader.VehicleModelLoader.LoadPedFromPath(loadTarget, cleanSpawn, ct);
                    // The retry happens only when the target was moved to a working directory and
                    // the original path still exists. This avoids loading the same path twice.
                    if (wModel == null && loadTarget != path)
                    {
                        if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path))
                            wModel = GTA5ModInstaller.Avalonia.Preview.Loader.VehicleModelLoader.LoadPedFromPath(path, cleanSpawn, ct);
                    }
                    return wModel;
                }
                else if (isWeaponType)
                {
                    var wModel = GTA5ModInstaller.Avalonia.Preview.Loader.VehicleModelLoader.LoadWeaponFromPath(loadTarget, cleanSpawn, ct);
                    if (wModel == null && loadTarget != path)
                    {
                        if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path))
                            wModel = GTA5ModInstaller.Avalonia.Preview.Loader.VehicleModelLoader.LoadWeaponFromPath(path, cleanSpawn, ct);
                    }
                    return wModel;
                }
                else
                {
                    // Every other case, including map types such as "Map / MLO", goes to the
                    // general LoadFromPath loader.
                    var model = GTA5ModInstaller.Avalonia.Preview.Loader.VehicleModelLoader.LoadFromPath(loadTarget, cleanSpawn, ct);
                    if (model == null && loadTarget != path)
                    {
                        if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path))
                            model = GTA5ModInstaller.Avalonia.Preview.Loader.VehicleModelLoader.LoadFromPath(path, cleanSpawn, ct);
                    }
                    return model;
                }
            });
        }

        /// <summary>
        /// Called by both Clear commands. Either one therefore empties the shared preview, even if
        /// the preview shows the other mode's model.
        /// </summary>
        private void ClearPreviewRequested()
        {
            Preview.Clear();
        }


        // Cờ chế độ chuyển đổi: 0 = Story -> FiveM Resource, 1 = FiveM Resource -> Story Mode
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsStoryToFiveMMode))]
        [NotifyPropertyChangedFor(nameof(IsFiveMToStoryMode))]
        private int _selectedConversionMode;

        /// <summary>
        /// Computed from SelectedConversionMode. Any value other than 0 or 1 makes both flags
        /// false.
        /// </summary>
        public bool IsStoryToFiveMMode => SelectedConversionMode == 0;
        public bool IsFiveMToStoryMode => SelectedConversionMode == 1;

        /// <summary>
        /// Switching modes only changes the flags. Results already loaded for either mode stay held
        /// and keep their temporary working directories.
        /// </summary>
        [RelayCommand]
        public void SetModeStoryToFiveM()
        {
            SelectedConversionMode = 0;
        }

        [RelayCommand]
        public void SetModeFiveMToStory()
        {
            SelectedConversionMode = 1;
        }

        /// <summary>
        /// Opened and closed only by the two commands below; nothing else in this class reads it.
        /// </summary>
        [ObservableProperty]
        private bool _isXmlModalOpen;

        [RelayCommand]
        public void OpenXmlModal()
        {
            IsXmlModalOpen = true;
        }

        [RelayCommand]
        public void CloseXmlModal()
        {
            IsXmlModalOpen = false;
        }

        // Validation bảo đảm Banner Story to Resource không bị cấn UI khi Story Spawn Name đang rỗng
        public bool HasStorySpawnName => !string.IsNullOrWhiteSpace(StorySpawnName);

        // ==========================================
        // CÁC THUỘC TÍNH QUẢN LÝ CHUYỂN ĐỔI STORY -> FIVEM RESOURCE (MODE 0)
        // ==========================================
        // Trạng thái gói mod FiveM Resource Story Mode đã load thành công
        [ObservableProperty]
        private bool _hasConvertedPackage;

        [ObservableProperty]
        private string _sourceFileName = string.Empty;

        [ObservableProperty]
        private string _sourceFilePath = string.Empty;

        /// <summary>
        /// Editable in the UI. On export it is written back into _currentResult, and a blank value
        /// keeps the name the service chose.
        /// </summary>
        [ObservableProperty]
        private string _resourceName = string.Empty;

        [ObservableProperty]
        private string _modType = string.Empty;

        /// <summary>
        /// This and the other counts below are copied from the conversion result and reset to zero
        /// by ClearLoadedPackage.
        /// </summary>
        [ObservableProperty]
        private int _modelsCount;

        [ObservableProperty]
        private int _vehicleModsCount;

        [ObservableProperty]
        private int _texturesCount;

        [ObservableProperty]
        private int _mapsCount;

        [ObservableProperty]
        private int _metasCount;

        [ObservableProperty]
        private int _totalFilesCount;

        [ObservableProperty]
        private string _totalSizeDisplay = string.Empty;

        /// <summary>
        /// Editable manifest text. Both export commands copy it into _currentResult before calling
        /// the service, so UI edits are what gets written.
        /// </summary>
        [ObservableProperty]
        private string _fxManifestContent = string.Empty;

        /// <summary>
        /// Set false when a new package starts processing and by ClearLoadedPackage; set true only
        /// after an export completes.
        /// </summary>
        [ObservableProperty]
        private bool _hasExported;

        /// <summary>
        /// Holds a folder path after a folder export, or a ZIP file path after a ZIP export.
        /// OpenExportFolder handles both forms.
        /// </summary>
        [ObservableProperty]
        private string _lastExportPath = string.Empty;

        [ObservableProperty]
        private string _exportSuccessMessage = string.Empty;

        // Danh sách các file thành phần hiển thị trực quan
        [ObservableProperty]
        private ObservableCollection<FiveMConvertedFile> _streamFiles = new ObservableCollection<FiveMConvertedFile>();

        [ObservableProperty]
        private ObservableCollection<FiveMConvertedFile> _vehicleModFiles = new ObservableCollection<FiveMConvertedFile>();

        [ObservableProperty]
        private ObservableCollection<FiveMConvertedFile> _dataFiles = new ObservableCollection<FiveMConvertedFile>();

        /// <summary>
        /// Holds the mode 0 result, including its temporary working directory. It is passed to
        /// CleanupConversion before being replaced or dropped. Export commands return early while
        /// it is null.
        /// </summary>
        private FiveMConversionResult? _currentResult;

        // ==========================================
        // CÁC THUỘC TÍNH QUẢN LÝ CHUYỂN ĐỔI FIVEM RESOURCE -> STORY MODE (MODE 1)
        // ==========================================
        [ObservableProperty]
        private bool _hasStoryConvertedPackage;

        [ObservableProperty]
        private string _storySourceFileName = string.Empty;

        [ObservableProperty]
        private string _storySourceFilePath = string.Empty;

        /// <summary>
        /// Editable DLC name. BuildStoryDlcAsync writes it back into _currentStoryResult, and a
        /// blank value keeps the service's name.
        /// </summary>
        [ObservableProperty]
        private string _storyDlcName = string.Empty;

        /// <summary>
        /// Filled from the result's spawn name. It is passed to the preview, and its changes also
        /// raise HasStorySpawnName.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasStorySpawnName))]
        private string _storySpawnName = string.Empty;

        /// <summary>
        /// SendToStoryAddonManagerAsync compares this string exactly to pick the addon manager
        /// category.
        /// </summary>
        [ObservableProperty]
        private string _storyModType = string.Empty;

        [ObservableProperty]
        private int _storyModelsCount;

        [ObservableProperty]
        private int _storyVehicleModsCount;

        [ObservableProperty]
        private int _storyTexturesCount;

        [ObservableProperty]
        private int _storyMapsCount;

        [ObservableProperty]
        private int _storyMetasCount;

        [ObservableProperty]
        private int _storyTotalFilesCount;

        [ObservableProperty]
        private string _storyTotalSizeDisplay = string.Empty;

        /// <summary>
        /// Read-only text copied from the result for display. It is cleared by
        /// ClearStoryLoadedPackage.
        /// </summary>
        [ObservableProperty]
        private string _contentXmlPreview = string.Empty;

        [ObservableProperty]
        private string _setup2XmlPreview = string.Empty;

        /// <summary>
        /// Copied from the result's HasEscrowProtection, with StoryEscrowWarning carrying the
        /// result's message. Nothing in this class blocks export based on it.
        /// </summary>
        [ObservableProperty]
        private bool _hasStoryEscrow;

        [ObservableProperty]
        private string _storyEscrowWarning = string.Empty;

        [ObservableProperty]
        private bool _hasExportedStoryDlc;

        /// <summary>
        /// Set to the path the service returns after a successful build.
        /// SendToStoryAddonManagerAsync requires this file to exist.
        /// </summary>
        [ObservableProperty]
        private string _exportedStoryDlcPath = string.Empty;

        [ObservableProperty]
        private string _exportStorySuccessMessage = string.Empty;

        // Danh sách các file Story thành phần hiển thị trực quan
        [ObservableProperty]
        private ObservableCollection<FiveMConvertedFile> _storyStreamFiles = new ObservableCollection<FiveMConvertedFile>();

        [ObservableProperty]
        private ObservableCollection<FiveMConvertedFile> _storyVehicleModFiles = new ObservableCollection<FiveMConvertedFile>();

        [ObservableProperty]
        private ObservableCollection<FiveMConvertedFile> _storyDataFiles = new ObservableCollection<FiveMConvertedFile>();

        /// <summary>
        /// Holds the mode 1 result. It is passed to DisposeStoryResult before being replaced or
        /// dropped, and BuildStoryDlcAsync returns early while it is null.
        /// </summary>
        private FiveMToStoryResult? _currentStoryResult;

        // ==========================================
        // QUẢN LÝ TRẠNG THÁI XỬ LÝ CHUNG (BUSY)
        // ==========================================
        [ObservableProperty]
        private bool _isBusy;

        /// <summary>
        /// Service callbacks overwrite this text during long operations, and each finally block
        /// clears it together with IsBusy.
        /// </summary>
        [ObservableProperty]
        private string _busyStatusText = string.Empty;

        /// <summary>
        /// Only the two converters and the logger are required; the last three dependencies change
        /// behavior when null, as noted on their fields.
        /// </summary>
        public FiveMConverterViewModel(IFiveMConverter converterService, IFiveMStoryConverter toStoryService, ILogger logger, OverlayDialogService? overlayDialogService = null, IServiceProvider? serviceProvider = null, IAuthService? authService = null)
        {
            _converterService = converterService;
            _toStoryService = toStoryService;
            _logger = logger;
            _overlayDialogService = overlayDialogService;
            _serviceProvider = serviceProvider;
            _authService = authService;
        }

        /// <summary>
        /// Reports false when no auth service was injected, even though the permission check then
        /// allows everything.
        /// </summary>
        public bool IsStudio => _authService?.IsStudio() ?? false;

        // CHẶN ĐIỀU KIỆN STUDIO BẮT BUỘC: TOÀN BỘ CHỨC NĂNG CHUYỂN ĐỔI FiveM (Mode 0 & 1) CHỈ DÀNH RIÊNG CHO PRO SHOP!
        private async Task<bool> EnsureStudioPermissionAsync()
        {
            // Blocks only when an auth service exists and reports a non-studio account. Returns
            // false once the notice dialog is dismissed, or once the warning has been logged when
            // no dialog service is present.
            if (_authService != null && !_authService.IsStudio())
            {
                if (_overlayDialogService != null)
                {
                    await _overlayDialogService.Confirm(new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                    {
                        Title = "Tính Năng Dành Riêng Cho Gói STUDIO",
                        Subtitle = "Chuyển Đổi Mod FiveM (Story ⇄ FiveM)",
                        Icon = "💎",
                        PrimaryMessage = "Chức năng Chuyển Đổi Mod FiveM là đặc quyền kỹ thuật số cao cấp nhất, chỉ dành riêng cho tài khoản gói Studio (Pro Shop).\n\nTài khoản Free và VIP Gamer không có quyền sử dụng tính năng này. Vui lòng nâng cấp lên gói Studio để sử dụng!",
                        ConfirmButtonText = "✓ Đã Hiểu"
                    });
                }
                else
                {
                    _logger.LogWarning("[💎 STUDIO ONLY] Chức năng Chuyển Đổi FiveM chỉ dành riêng cho tài khoản Studio (Pro Shop)!");
                }
                return false;
            }
            return true;
        }

        // ==========================================
        // LỆNH MODE 0: STORY -> FIVEM RESOURCE
        // ==========================================
        [RelayCommand]
        public async Task BrowsePackageAsync()
        {
            // The permission check runs here and again inside ProcessPackageAsync, because that
            // method is public and can be called directly.
            if (!await EnsureStudioPermissionAsync()) return;

            // CheckFileExists is off. ProcessPackageAsync then accepts the returned name if it is
            // either an existing file or an existing directory.
            var dialog = new FileDialogOpener
            {
                Title = "Chọn gói mod GTA 5 Story Mode (.zip, .rar, .7z, .rpf)",
                Filter = "Gói Mod GTA 5 (*.zip;*.rar;*.7z;*.rpf)|*.zip;*.rar;*.7z;*.rpf|All Files (*.*)|*.*",
                CheckFileExists = false
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.GetFileName()))
            {
                await ProcessPackageAsync(dialog.GetFileName());
            }
        }

        /// <summary>
        /// Returns silently when the path is blank or names neither a file nor a directory, before
        /// any busy state is set.
        /// </summary>
        public async Task ProcessPackageAsync(string filePath)
        {
            if (!await EnsureStudioPermissionAsync()) return;

            if (string.IsNullOrWhiteSpace(filePath) || (!File.Exists(filePath) && !Directory.Exists(filePath)))
                return;

            IsBusy = true;
            BusyStatusText = "Đang nạp và phân tích dữ liệu mod Story Mode...";
            // Clears the export flag first, so export state left over from the previous package
            // does not appear alongside the new one.
            HasExported = false;

            try
            {
                // Hủy package cũ nếu có
                if (_currentResult != null)
                {
                    // The old result is released before the new conversion starts. If conversion
                    // then throws, _currentResult stays null while the old bindable values remain,
                    // and the export commands return early.
                    _converterService.CleanupConversion(_currentResult);
                    _currentResult = null;
                }

                // The callback writes each status string from the service straight into
                // BusyStatusText.
                var result = await _converterService.ConvertFromFiveMAsync(filePath, status => BusyStatusText = status);

                _currentResult = result;
                SourceFilePath = filePath;
                SourceFileName = Path.GetFileName(filePath);
                ResourceName = result.ResourceName;
                ModType = result.ModType;
                ModelsCount = result.ModelsCount;
                VehicleModsCount = result.VehicleModsCount;
                TexturesCount = result.TexturesCount;
                MapsCount = result.MapsCount;
                MetasCount = result.MetasCount;
                TotalFilesCount = result.TotalFilesCount;
                TotalSizeDisplay = result.TotalSizeFormatted;
                FxManifestContent = result.FxManifestLuaContent;

                // Nạp danh sách tập tin đồ hoạ
                StreamFiles.Clear();
                // The existing collection instances are cleared and refilled rather than replaced,
                // so bindings to StreamFiles, VehicleModFiles and DataFiles keep the same objects.
                foreach (var s in result.StreamFiles) StreamFiles.Add(s);

                VehicleModFiles.Clear();
                foreach (var v in result.VehicleModFiles) VehicleModFiles.Add(v);

                DataFiles.Clear();
                foreach (var d in result.DataFiles) DataFiles.Add(d);

                // Set only after all lists are filled. The preview request that follows passes the
                // picked path, and since _currentResult was just set, its working directory is
                // used when its stream folder has files.
                HasConvertedPackage = true;
                _logger.LogInfo($"[FiveM Converter] Đã bóc tách thành công '{ResourceName}': {result.TotalFilesCount} tệp sẵn sàng xuất FiveM.");

                // KÍCH HOẠT TỰ ĐỘNG HÓA SPAWN-MODEL PREVIEW CHO GÓI MOD FIVEM
                TriggerPreviewLoadRequested(filePath, ResourceName, ModType);
            }
            catch (Exception ex)
            {
                // The exception message is shown in a dialog and nothing is logged. Without a
                // dialog service, the failure leaves no trace apart from the busy flag being
                // reset.
                if (_overlayDialogService != null)
                {
                    await _overlayDialogService.Confirm(new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Chuyển Đổi FiveM",
                        Subtitle = "Không thể phân tích gói mod",
                        Icon = "⚠️",
                        PrimaryMessage = ex.Message,
                        ConfirmButtonText = "✓ Đã Hiểu"
                    });
                }
            }
            finally
            {
                // Runs after success, failure and the awaited error dialog, so the busy state
                // always ends here.
                IsBusy = false;
                BusyStatusText = string.Empty;
            }
        }

        [RelayCommand]
        public async Task ExportToFolderAsync()
        {
            if (!await EnsureStudioPermissionAsync()) return;

            // Exporting needs a converted result; without one the command ends after the
            // permission check.
            if (_currentResult == null) return;

            var dialog = new FolderPicker
            {
                Title = "Chọn thư mục lưu Resource FiveM (ví dụ: resources/ trên server)"
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                IsBusy = true;
                BusyStatusText = "Đang xuất cấu trúc FiveM Resource (stream/, data/, fxmanifest.lua)...";

                try
                {
                    // Nạp lại các thiết lập tùy biến do người dùng sửa trên UI
                    _currentResult.ResourceName = string.IsNullOrWhiteSpace(ResourceName) ? _currentResult.ResourceName : ResourceName.Trim();
                    // Together with the line above, this copies the user's edits into the result.
                    // A blank ResourceName keeps the result's existing name.
                    _currentResult.FxManifestLuaContent = FxManifestContent;

                    // A false return leaves HasExported false and shows no message.
                    bool ok = await _converterService.InstallConvertedResourceAsync(_currentResult, dialog.SelectedPath, ResourceName);
                    if (ok)
                    {
                        // The reported path is the chosen folder plus the result's resource name.
                        // For example, "D:\server\resources" and "mycar" give
                        // "D:\server\resources\mycar".
                        LastExportPath = Path.Combine(dialog.SelectedPath, _currentResult.ResourceName);
                        HasExported = true;
                        ExportSuccessMessage = "Đã xuất thành công Resource vào:\n" + LastExportPath;
                    }
                }
                finally
                {
                    IsBusy = false;
                    BusyStatusText = string.Empty;
                }
            }
        }

        [RelayCommand]
        public async Task ExportToZipAsync()
        {
            if (!await EnsureStudioPermissionAsync()) return;

            if (_currentResult == null) return;

            // The suggested file name comes from the current ResourceName. For example, "mycar"
            // gives "mycar_FiveM.zip".
            string defaultName = $"{ResourceName}_FiveM.zip";
            var dialog = new FileDialogSaver
            {
                Title = "Lưu file nén ZIP FiveM Resource",
                Filter = "ZIP Archive (*.zip)|*.zip",
                InitialFileName = defaultName
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.GetFileName()))
            {
                IsBusy = true;
                BusyStatusText = "Đang đóng gói ZIP Resource FiveM...";

                try
                {
                    _currentResult.ResourceName = string.IsNullOrWhiteSpace(ResourceName) ? _currentResult.ResourceName : ResourceName.Trim();
                    _currentResult.FxManifestLuaContent = FxManifestContent;

                    // LastExportPath takes the path the service returns, which may differ from the
                    // name picked in the dialog.
                    string finalZip = await _converterService.PackageConvertedResourceAsync(_currentResult, dialog.GetFileName(), ResourceName);
                    LastExportPath = finalZip;
                    HasExported = true;
                    ExportSuccessMessage = "Đã đóng gói thành công file ZIP:\n" + LastExportPath;
                }
                finally
                {
                    IsBusy = false;
                    BusyStatusText = string.Empty;
                }
            }
        }

        [RelayCommand]
        public void OpenExportFolder()
        {
            // Does nothing until an export has recorded a path.
            if (string.IsNullOrEmpty(LastExportPath)) return;
            try
            {
                // A ZIP export stores a file path, so its parent directory is opened. For example,
                // "D:\out\mycar_FiveM.zip" opens "D:\out". A folder export path is opened as is.
                var folder = File.Exists(LastExportPath) ? Path.GetDirectoryName(LastExportPath) : LastExportPath;
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    // UseShellExecute must be true for Process.Start to open a directory through
                    // the shell instead of trying to run it as a program.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = folder,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures to open the folder are only logged as a warning; no dialog is shown.
                _logger.LogWarning("[FiveM Converter] Không thể mở thư mục: " + ex.Message);
            }
        }

        [RelayCommand]
        public void ClearLoadedPackage()
        {
            // Releases the held result first, then resets every mode 0 property and list so the
            // screen returns to its empty state.
            if (_currentResult != null)
            {
                _converterService.CleanupConversion(_currentResult);
                _currentResult = null;
            }

            // Clears the shared preview even if it was showing a model from mode 1.
            ClearPreviewRequested();

            HasConvertedPackage = false;
            SourceFileName = string.Empty;
            SourceFilePath = string.Empty;
            ResourceName = string.Empty;
            ModType = string.Empty;
            ModelsCount = 0;
            VehicleModsCount = 0;
            TexturesCount = 0;
            MapsCount = 0;
            MetasCount = 0;
            TotalFilesCount = 0;
            TotalSizeDisplay = string.Empty;
            FxManifestContent = string.Empty;
            StreamFiles.Clear();
            VehicleModFiles.Clear();
            DataFiles.Clear();
            HasExported = false;
            LastExportPath = string.Empty;
        }

        // ==========================================
        // LỆNH MODE 1: FIVEM RESOURCE -> STORY MODE
        // ==========================================
        [RelayCommand]
        public async Task BrowseStoryPackageAsync()
        {
            // Same flow as mode 0, but the picked path goes to ProcessStoryPackageAsync, which
            // repeats the permission check.
            if (!await EnsureStudioPermissionAsync()) return;

            // Unlike the mode 0 picker, this filter has no .rpf entry. Folders or files are still
            // accepted later if they exist.
            var dialog = new FileDialogOpener
            {
                Title = "Chọn thư mục hoặc file nén FiveM Resource (.zip, .rar, .7z)",
                Filter = "Gói Mod FiveM (*.zip;*.rar;*.7z)|*.zip;*.rar;*.7z|Tất cả tệp (*.*)|*.*",
                CheckFileExists = false
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.GetFileName()))
            {
                await ProcessStoryPackageAsync(dialog.GetFileName());
            }
        }

        /// <summary>
        /// Mirrors ProcessPackageAsync for mode 1. It returns silently on a blank or missing path
        /// and releases the previous story result before converting.
        /// </summary>
        public async Task ProcessStoryPackageAsync(string filePath)
        {
            if (!await EnsureStudioPermissionAsync()) return;

            if (string.IsNullOrWhiteSpace(filePath) || (!File.Exists(filePath) && !Directory.Exists(filePath)))
                return;

            IsBusy = true;
            BusyStatusText = "Đang nạp và phân tích dữ liệu Resource FiveM...";
            HasExportedStoryDlc = false;

            try
            {
                // Hủy dlc Story cũ nếu có
                if (_currentStoryResult != null)
                {
                    // If the new conversion throws, _currentStoryResult stays null while the old
                    // bindable values remain, and BuildStoryDlcAsync returns early.
                    _toStoryService.DisposeStoryResult(_currentStoryResult);
                    _currentStoryResult = null;
                }

                var result = await _toStoryService.ConvertToStoryModeAsync(filePath, status => BusyStatusText = status);

                _currentStoryResult = result;
                StorySourceFilePath = filePath;
                StorySourceFileName = Path.GetFileName(filePath);
                StoryDlcName = result.DlcName;
                // Setting this also raises HasStorySpawnName, which reports whether the spawn name
                // has any non-blank text.
                StorySpawnName = result.SpawnName;
                StoryModType = result.ModType;
                StoryModelsCount = result.ModelsCount;
                StoryVehicleModsCount = result.VehicleModsCount;
                StoryTexturesCount = result.TexturesCount;
                StoryMapsCount = result.MapsCount;
                StoryMetasCount = result.MetasCount;
                StoryTotalFilesCount = result.TotalFilesCount;
                StoryTotalSizeDisplay = result.TotalSizeFormatted;

                // Nạp nội dung file XML Story Mode chuẩn
                ContentXmlPreview = result.ContentXmlPreview;
                Setup2XmlPreview = result.Setup2XmlPreview;
                // Escrow information is only copied for display here.
                HasStoryEscrow = result.HasEscrowProtection;
                StoryEscrowWarning = result.EscrowWarningMessage;

                // Nạp danh sách tập tin đồ hoạ Story Mode
                StoryStreamFiles.Clear();
                foreach (var s in result.StreamFiles) StoryStreamFiles.Add(s);

                StoryVehicleModFiles.Clear();
                foreach (var v in result.VehicleModFiles) StoryVehicleModFiles.Add(v);

                StoryDataFiles.Clear();
                foreach (var d in result.DataFiles) StoryDataFiles.Add(d);

                // Set after all lists are filled. The preview call that follows uses
                // StorySpawnName and StoryModType.
                HasStoryConvertedPackage = true;
                _logger.LogInfo($"[FiveM to Story] Đã bóc tách thành công '{StoryDlcName}': {result.TotalFilesCount} tệp sẵn sàng đóng gói dlc.rpf.");

                // KÍCH HOẠT TỰ ĐỘNG HÓA SPAWN-MODEL PREVIEW CHO FIVEM -> STORY DLC
                TriggerPreviewLoadRequested(filePath, StorySpawnName, StoryModType);
            }
            catch (Exception ex)
            {
                // As in mode 0, failures are shown in a dialog only, without logging.
                if (_overlayDialogService != null)
                {
                    await _overlayDialogService.Confirm(new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                    {
                        Title = "Lỗi Phân Tích FiveM",
                        Subtitle = "Không thể bóc tách gói FiveM",
                        Icon = "⚠️",
                        PrimaryMessage = ex.Message,
                        ConfirmButtonText = "✓ Đã Hiểu"
                    });
                }
            }
            finally
            {
                IsBusy = false;
                BusyStatusText = string.Empty;
            }
        }

        [RelayCommand]
        public async Task BuildStoryDlcAsync()
        {
            if (!await EnsureStudioPermissionAsync()) return;

            // Building needs a story result; without one the command ends after the permission
            // check.
            if (_currentStoryResult == null) return;

            var dialog = new FolderPicker
            {
                Title = "Chọn thư mục xuất gói DLC Add-on (ví dụ: Desktop hoặc thư mục Mods)"
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                IsBusy = true;
                BusyStatusText = $"Đang đóng gói file dlc.rpf chuẩn cho '{StoryDlcName}'...";

                try
                {
                    // A blank StoryDlcName keeps the result's own name; otherwise the trimmed text
                    // replaces it.
                    _currentStoryResult.DlcName = string.IsNullOrWhiteSpace(StoryDlcName) ? _currentStoryResult.DlcName : StoryDlcName.Trim();

                    // Gọi hàm export dlc.rpf chính hãng truyền callback cập nhật tiến trình trực tiếp vào UI
                    string rpfPath = await _toStoryService.BuildStoryDlcAsync(_currentStoryResult, dialog.SelectedPath, StoryDlcName, status => BusyStatusText = status);

                    // The recorded path is the one the service returns. It becomes the input for
                    // OpenStoryExportFolder and SendToStoryAddonManagerAsync.
                    ExportedStoryDlcPath = rpfPath;
                    HasExportedStoryDlc = true;
                    ExportStorySuccessMessage = "ĐÃ ĐÓNG GÓI THÀNH CÔNG DLC.RPF TẠI:\n" + ExportedStoryDlcPath;

                    // Hiển thị hộp thoại thông báo hoàn tất
                    if (_overlayDialogService != null)
                    {
                        // The success dialog is awaited inside the try, so IsBusy stays true until
                        // the user dismisses it.
                        await _overlayDialogService.Confirm(new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                        {
                            Title = "Đóng Gói DLC.RPF Thành Công!",
                            Subtitle = $"Gói Add-on '{StoryDlcName}' đã sẵn sàng",
                            Icon = "🎉",
                            PrimaryMessage = $"Đã tạo hoàn chỉnh file dlc.rpf tại:\n{ExportedStoryDlcPath}\n\nBạn có thể nạp ngay vào Addon Manager hoặc mở thư mục.",
                            ConfirmButtonText = "✓ Tuyệt Vời"
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the Process methods, build failures are logged as errors as well as
                    // shown.
                    _logger.LogError("[FiveM to Story] Lỗi đóng gói dlc.rpf: " + ex.Message, null);
                    if (_overlayDialogService != null)
                    {
                        await _overlayDialogService.Confirm(new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                        {
                            Title = "Lỗi Đóng Gói dlc.rpf",
                            Subtitle = "Quá trình tạo dlc.rpf thất bại",
                            Icon = "❌",
                            PrimaryMessage = ex.Message,
                            ConfirmButtonText = "✓ Đóng"
                        });
                    }
                }
                finally
                {
                    // Runs after either dialog closes, or directly when no dialog service is
                    // present.
                    IsBusy = false;
                    BusyStatusText = string.Empty;
                }
            }
        }

        [RelayCommand]
        public void OpenStoryExportFolder()
        {
            // Same folder logic as OpenExportFolder: a dlc.rpf file path opens its parent
            // directory, and a directory path opens itself.
            if (string.IsNullOrEmpty(ExportedStoryDlcPath)) return;
            try
            {
                var folder = File.Exists(ExportedStoryDlcPath) ? Path.GetDirectoryName(ExportedStoryDlcPath) : ExportedStoryDlcPath;
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = folder,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures to open the folder are only logged as a warning; no dialog is shown.
                _logger.LogWarning("[FiveM to Story] Không thể mở thư mục: " + ex.Message);
            }
        }

        [RelayCommand]
        public async Task SendToStoryAddonManagerAsync()
        {
            if (!await EnsureStudioPermissionAsync()) return;

            // Requires a built dlc.rpf that still exists on disk, so a file deleted after the
            // build also stops the command here.
            if (string.IsNullOrEmpty(ExportedStoryDlcPath) || !File.Exists(ExportedStoryDlcPath))
            {
                if (_overlayDialogService != null)
                {
                    await _overlayDialogService.Confirm(new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                    {
                        Title = "Chưa Có File dlc.rpf",
                        Subtitle = "Vui lòng đóng gói dlc.rpf trước khi nạp",
                        Icon = "⚠️",
                        PrimaryMessage = "Vui lòng bấm 'Đóng Gói dlc.rpf' trước khi chuyển sang Addon Manager.",
                        ConfirmButtonText = "✓ Đã Hiểu"
                    });
                }
                return;
            }

            // Without a service provider the command ends silently after the file check.
            if (_serviceProvider != null)
            {
                try
                {
                    // GetService returns null for unregistered types. Both view models must
                    // resolve before anything changes.
                    var mainVM = _serviceProvider.GetService<MainViewModel>();
                    var addonManagerVM = _serviceProvider.GetService<AddonManagerViewModel>();

                    if (mainVM != null && addonManagerVM != null)
                    {
                        // 1. Chuyển sang tab Addon Manager
                        mainVM.CurrentTab = "AddonManager";

                        // 2. Kích hoạt tải dlc.rpf vào danh mục tương ứng trong Addon Manager
                        if (StoryModType == "Map / MLO")
                        {
                            // Exact, case-sensitive matches on StoryModType choose the addon
                            // manager sub-view and drop handler. Any other value, empty included,
                            // falls through to VEHICLES.
                            addonManagerVM.SelectSubView("MAPS");
                            addonManagerVM.ProcessAddonMapDropAsync(new[] { ExportedStoryDlcPath });
                        }
                        else if (StoryModType == "Ped / Character")
                        {
                            addonManagerVM.SelectSubView("PEDS");
                            addonManagerVM.ProcessPedDropAsync(new[] { ExportedStoryDlcPath });
                        }
                        else if (StoryModType == "Weapon")
                        {
                            addonManagerVM.SelectSubView("WEAPONS");
                            addonManagerVM.ProcessWeaponDropAsync(new[] { ExportedStoryDlcPath });
                        }
                        else
                        {
                            addonManagerVM.SelectSubView("VEHICLES");
                            addonManagerVM.ProcessAddonDropAsync(new[] { ExportedStoryDlcPath });
                        }

                        // The log line is written once the tab and category are set and the drop
                        // handler has been called.
                        _logger.LogInfo($"[FiveM to Story] Đã tự động chuyển sang Addon Manager với gói '{ExportedStoryDlcPath}'!");
                    }
                }
                catch (Exception ex)
                {
                    // Failures while switching to the addon manager are only logged as a warning.
                    _logger.LogWarning("[FiveM to Story] Không thể chuyển sang Addon Manager: " + ex.Message);
                }
            }
        }

        [RelayCommand]
        public void ClearStoryLoadedPackage()
        {
            // Releases the held story result first, then resets every mode 1 property and list,
            // including ExportedStoryDlcPath. After that, SendToStoryAddonManagerAsync refuses
            // until a new build completes.
            if (_currentStoryResult != null)
            {
                _toStoryService.DisposeStoryResult(_currentStoryResult);
                _currentStoryResult = null;
            }

            ClearPreviewRequested();

            HasStoryConvertedPackage = false;
            StorySourceFileName = string.Empty;
            StorySourceFilePath = string.Empty;
            StoryDlcName = string.Empty;
            StorySpawnName = string.Empty;
            StoryModType = string.Empty;
            StoryModelsCount = 0;
            StoryVehicleModsCount = 0;
            StoryTexturesCount = 0;
            StoryMapsCount = 0;
            StoryMetasCount = 0;
            StoryTotalFilesCount = 0;
            StoryTotalSizeDisplay = string.Empty;
            ContentXmlPreview = string.Empty;
            Setup2XmlPreview = string.Empty;
            HasStoryEscrow = false;
            // Escrow state is reset together with the rest of the mode 1 state, so a warning from
            // one package cannot carry over to the next.
            StoryEscrowWarning = string.Empty;
            HasExportedStoryDlc = false;
            ExportedStoryDlcPath = string.Empty;
            ExportStorySuccessMessage = string.Empty;
            StoryStreamFiles.Clear();
            StoryVehicleModFiles.Clear();
            StoryDataFiles.Clear();
        }
    }
}
