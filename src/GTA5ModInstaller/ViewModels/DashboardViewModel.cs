/*
 * Drives a GTA 5 mod-installer dashboard by turning a game health report into counters, a circular
 * gauge and status labels, and by counting DLC packs, scripts and history entries from the game
 * folder. A background loop checks every 1.5 seconds whether a conflicting game process runs,
 * flips IsGameRunning and patches the matching check in the stored report. Commands cover crash
 * diagnosis and history, killing game processes, opening folders, launching the game or LSPDFR
 * with optional custom executables remembered in small text files next to the app, and moving mods
 * in and out of isolation. Most long actions share the inherited IsBusy flag, and each action that
 * re-runs the health check clears IsBusy first so the check's re-entry guard lets it through.
 * Where CurrentGame is null, most methods fall back to the locator's SelectedInstall.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Localization;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels;

public partial class DashboardViewModel : BaseViewModel
{
    private readonly IGameDoctor _doctorService;
    private readonly CrashDiagnosisService _crashDiagnosticService;
    private readonly IGameLocator _gameDetectionService;
    private readonly IGameLauncher _launcherService;
    private readonly IAuthService _authService;
    private readonly ILogger _logger;
    private readonly OverlayDialogService _overlayDialogService;
    private readonly IScriptHookUpdater _shvUpdateService;
    /// <summary>
    /// One-shot flag for this view model instance: once the missing core mods dialog has been
    /// queued, later health checks skip it even if mods are still missing.
    /// </summary>
    private bool _hasNotifiedMissingCoreMods = false;
    /// <summary>
    /// Non-null only while the process watcher loop is running; StartGameWatcher uses it as its
    /// single-instance guard and StopGameWatcher resets it to null so the loop can be started
    /// again.
    /// </summary>
    private System.Threading.CancellationTokenSource? _gameWatcherCts;

    [ObservableProperty]
    private GameInstallInfo? _currentGame;

    [ObservableProperty]
    private GameDoctorReport? _doctorReport;

    [ObservableProperty]
    private bool _isGameRunning;

    [ObservableProperty]
    private string _gtaProcessStatusTitle = "GTA 5 Sẵn Sàng";

    [ObservableProperty]
    private string _gtaProcessStatusDesc = string.Empty;

    [ObservableProperty]
    private string _gtaProcessBadgeText = "Sẵn Sàng";

    [ObservableProperty]
    private string _gtaProcessBadgeBg = "#1510B981";

    [ObservableProperty]
    private string _gtaProcessBadgeFg = "#10B981";

    [ObservableProperty]
    private string _gtaProcessBadgeBorder = "#10B981";

    [ObservableProperty]
    private string _gtaProcessIcon = "🖥️";

    [ObservableProperty]
    private bool _isDiagnosing;

    [ObservableProperty]
    private string _diagnosticProgressStep = "Đang khởi tạo chẩn đoán...";

    [ObservableProperty]
    private double _diagnosticProgressValue = 25;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private int _coreModsCount;

    [ObservableProperty]
    private int _totalDlcPacks;

    [ObservableProperty]
    private int _totalVehiclesInstalled;

    [ObservableProperty]
    private int _addonVehiclesCount;

    [ObservableProperty]
    private int _replaceVehiclesCount;

    [ObservableProperty]
    private int _totalScriptsInstalled;

    [ObservableProperty]
    private int _installedModsHistoryCount;

    /// <summary>
    /// Starts at 3, the most the statistics scan can count, because it only counts the three
    /// adjusters; the first scan overwrites it, and it drops to 0 when no valid game folder exists.
    /// </summary>
    [ObservableProperty]
    private int _activePatchesCount = 3;

    [ObservableProperty]
    private string _driveLetter = "C";

    [ObservableProperty]
    private string _targetAsiName = "OpenIV.asi";

    [ObservableProperty]
    private string _doctorSummaryText = "Chưa kiểm tra hệ thống";

    [ObservableProperty]
    private string _shopName = "DEMO GARAGE";

    [ObservableProperty]
    private string _shopSlogan = "CHUYÊN GIA CÀI ĐẶT MOD GTA 5 CHUYÊN NGHIỆP - TỐI ƯU FPS & KHÔNG CRASH";

    [ObservableProperty]
    private string _shopHotline = "Hotline / Zalo: 0900.xxx.xxx";

    [ObservableProperty]
    private int _totalCoreModsCount = 5;

    [ObservableProperty]
    private int _passedChecksCount;

    /// <summary>
    /// Default divisor of 10, also used as the fallback whenever the report has no checks, so the
    /// gauge math never divides by zero.
    /// </summary>
    [ObservableProperty]
    private int _totalChecksCount = 10;

    [ObservableProperty]
    private int _warningChecksCount;

    [ObservableProperty]
    private bool _hasOpenIvAsi;

    [ObservableProperty]
    private bool _hasHeapAdjuster;

    [ObservableProperty]
    private bool _hasPackfileAdjuster;

    [ObservableProperty]
    private bool _hasModkitAdjuster;

    [ObservableProperty]
    private bool _hasShvFull;

    [ObservableProperty]
    private bool _hasScriptHookVDotNet;

    [ObservableProperty]
    private bool _hasWritePermissions;

    [ObservableProperty]
    private double _freeDiskSpaceGb;

    [ObservableProperty]
    private bool _hasSufficientDiskSpace;

    public ObservableCollection<DashboardModItemModel> CoreModActionItems { get; } = new ObservableCollection<DashboardModItemModel>();

    /// <summary>
    /// Stroke dash pair for the circular gauge, the filled share first and the gap second; the
    /// initial pair holds only until UpdateDoctorGauge first runs.
    /// </summary>
    [ObservableProperty] private DoubleCollection _doctorGaugeDashArray = new DoubleCollection { 12, 100 };
    [ObservableProperty] private string _doctorSafetyTitle = "Chẩn Đoán Tổng Thể";
    [ObservableProperty] private string _doctorSafetyStatus = "Hệ thống an toàn 100%";
    [ObservableProperty] private string _doctorSafetyFg = "#10B981";
    [ObservableProperty] private string _doctorSafetyDesc = "Sẵn sàng nạp các gói mod.";
    [ObservableProperty] private double _diskSpacePercent = 75;
    [ObservableProperty] private double _healthCheckPercent = 77;
    [ObservableProperty] private string _lastCrashTimeText = "Chưa có sự cố gần đây";
    [ObservableProperty] private string _lastCrashStatusText = "Sẵn sàng (An toàn)";
    [ObservableProperty] private string _lastCrashStatusFg = "#15803D";

    /// <summary>
    /// The toolkit calls these hooks only when the new value differs from the old one, so the gauge
    /// and process badge refresh automatically as the counts or the running flag change.
    /// </summary>
    partial void OnPassedChecksCountChanged(int value) => UpdateDoctorGauge();
    partial void OnTotalChecksCountChanged(int value) => UpdateDoctorGauge();
    partial void OnIsGameRunningChanged(bool value) => UpdateGameProcessDisplay();

    /// <summary>
    /// Maps the passed-check ratio to the gauge and to one of three label sets. Example: 8 of 10
    /// passed gives 0.8, dash pair {80, 20}, amber text and the status "8/10"; 5 of 10 gives 0.5,
    /// the red set and a fault count of 10 − 5 = 5.
    /// </summary>
    private void UpdateDoctorGauge()
    {
        int passed = this.PassedChecksCount;
        // A zero or negative total is replaced by 10, so a report with no checks still yields a
        // finite ratio.
        int total = this.TotalChecksCount > 0 ? this.TotalChecksCount : 10;
        // Clamping keeps the ratio inside 0..1 even if passed ever exceeds total, so the two dash
        // segments never go negative.
        double percent = Math.Clamp((double)passed / total, 0.0, 1.0);
        double pct = percent * 100;
        
        this.DoctorGaugeDashArray = new DoubleCollection { pct, 100 - pct };

        // Thresholds are inclusive: exactly 9 of 10 is green and exactly 7 of 10 is amber;
        // anything below 0.70 falls into the red branch.
        if (percent >= 0.90)
        {
            this.DoctorSafetyTitle = L.Tr("Dashboard.DoctorSafetyTitle", "Chẩn Đoán Tổng Thể");
            this.DoctorSafetyStatus = L.Tr("Dashboard.DoctorSafetyStatus", "Hệ thống an toàn 100%");
            this.DoctorSafetyFg = "#10B981";
            this.DoctorSafetyDesc = L.Tr("Dashboard.DoctorSafetyDesc", "Sẵn sàng nạp các gói mod.");
        }
        else if (percent >= 0.70)
        {
            this.DoctorSafetyTitle = L.Tr("Dashboard.DoctorSafetyTitle", "Chẩn Đoán Tổng Thể");
            this.DoctorSafetyStatus = string.Format(L.Tr("Dashboard.DoctorSafetyWarn", "Đạt chuẩn {0}/{1} tiêu chí"), passed, total);
            this.DoctorSafetyFg = "#D97706";
            this.DoctorSafetyDesc = L.Tr("Dashboard.DoctorSafetyWarnDesc", "Có một số cảnh báo cần lưu ý.");
        }
        else
        {
            this.DoctorSafetyTitle = L.Tr("Dashboard.DoctorSafetyFixTitle", "Cần Khắc Phục");
            this.DoctorSafetyStatus = string.Format(L.Tr("Dashboard.DoctorSafetyFixStatus", "Phát hiện lỗi ({0} mục)"), total - passed);
            this.DoctorSafetyFg = "#DC2626";
            this.DoctorSafetyDesc = L.Tr("Dashboard.DoctorSafetyFixDesc", "Cần bổ sung các file nền tảng quan trọng.");
        }
    }

    public DashboardViewModel(
        IGameDoctor doctorService,
        CrashDiagnosisService crashDiagnosticService,
        IGameLocator gameDetectionService,
        IGameLauncher launcherService,
        IAuthService authService,
        ILogger logger,
        OverlayDialogService overlayDialogService,
        IScriptHookUpdater shvUpdateService)
    {
        _doctorService = doctorService;
        _crashDiagnosticService = crashDiagnosticService;
        _gameDetectionService = gameDetectionService;
        _launcherService = launcherService;
        _authService = authService;
        _logger = logger;
        _overlayDialogService = overlayDialogService;
        _shvUpdateService = shvUpdateService;
        
        // The locked-account callback can fire off the UI thread, so the branding refresh is
        // posted to the app dispatcher rather than run inline.
        _authService.AddAccountLockedHandler(() => AppHost.Instance?.Dispatcher?.Post(() => RefreshBranding()));
        // On a language change the localized labels are rebuilt; posting fails silently when no
        // dispatcher exists, and the direct call after the try still refreshes the process labels
        // in that case.
        L.Changed += () =>
        {
            try
            {
                AppHost.Instance?.Dispatcher?.Post(() =>
                {
                    UpdateModIsolationDisplay();
                    UpdateGameProcessDisplay();
                });
            }
            catch { }
            UpdateGameProcessDisplay(); // Gọi để refresh nhãn trạng thái trên Dashboard
        };
        // Branding, process labels and the watcher start in the constructor so the dashboard shows
        // valid text before InitializeAsync runs.
        RefreshBranding();
        UpdateGameProcessDisplay();
        StartGameWatcher();
    }

    /// <summary>
    /// Whitespace-only session fields count as empty, so each blank shop name, slogan or hotline
    /// falls back to its built-in default text independently.
    /// </summary>
    public void RefreshBranding()
    {
        var session = _authService.GetCurrentSession();
        ShopName = !string.IsNullOrWhiteSpace(session.ShopName) ? session.ShopName : "DEMO GARAGE";
        ShopSlogan = !string.IsNullOrWhiteSpace(session.ShopSlogan) ? session.ShopSlogan : "CHUYÊN GIA CÀI ĐẶT MOD GTA 5 CHUYÊN NGHIỆP - TỐI ƯU FPS & KHÔNG CRASH";
        ShopHotline = !string.IsNullOrWhiteSpace(session.ShopHotline) ? session.ShopHotline : "Hotline / Zalo: 0900.xxx.xxx";
    }

    /// <summary>
    /// Order matters: the game is picked before isolation, health and statistics read it. The
    /// separate statistics call still runs if the health check returned early because IsBusy was
    /// held, and the watcher start is a no-op when the constructor already started it.
    /// </summary>
    public async Task InitializeAsync()
    {
        RefreshBranding();
        CurrentGame = _gameDetectionService.SelectedInstall;
        CheckModIsolationStatus();
        await RunDoctorCheckAsync();
        await RefreshRealModStatisticsAsync();
        await RefreshLastCrashDisplayAsync();
        StartGameWatcher();
        LoadCustomLaunchExes();
    }

    /// <summary>
    /// Copies the health report into flat properties, derives drive letter, core-mod count, check
    /// counts and percentages, refreshes isolation and statistics, then may queue up to two
    /// background dialogs. Errors are only logged, and the finally block always releases IsBusy and
    /// clears the status text.
    /// </summary>
    [RelayCommand]
    public async Task RunDoctorCheckAsync()
    {
        // Re-entry guard: returns at once while a check or action holds IsBusy, so the actions that
        // re-check afterwards release it first.
        if (IsBusy) return;
        IsBusy = true;
        StatusMessage = "Đang kiểm tra hệ thống & môi trường game...";

        try
        {
            CurrentGame = _gameDetectionService.SelectedInstall;
            var report = await _doctorService.DiagnoseGameAsync(CurrentGame);
            DoctorReport = report;

            IsGameRunning = DoctorReport.IsGameRunning;
            HasOpenIvAsi = DoctorReport.HasOpenIvAsi;
            HasHeapAdjuster = DoctorReport.HasHeapAdjuster;
            HasPackfileAdjuster = DoctorReport.HasPackfileAdjuster;
            HasModkitAdjuster = DoctorReport.HasModkitAdjuster;
            // The full ScriptHookV item counts as present only when both dinput8 and ScriptHookV
            // are reported.
            HasShvFull = DoctorReport.HasDinput8 && DoctorReport.HasScriptHookV;
            HasScriptHookVDotNet = DoctorReport.HasScriptHookVDotNet;
            HasWritePermissions = DoctorReport.HasWritePermissions;

            FreeDiskSpaceGb = DoctorReport.FreeDiskSpaceGb;
            HasSufficientDiskSpace = DoctorReport.HasSufficientDiskSpace;

            if (CurrentGame != null && !string.IsNullOrEmpty(CurrentGame.GamePath))
            {
                try
                {
                    // Example: a game path under D:\Games gives the root "D:\", which trims to
                    // "D"; an empty root falls back to "C", and a path that throws leaves the
                    // previous letter in place.
                    var root = System.IO.Path.GetPathRoot(CurrentGame.GamePath);
                    DriveLetter = !string.IsNullOrEmpty(root) ? root.TrimEnd('\\', ':') : "C";
                }
                catch { }
                // The ASI name shown to the user depends on whether the install is the Enhanced
                // edition.
                TargetAsiName = CurrentGame.IsEnhanced ? "OpenRPF.asi" : "OpenIV.asi";
            }

            // Five independent flags give a count from 0 to 5; the summary text and the
            // missing-mods dialog both compare against exactly 5.
            int coreCount = 0;
            if (HasScriptHookVDotNet) coreCount++;
            if (HasShvFull) coreCount++;
            if (HasHeapAdjuster) coreCount++;
            if (HasPackfileAdjuster) coreCount++;
            if (HasModkitAdjuster) coreCount++;

            CoreModsCount = coreCount;
            TotalCoreModsCount = 5;

            PassedChecksCount = DoctorReport.Checks.Count(c => c.IsPassed);
            // An empty check list uses 10 as total, so with zero passed the warning count becomes
            // 10 and the gauge shows the red state.
            TotalChecksCount = DoctorReport.Checks.Count > 0 ? DoctorReport.Checks.Count : 10;
            WarningChecksCount = TotalChecksCount - PassedChecksCount;

            // Free space is scaled against 200 GB and clamped to 10..100: 50 GB gives 25, 300 GB
            // gives 100, and 5 GB would give 2.5 but shows 10.
            DiskSpacePercent = Math.Clamp((FreeDiskSpaceGb / 200.0) * 100.0, 10, 100);
            HealthCheckPercent = TotalChecksCount > 0 ? ((double)PassedChecksCount / TotalChecksCount) * 100.0 : 80.0;
            // The explicit call matters because the change hooks stay silent when the passed and
            // total counts come out equal to their previous values.
            UpdateDoctorGauge(); // Đồng bộ lại Gauge hình vòng tròn

            if (CoreModsCount == 5)
                DoctorSummaryText = L.Tr("Dashboard.DoctorSafetySafe", "Hệ thống đạt chuẩn an toàn 100% (Đã cài đủ 5/5 Mod nền tảng & chống văng)!");
            else
                DoctorSummaryText = string.Format(L.Tr("Dashboard.DoctorSafetyMissing", "Bộ Mod & Chống Văng: Đã cài {0}/5 mục. Cần bổ sung để tránh crash."), CoreModsCount);

            CheckModIsolationStatus();

            // Cập nhật thống kê thật sự từ ổ cứng & lịch sử mod
            await RefreshRealModStatisticsAsync();

            // =======================================================
            // THÔNG BÁO TỰ ĐỘNG THÔNG MINH & CÚ CHUỘT TẠI TAB CHÍNH
            // =======================================================
            // 1. Cảnh báo thiếu Core Mods (So khớp chính xác 5/5 thành phần)
            if (CoreModsCount < 5 && !_hasNotifiedMissingCoreMods)
            {
                // The flag is set before the dialog task starts, so a second health check running
                // meanwhile cannot queue a duplicate dialog.
                _hasNotifiedMissingCoreMods = true;
                // Chạy ngầm hiển thị Overlay Dialog để trải nghiệm mượt mà, không lag Dashboard
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    var config = new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                    {
                        Title = L.Tr("Dashboard.MissingCoreModsTitle", "Thiết Lập Bộ Mod Cơ Bản"),
                        Subtitle = L.Tr("Dashboard.MissingCoreModsSubtitle", "Cảnh Báo Thiếu Thành Phần Nền Tảng"),
                        Icon = "⚠️",
                        PrimaryMessage = L.Tr("Dashboard.MissingCoreModsMsg", "Phần mềm phát hiện game của bạn chưa cài đặt đầy đủ 5 thành phần Core Mod & Chống Crash (ScriptHookV, ScriptHookVDotNet, HeapAdjuster, PackfileLimitAdjuster, ModkitLimitAdjuster).\n\nNếu không cài đặt, các bản mod xe và đồ họa sẽ KHÔNG nhận hoặc gây văng game ngay khi vào màn hình load."),
                        FeatureBulletPoints = new System.Collections.Generic.List<string>
                        {
                            string.Format(L.Tr("Dashboard.MissingCoreModsBullet1", "Trạng thái hiện tại: Đã có {0}/5 thành phần chuẩn."), CoreModsCount),
                            L.Tr("Dashboard.MissingCoreModsBullet2", "Tự động chống văng khi mod nhiều xe (Heap & Packfile)."),
                            L.Tr("Dashboard.MissingCoreModsBullet3", "Nạp các file RPF và Script mod an toàn 100%.")
                        },
                        NoteMessage = L.Tr("Dashboard.MissingCoreModsNote", "Bạn có muốn chuyển sang Tab Mod Cơ Bản để cài đặt đầy đủ ngay bây giờ không?"),
                        ConfirmButtonText = L.Tr("Dashboard.GoToCoreModsBtn", "⚡ Đến Tab Mod Cơ Bản"),
                        CancelButtonText = L.Tr("Notice.Postpone", "✕ Để Sau")
                    };

                    // This await runs on a thread-pool task, so the dashboard method has already
                    // finished; a confirm navigates to the core mods page from that task.
                    bool go = await _overlayDialogService.Confirm(config);
                    if (go) GoToCoreMods();
                });
            }

            // The update dialog is not guarded by a one-shot flag; it is queued on any health
            // check where the repository copy is newer and HasPendingUpdate returns false.
            var shvComparison = _shvUpdateService.CompareScriptHookVersions(CurrentGame);
            if (shvComparison.RepoIsNewer && !_shvUpdateService.HasPendingUpdate())
            {
                // SetAutoUpdate(true) is called before the dialog appears, and the dialog then
                // waits one second before building its text.
                _shvUpdateService.SetAutoUpdate(true);
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(1000);

                    var config = new GTA5ModInstaller.Models.ModernConfirmDialogConfig
                    {
                        Title = L.Tr("Dashboard.OutdatedShvTitle", "Phát Hiện ScriptHookV.dll Đã Cũ"),
                        Subtitle = L.Tr("Dashboard.OutdatedShvSubtitle", "Phiên Bản Trong Game Cần Được Cập Nhật"),
                        Icon = "⚡",
                        PrimaryMessage = string.Format(
                            L.Tr("Dashboard.OutdatedShvMsg", "Phiên bản ScriptHookV.dll trong game của bạn ({0}) đã cũ hơn phiên bản chuẩn có trong Tool ({1}).\n\nBạn hãy vào Tab Mod Cơ Bản để bấm cài lại script, đảm bảo các bản mod hoạt động ổn định và không bị văng game!"),
                            shvComparison.InstalledVersionString,
                            shvComparison.RepoVersionString),
                        FeatureBulletPoints = new System.Collections.Generic.List<string>
                        {
                            string.Format(L.Tr("Dashboard.OutdatedShvBullet1", "Bản hiện tại trong game: {0}"), shvComparison.InstalledVersionString),
                            string.Format(L.Tr("Dashboard.OutdatedShvBullet2", "Bản mới nhất trong kho Tool: {0}"), shvComparison.RepoVersionString),
                            L.Tr("Dashboard.OutdatedShvBullet3", "Thẻ ScriptHookV.dll trong Tab Mod Cơ Bản đang nhấp nháy viền cam để bạn cập nhật.")
                        },
                        NoteMessage = L.Tr("Dashboard.OutdatedShvNote", "Ghi chú: Tool không tự ý thay đổi file game của bạn nếu bạn chưa xác nhận. Hãy vào Tab Mod Cơ Bản để bấm Cài Lại."),
                        ConfirmButtonText = L.Tr("Dashboard.GoToCoreModsBtn", "⚡ Đến Tab Mod Cơ Bản"),
                        CancelButtonText = L.Tr("Notice.Postpone", "✕ Để Sau")
                    };

                    bool go = await _overlayDialogService.Confirm(config);
                    if (go) GoToCoreMods();
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Lỗi khi chạy Game Doctor: {ex.Message}", ex);
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }

    [RelayCommand]
    public void GoToCoreMods()
    {
        // Navigation only happens when the host's current state is a MainViewModel; otherwise the
        // command does nothing.
        if (AppHost.Instance?.State?.Value is MainViewModel mainViewModel)
        {
            mainViewModel.NavigateTo("CoreMods");
        }
    }

    /// <summary>
    /// Rebuilds the counters from disk and from the history file; any unexpected error is logged as
    /// a warning and leaves the counters partly updated.
    /// </summary>
    public async Task RefreshRealModStatisticsAsync()
    {
        try
        {
            var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
            // A missing or non-existent game folder resets every counter, including the patch
            // count, to zero before returning.
            if (game == null || string.IsNullOrEmpty(game.GamePath) || !Directory.Exists(game.GamePath))
            {
                TotalDlcPacks = 0;
                TotalVehiclesInstalled = 0;
                AddonVehiclesCount = 0;
                ReplaceVehiclesCount = 0;
                TotalScriptsInstalled = 0;
                InstalledModsHistoryCount = 0;
                ActivePatchesCount = 0;
                return;
            }

            // 1. Đếm DLC packs
            int dlcCount = 0;
            var dlcPacksDir = Path.Combine(game.GamePath, "mods", "update", "x64", "dlcpacks");
            if (Directory.Exists(dlcPacksDir))
            {
                dlcCount = Directory.GetDirectories(dlcPacksDir).Length;
            }
            TotalDlcPacks = dlcCount;

            // 2. Đếm Scripts (.asi, .dll, .cs trong thư mục scripts)
            int scriptsCount = 0;
            try
            {
                // Root-level .asi files and the .dll, .cs and .asi files directly inside the
                // scripts folder are added together; a read error keeps whatever count was reached
                // so far.
                var asiFiles = Directory.GetFiles(game.GamePath, "*.asi");
                scriptsCount += asiFiles.Length;

                var scriptsDir = Path.Combine(game.GamePath, "scripts");
                if (Directory.Exists(scriptsDir))
                {
                    var files = Directory.GetFiles(scriptsDir, "*.*");
                    scriptsCount += files.Count(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".asi", StringComparison.OrdinalIgnoreCase));
                }
            }
            catch { }
            TotalScriptsInstalled = scriptsCount;

            // 3. Đếm Vehicles (Addon & Replace) từ Mod History JSON Tool
            int historyCount = 0;
            int addonVehicles = 0;
            int replaceVehicles = 0;
            // The history file is read from the game folder itself; a missing file or bad JSON
            // leaves all three history counts at zero.
            string historyPath = Path.Combine(game.GamePath, "history.json");
            if (File.Exists(historyPath))
            {
                try
                {
                    var json = await File.ReadAllTextAsync(historyPath);
                    var history = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<ModHistoryItem>>(json);
                    if (history != null)
                    {
                        historyCount = history.Count;
                        // The two counts are not exclusive: an entry counts as addon when its type
                        // is AddonDlc or it has any XML modifications, so a Replace entry with XML
                        // changes is counted in both.
                        addonVehicles = history.Count(m => m.ModType == GTA5ModInstaller.Models.Enums.ModType.AddonDlc || (m.XmlModifications != null && m.XmlModifications.Count > 0));
                        replaceVehicles = history.Count(m => m.ModType == GTA5ModInstaller.Models.Enums.ModType.Replace);
                    }
                }
                catch { }
            }
            InstalledModsHistoryCount = historyCount;
            AddonVehiclesCount = addonVehicles;
            ReplaceVehiclesCount = replaceVehicles;

            TotalVehiclesInstalled = addonVehicles + replaceVehicles;

            // 4. Tính số bản vá hệ thống đang hoạt động (Core Patches)
            int patches = 0;
            // Counts only the three adjusters, so the value ranges from 0 to 3; ScriptHookV and
            // the .NET hook are left out.
            if (HasHeapAdjuster) patches++;
            if (HasPackfileAdjuster) patches++;
            if (HasModkitAdjuster) patches++;
            ActivePatchesCount = patches;
        }
        catch (Exception ex)
        {
            _logger.LogWarning($"Lỗi quét thống kê mod: {ex.Message}");
        }
    }

    /// <summary>
    /// Shows a staged progress bar while the crash service runs, stores the result in the
    /// last-crash labels, opens the report overlay, then reloads the labels from the crash history.
    /// </summary>
    [RelayCommand]
    public async Task DiagnoseCrashAsync()
    {
        // The guard uses IsDiagnosing rather than IsBusy, but setting IsBusy here also makes any
        // health check started meanwhile return at once.
        if (IsDiagnosing) return;
        IsDiagnosing = true;
        IsBusy = true;
        StatusMessage = L.Tr("Diagnose.StatusMessage", "Đang phân tích sự cố văng game...");

        try
        {
            DiagnosticProgressStep = L.Tr("Diagnose.Step1", "Đang quét Windows Event Log (Application Error ID 1000)...");
            DiagnosticProgressValue = 25;
            // The first two steps only update the label and progress value with short fixed
            // pauses; the step-three label stays visible while the real diagnostics run.
            await Task.Delay(250);

            DiagnosticProgressStep = L.Tr("Diagnose.Step2", "Đang kiểm tra nhật ký ScriptHookV, ScriptHookVDotNet & LSPDFR...");
            DiagnosticProgressValue = 50;
            await Task.Delay(250);

            DiagnosticProgressStep = L.Tr("Diagnose.Step3", "Đang kiểm toán tệp dlclist.xml, gameconfig & bộ nhớ RPF...");
            DiagnosticProgressValue = 75;
            var result = await _crashDiagnosticService.RunDiagnosticsAsync(CurrentGame, false);

            DiagnosticProgressValue = 100;
            DiagnosticProgressStep = L.Tr("Diagnose.StepComplete", "Hoàn tất phân tích!");
            await Task.Delay(200);

            IsDiagnosing = false;

            if (result.HasCrashDetected)
            {
                // Times are formatted as hour, minute, day and month with no year; a crash result
                // without a time uses the current clock instead.
                LastCrashTimeText = result.CrashTime.HasValue ? result.CrashTime.Value.ToString("HH:mm - dd/MM") : DateTime.Now.ToString("HH:mm - dd/MM");
                LastCrashStatusText = $"Lỗi: {result.FaultModuleName}";
                LastCrashStatusFg = "#EF4444";
            }
            else
            {
                LastCrashTimeText = DateTime.Now.ToString("HH:mm - dd/MM");
                LastCrashStatusText = L.Tr("Dashboard.Stable", "Sẵn sàng (An toàn)");
                LastCrashStatusFg = "#15803D";
            }

            // HIỂN THỊ POPUP HIỆN ĐẠI MỚI
            await _overlayDialogService.ReportCrash(result, CurrentGame?.GamePath);

            // Cập nhật lại nhãn lần sự cố gần nhất trên Dashboard
            await RefreshLastCrashDisplayAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError($"Lỗi khi chẩn đoán văng game: {ex.Message}", ex);
        }
        finally
        {
            IsDiagnosing = false;
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }

    [RelayCommand]
    public async Task ViewCrashHistoryAsync()
    {
        try
        {
            await _overlayDialogService.ShowCrashHistory(CurrentGame?.GamePath);

            // Sau khi đóng popup lịch sử, tự động cập nhật lại nhãn lần sự cố cuối cùng trên Dashboard
            await RefreshLastCrashDisplayAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError($"Lỗi khi mở nhật ký lịch sử sự cố: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Uses the first history entry as the most recent crash; an empty or null list restores the
    /// stable labels, and an exception leaves the labels untouched.
    /// </summary>
    public async Task RefreshLastCrashDisplayAsync()
    {
        try
        {
            var entries = await _crashDiagnosticService.GetRecentCrashHistoryAsync(CurrentGame?.GamePath);
            if (entries != null && entries.Count > 0)
            {
                var latest = entries[0];
                LastCrashTimeText = latest.ShortTime;
                LastCrashStatusText = $"Lỗi: {latest.DisplayCulprit}";
                LastCrashStatusFg = "#EF4444";
            }
            else
            {
                LastCrashTimeText = L.Tr("Dashboard.NoRecentCrash", "Chưa có sự cố gần đây");
                LastCrashStatusText = L.Tr("Dashboard.Stable", "Sẵn sàng (An toàn)");
                LastCrashStatusFg = "#15803D";
            }
        }
        catch { }
    }

    /// <summary>
    /// Runs the process check, then waits 1.5 seconds, until the token is cancelled; check errors
    /// are swallowed so one failure does not end the loop.
    /// </summary>
    public void StartGameWatcher()
    {
        if (_gameWatcherCts != null) return;

        _gameWatcherCts = new System.Threading.CancellationTokenSource();
        var ct = _gameWatcherCts.Token;

        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    await CheckGameProcessRealtimeAsync();
                }
                catch { }

                try
                {
                    // Passing the token to the delay lets a stop request end the wait at once, and
                    // the resulting cancellation exception breaks the loop.
                    await System.Threading.Tasks.Task.Delay(1500, ct);
                }
                catch (System.OperationCanceledException)
                {
                    break;
                }
            }
        }, ct);
    }

    /// <summary>
    /// Cancelling, disposing and clearing the source lets a later StartGameWatcher call pass its
    /// guard and start a fresh loop.
    /// </summary>
    public void StopGameWatcher()
    {
        if (_gameWatcherCts != null)
        {
            _gameWatcherCts.Cancel();
            _gameWatcherCts.Dispose();
            _gameWatcherCts = null;
        }
    }

    private bool CheckGameProcessRunning()
    {
        return _launcherService.IsConflictingProcessRunning();
    }

    /// <summary>
    /// Runs the process query on the thread pool and acts only when the result differs from
    /// IsGameRunning, so steady state does no property or report writes.
    /// </summary>
    public async Task CheckGameProcessRealtimeAsync()
    {
        try
        {
            bool currentlyRunning = await Task.Run(() => CheckGameProcessRunning());

            if (IsGameRunning != currentlyRunning)
            {
                IsGameRunning = currentlyRunning;
                UpdateGameProcessDisplay();

                if (DoctorReport != null)
                {
                    DoctorReport.IsGameRunning = currentlyRunning;

                    // The status check is found by a title prefix; if no title matches, the check
                    // itself stays unchanged but the counts below are still recomputed from the
                    // list.
                    var gameStatusCheck = DoctorReport.Checks?.Find(c =>
                        c.Title.StartsWith("Trạng thái", StringComparison.OrdinalIgnoreCase));

                    if (gameStatusCheck != null)
                    {
                        gameStatusCheck.IsPassed = !currentlyRunning;
                        gameStatusCheck.IsWarning = currentlyRunning;
                        gameStatusCheck.Description = currentlyRunning ? "Game đang chạy! Cần đóng game trước khi cài mod." : "Game đã đóng.";
                        gameStatusCheck.Recommendation = currentlyRunning ? "Bấm 'Tắt Game Ngay' trước khi can thiệp RPF." : "Sẵn sàng";
                    }

                    // Cập nhật lại tổng số check passed và warning
                    if (DoctorReport.Checks != null)
                    {
                        // Only the passed and warning counts and the health percentage change;
                        // TotalChecksCount stays as the last full health check set it, and the
                        // gauge follows through the change hook.
                        PassedChecksCount = DoctorReport.Checks.Count(c => c.IsPassed);
                        WarningChecksCount = TotalChecksCount - PassedChecksCount;
                        HealthCheckPercent = TotalChecksCount > 0 ? (double)PassedChecksCount / TotalChecksCount * 100.0 : 80.0;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning($"Lỗi kiểm tra tiến trình game thời gian thực: {ex.Message}");
        }
    }

    /// <summary>
    /// Both branches set every badge property, so a language change or state flip never leaves a
    /// mix of running and ready values; the colours use eight-digit ARGB hex with alpha first.
    /// </summary>
    public void UpdateGameProcessDisplay()
    {
        if (IsGameRunning)
        {
            GtaProcessIcon = "🔴";
            GtaProcessStatusTitle = L.Tr("Dashboard.GtaRunning", "GTA 5 Đang Chạy");
            GtaProcessStatusDesc = string.Empty;
            GtaProcessBadgeText = L.Tr("Dashboard.Running", "Đang Chạy");
            GtaProcessBadgeBg = "#26EF4444";
            GtaProcessBadgeFg = "#F87171";
            GtaProcessBadgeBorder = "#EF4444";
        }
        else
        {
            GtaProcessIcon = "🖥️";
            GtaProcessStatusTitle = L.Tr("Dashboard.GtaReady", "GTA 5 Sẵn Sàng");
            GtaProcessStatusDesc = string.Empty;
            GtaProcessBadgeText = L.Tr("Dashboard.Ready", "Sẵn Sàng");
            GtaProcessBadgeBg = "#1510B981";
            GtaProcessBadgeFg = "#10B981";
            GtaProcessBadgeBorder = "#10B981";
        }
    }

    /// <summary>
    /// Asks the crash service to pause monitoring for 25 seconds before killing processes, then
    /// re-checks the process state at once instead of waiting for the next watcher tick.
    /// </summary>
    [RelayCommand]
    public async Task KillGameProcessesAsync()
    {
        try
        {
            _crashDiagnosticService.RequestStopMonitoring(TimeSpan.FromSeconds(25));
            IsBusy = true;
            StatusMessage = "Đang đóng các tiến trình GTA 5...";
            await _doctorService.KillGameProcessesAsync();

            await CheckGameProcessRealtimeAsync();
            // IsBusy must be cleared here or the following health check would hit its re-entry
            // guard and return without running. There is no catch, so a kill failure still runs
            // the finally and then reaches the caller.
            IsBusy = false;
            await RunDoctorCheckAsync();
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }

    [RelayCommand]
    public void OpenGameDirectory()
    {
        if (CurrentGame != null && Directory.Exists(CurrentGame.GamePath))
        {
            // Shell execution with a folder path opens it in the system file browser; nothing
            // happens if the folder does not exist.
            Process.Start(new ProcessStartInfo
            {
                FileName = CurrentGame.GamePath,
                UseShellExecute = true
            });
        }
    }

    [RelayCommand]
    public void OpenModsDirectory()
    {
        if (CurrentGame != null)
        {
            // The mods folder is created on demand so the shell always has a folder to open.
            if (!Directory.Exists(CurrentGame.ModsPath))
            {
                Directory.CreateDirectory(CurrentGame.ModsPath);
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = CurrentGame.ModsPath,
                UseShellExecute = true
            });
        }
    }

    [ObservableProperty]
    private bool _isModsIsolated;

    [ObservableProperty]
    private string _modIsolationTitle = "TẮT MOD (CHƠI ONLINE)";

    [ObservableProperty]
    private string _modIsolationSubtitle = "Cách ly mod an toàn 100% để vào GTA Online";

    [ObservableProperty]
    private string _modIsolationBadge = "MOD ĐANG BẬT";

    [ObservableProperty]
    private string _modIsolationIcon = "🛡️";

    [ObservableProperty]
    private string _modIsolationAccentColor = "#EF4444";

    [ObservableProperty]
    private string _modIsolationBgColor = "#14EF4444";

    [ObservableProperty]
    private string _modIsolationBorderColor = "#50EF4444";

    [ObservableProperty]
    private string _launchGameBadgeText = "GTA V";

    [ObservableProperty]
    private string _launchGameDescText = "Chơi mod an toàn";

    [ObservableProperty]
    private string _launchLspdfrBadgeText = "RPH";

    [ObservableProperty]
    private string _launchLspdfrDescText = "Tuần tra cảnh sát";

    /// <summary>
    /// Isolation state is read from disk each time; a null game passes a null path into
    /// IsolationFiles.HasIsolatedContent.
    /// </summary>
    public void CheckModIsolationStatus()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        IsModsIsolated = IsolationFiles.HasIsolatedContent(game?.GamePath);
        UpdateModIsolationDisplay();
    }

    /// <summary>
    /// When mods are isolated the card offers to restore them, otherwise it offers to isolate them;
    /// the title, colours and badge swap together.
    /// </summary>
    public void UpdateModIsolationDisplay()
    {
        if (IsModsIsolated)
        {
            ModIsolationTitle = L.Tr("Dashboard.EnableModsTitle", "BẬT LẠI MOD (CHƠI OFFLINE)");
            ModIsolationSubtitle = L.Tr("Dashboard.EnableModsSub", "Khôi phục toàn bộ mod, xe & script về lại game gốc");
            ModIsolationBadge = L.Tr("Dashboard.OnlineSafeBadge", "ONLINE READY");
            ModIsolationIcon = "🌐";
            ModIsolationAccentColor = "#10B981"; // Xanh lá emerald
            ModIsolationBgColor = "#1510B981";
            ModIsolationBorderColor = "#10B981";
        }
        else
        {
            ModIsolationTitle = L.Tr("Dashboard.DisableModsTitle", "TẮT MOD (CHƠI ONLINE)");
            ModIsolationSubtitle = L.Tr("Dashboard.DisableModsSub", "Cách ly mod an toàn 100% để vào GTA Online");
            ModIsolationBadge = L.Tr("Dashboard.ModsActiveBadge", "MOD ĐANG BẬT");
            ModIsolationIcon = "🛡️";
            ModIsolationAccentColor = "#EF4444"; // Đỏ cảnh báo
            ModIsolationBgColor = "#14EF4444";
            ModIsolationBorderColor = "#50EF4444";
        }
    }

    /// <summary>
    /// A cached path is applied only when the game has no custom executable yet and the cached file
    /// still exists, so a stale cache entry is ignored. Read errors are swallowed and the labels
    /// are refreshed either way.
    /// </summary>
    public void LoadCustomLaunchExes()
    {
        try
        {
            var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
            if (game != null)
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string launchCachePath = Path.Combine(appDir, "last_launch_exe.txt");
                if (File.Exists(launchCachePath) && string.IsNullOrWhiteSpace(game.CustomLaunchExePath))
                {
                    string savedPath = File.ReadAllText(launchCachePath).Trim();
                    if (File.Exists(savedPath))
                    {
                        game.CustomLaunchExePath = savedPath;
                    }
                }

                string lspdfrCachePath = Path.Combine(appDir, "last_lspdfr_exe.txt");
                if (File.Exists(lspdfrCachePath) && string.IsNullOrWhiteSpace(game.CustomLspdfrExePath))
                {
                    string savedPath = File.ReadAllText(lspdfrCachePath).Trim();
                    if (File.Exists(savedPath))
                    {
                        game.CustomLspdfrExePath = savedPath;
                    }
                }
            }
        }
        catch { }

        UpdateLaunchButtonLabels();
    }

    /// <summary>
    /// A custom executable shows its file name only if the path is set and the file exists now;
    /// otherwise the default labels return, even though the stored path is kept.
    /// </summary>
    public void UpdateLaunchButtonLabels()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game == null)
        {
            LaunchGameBadgeText = "GTA V";
            LaunchGameDescText = L.Tr("Dashboard.LaunchGtaDesc", "Chơi mod an toàn");
            LaunchLspdfrBadgeText = "RPH";
            LaunchLspdfrDescText = L.Tr("Dashboard.LaunchLspdfrDesc", "Tuần tra cảnh sát");
            return;
        }

        if (!string.IsNullOrWhiteSpace(game.CustomLaunchExePath) && File.Exists(game.CustomLaunchExePath))
        {
            LaunchGameBadgeText = Path.GetFileName(game.CustomLaunchExePath);
            LaunchGameDescText = $"Tùy chọn: {Path.GetFileName(game.CustomLaunchExePath)}";
        }
        else
        {
            LaunchGameBadgeText = "GTA V";
            LaunchGameDescText = L.Tr("Dashboard.LaunchGtaDesc", "Chơi mod an toàn");
        }

        if (!string.IsNullOrWhiteSpace(game.CustomLspdfrExePath) && File.Exists(game.CustomLspdfrExePath))
        {
            LaunchLspdfrBadgeText = Path.GetFileName(game.CustomLspdfrExePath);
            LaunchLspdfrDescText = $"Tùy chọn: {Path.GetFileName(game.CustomLspdfrExePath)}";
        }
        else
        {
            LaunchLspdfrBadgeText = "RPH";
            LaunchLspdfrDescText = L.Tr("Dashboard.LaunchLspdfrDesc", "Tuần tra cảnh sát");
        }
    }

    [RelayCommand]
    public async Task LaunchGameAsync()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game == null || string.IsNullOrWhiteSpace(game.GamePath))
        {
            _logger.LogError(L.Tr("Log.SelectGameFirst", "Vui lòng chọn hoặc trỏ đường dẫn game trước khi khởi động!"), null);
            return;
        }

        // The three true flags are passed to LaunchAsync unchanged; this method does not use its
        // result.
        await _launcherService.LaunchAsync(game, true, true, true);
    }

    [RelayCommand]
    public void SelectLaunchExe()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game == null || string.IsNullOrWhiteSpace(game.GamePath))
        {
            _logger.LogError("Vui lòng trỏ đường dẫn game trước khi chọn file khởi động!", null);
            return;
        }

        // The filter lists executables and batch files first with an all-files fallback, and the
        // dialog opens in the game folder.
        var dialog = new FileDialogOpener
        {
            Title = "Chọn File Khởi Động GTA 5 Tùy Chỉnh (*.exe, *.bat)",
            InitialDirectory = game.GamePath,
            Filter = "File thực thi (*.exe;*.bat)|*.exe;*.bat|Tất cả tệp (*.*)|*.*",
            Multiselect = false
        };

        // ShowDialog returns a nullable bool, so only an explicit true applies the choice; cancel
        // leaves the previous path untouched.
        if (dialog.ShowDialog() == true)
        {
            string selectedPath = dialog.GetFileName();
            game.CustomLaunchExePath = selectedPath;
            _logger.LogSuccess($"[✓] Đã chỉ định file khởi động game: {Path.GetFileName(selectedPath)} ({selectedPath})");

            // Lưu vào file cache nhanh ngoài exe
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string cachePath = Path.Combine(appDir, "last_launch_exe.txt");
                // The path is stored in a text file beside the app so LoadCustomLaunchExes can
                // restore it next session; a write failure still keeps the choice for this
                // session.
                File.WriteAllText(cachePath, selectedPath);
            }
            catch { }

            UpdateLaunchButtonLabels();
        }
    }

    [RelayCommand]
    public void ResetLaunchExe()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game != null)
        {
            // Clearing the property and deleting the cache file together keep the next session
            // from restoring the old executable.
            game.CustomLaunchExePath = null;
            _logger.LogInfo("[✓] Đã đặt lại file khởi động về mặc định (PlayGTAV.exe / GTA5.exe).");

            // Xóa file cache nhanh ngoài exe
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string cachePath = Path.Combine(appDir, "last_launch_exe.txt");
                if (File.Exists(cachePath)) File.Delete(cachePath);
            }
            catch { }

            UpdateLaunchButtonLabels();
        }
    }

    [RelayCommand]
    public async Task LaunchLspdfrAsync()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game == null || string.IsNullOrWhiteSpace(game.GamePath))
        {
            _logger.LogError(L.Tr("Log.SelectGameFirstLspdfr", "Vui lòng chọn hoặc trỏ đường dẫn game trước khi khởi động LSPDFR!"), null);
            return;
        }

        // Uses the launcher's default options; the hint dialog appears only on failure and only
        // when neither a valid custom path nor RAGEPluginHook.exe in the game root exists.
        bool success = await _launcherService.LaunchAsync(game);
        if (!success)
        {
            bool hasCustomPath = !string.IsNullOrWhiteSpace(game.CustomLspdfrExePath) && File.Exists(game.CustomLspdfrExePath);
            bool hasDefaultFile = File.Exists(Path.Combine(game.GamePath, "RAGEPluginHook.exe"));

            if (!hasCustomPath && !hasDefaultFile)
            {
                // The dialog's yes or no answer is ignored; it serves only as a notice.
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "Thông Báo LSPDFR",
                    Subtitle = "Không Tìm Thấy RAGEPluginHook",
                    PrimaryMessage = $"Không tìm thấy file RAGEPluginHook.exe trong thư mục game:\n{game.GamePath}\n\n" +
                                     "Bạn có thể chuột phải vào nút 'LSPDFR' để chọn file .exe khởi động tùy chỉnh hoặc cài đặt RPH vào thư mục game!",
                    ConfirmButtonText = "✓ Đã Hiểu",
                    CancelButtonText = "Đóng"
                });
            }
        }
    }

    [RelayCommand]
    public void SelectLspdfrExe()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game == null || string.IsNullOrWhiteSpace(game.GamePath))
        {
            _logger.LogError("Vui lòng trỏ đường dẫn game trước khi chọn file khởi động LSPDFR!", null);
            return;
        }

        var dialog = new FileDialogOpener
        {
            Title = "Chọn File Khởi Động LSPDFR Tùy Chỉnh (*.exe)",
            InitialDirectory = game.GamePath,
            Filter = "File thực thi (*.exe)|*.exe|Tất cả tệp (*.*)|*.*",
            Multiselect = false
        };

        if (dialog.ShowDialog() == true)
        {
            string selectedPath = dialog.GetFileName();
            // Same flow as the game executable choice, but stored in its own cache file and
            // limited to .exe files in the primary filter.
            game.CustomLspdfrExePath = selectedPath;
            _logger.LogSuccess($"[✓] Đã chỉ định file khởi động LSPDFR: {Path.GetFileName(selectedPath)} ({selectedPath})");

            // Lưu vào file cache nhanh ngoài exe
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string cachePath = Path.Combine(appDir, "last_lspdfr_exe.txt");
                File.WriteAllText(cachePath, selectedPath);
            }
            catch { }

            UpdateLaunchButtonLabels();
        }
    }

    [RelayCommand]
    public void ResetLspdfrExe()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        if (game != null)
        {
            // Clears the custom LSPDFR path and removes its cache file; the button labels then
            // fall back to the defaults.
            game.CustomLspdfrExePath = null;
            _logger.LogInfo("[✓] Đã đặt lại file khởi động LSPDFR về mặc định (RAGEPluginHook.exe).");

            // Xóa file cache nhanh ngoài exe
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string cachePath = Path.Combine(appDir, "last_lspdfr_exe.txt");
                if (File.Exists(cachePath)) File.Delete(cachePath);
            }
            catch { }

            UpdateLaunchButtonLabels();
        }
    }

    /// <summary>
    /// Moves mods out of the game folder when they are active and puts them back when isolated,
    /// choosing the direction from IsModsIsolated, then re-reads the state from disk and refreshes
    /// statistics and the health check.
    /// </summary>
    [RelayCommand]
    public async Task ToggleModIsolationAsync()
    {
        var game = CurrentGame ?? _gameDetectionService.SelectedInstall;
        // The folder must exist on disk, not just be set, because the isolation helpers work
        // directly on its contents.
        if (game == null || string.IsNullOrWhiteSpace(game.GamePath) || !Directory.Exists(game.GamePath))
        {
            _logger.LogError("Vui lòng chọn hoặc trỏ đường dẫn game trước!", null);
            return;
        }

        // Kiểm tra nếu GTA 5 đang chạy
        if (_launcherService.IsConflictingProcessRunning())
        {
            _logger.LogWarning("Vui lòng đóng GTA 5 trước khi thao tác bật / tắt cách ly mod!");
            bool wantsToKill = await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
            {
                Title = L.Tr("Dashboard.CloseGameFirstTitle", "Game Đang Chạy"),
                Subtitle = L.Tr("Dashboard.CloseGameFirstSub", "Cần đóng game trước khi thao tác"),
                PrimaryMessage = L.Tr("Dashboard.CloseGameFirstMsg", "GTA 5 đang chạy. Bạn có muốn đóng game ngay để chuyển đổi chế độ không?"),
                ConfirmButtonText = L.Tr("Dashboard.KillGame", "🛑 Đóng Game"),
                CancelButtonText = L.Tr("Notice.Postpone", "✕ Để Sau")
            });

            if (!wantsToKill) return;
            await KillGameProcessesAsync();
        }

        IsBusy = true;
        try
        {
            if (!IsModsIsolated)
            {
                // Bật Cách Ly (Tắt mod cho an toàn Online)
                _logger.LogInfo(L.Tr("Log.IsolatingMods", "[ONLINE] Đang tiến hành cách ly toàn bộ mod ra khỏi game để chơi Online an toàn..."));
                StatusMessage = L.Tr("Dashboard.IsolatingModsMsg", "Đang cách ly toàn bộ mod...");
                // The last two values of the returned tuple are discarded; only success and
                // message decide the log line.
                var (success, message, _, _) = await IsolationFiles.CaptureIsolationAsync(game.GamePath, _logger);
                if (success)
                {
                    _logger.LogSuccess(L.Tr("Log.IsolateSuccess", "🎉 ĐÃ CÁCH LY TOÀN BỘ MOD THÀNH CÔNG! Game đã sạch 100% nguyên bản, bạn có thể an tâm đăng nhập GTA Online!"));
                }
                else
                {
                    _logger.LogError(L.Tr("Log.IsolateFailed", "Có lỗi khi cách ly mod: ") + message, null);
                }
            }
            else
            {
                // Tắt Cách Ly (Bật lại mod để chơi Offline)
                _logger.LogInfo(L.Tr("Log.RestoringMods", "[OFFLINE] Đang khôi phục toàn bộ mod và cấu hình game..."));
                StatusMessage = L.Tr("Dashboard.RestoringModsMsg", "Đang khôi phục toàn bộ mod...");
                var (success, message) = await IsolationFiles.RestoreIsolationAsync(game.GamePath, _logger);
                if (success)
                {
                    _logger.LogSuccess(L.Tr("Log.RestoreSuccess", "🎉 ĐÃ KHÔI PHỤC TOÀN BỘ MOD NGUYÊN VẸN! Đã sẵn sàng trải nghiệm mod xe, bản đồ và đồ họa!"));
                }
                else
                {
                    _logger.LogError(L.Tr("Log.RestoreFailed", "Có lỗi khi khôi phục mod: ") + message, null);
                }
            }

            // Isolation state is re-read from disk rather than flipped locally, so a partial
            // failure still shows the real state afterwards.
            CheckModIsolationStatus();
            await RefreshRealModStatisticsAsync();
            // Cleared before the health check so its IsBusy guard does not skip it; the finally
            // then clears it again along with the status text.
            IsBusy = false;
            await RunDoctorCheckAsync();
        }
        finally
        {
            IsBusy = false;
            StatusMessage = string.Empty;
        }
    }
}
