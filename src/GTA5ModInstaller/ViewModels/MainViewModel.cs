/*
 * Drives the main window: it discovers game installations, lets the user pick one, and pushes that
 * choice into the shared locator and the nested tab view models. The pick and any custom launchers
 * are saved as small text files next to the executable. Callbacks registered in the constructor
 * keep the tier, token and session-kick properties current, and all but the account-block callback
 * post their work to the UI dispatcher. Server notices pass through a first-in-first-out queue so
 * only one notice dialog is open at a time, and InitializeAsync ends by starting the announcement
 * check. Opening the add-on tab runs a check that offers to install, register or update the
 * Nexus_ModMaster pack, and in-memory flags guard that check against re-entry and repeat prompts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.Core;
using GTA5ModInstaller.Localization;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels;

public partial class MainViewModel : BaseViewModel
{
    private readonly IGameLocator _gameDetectionService;
    private readonly IGameDoctor _doctorService;
    private readonly IGameLauncher _launcherService;
    private readonly ILogger _logger;
    private readonly IAuthService _authService;

    /// <summary>
    /// Filled by InitializeAsync, OpenSelectGameModal and ApplyGameFolder. Whenever the count
    /// changes, the caller must raise HasMultipleGames by hand, because that property is computed
    /// from this collection and does not notify on its own.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<GameInstallInfo> _detectedGames = [];

    /// <summary>
    /// Setting this to a different instance runs OnSelectedGameChanged, which applies the
    /// selection. Assigning the same instance raises nothing, which is why SelectGameVersion calls
    /// ApplyGameSelection itself in that case.
    /// </summary>
    [ObservableProperty]
    private GameInstallInfo? _selectedGame;

    /// <summary>
    /// Assigned in the constructor straight to the backing field from the logger's entries, so no
    /// change notification is raised before any binding exists.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<LogEntry> _logMessages;

    /// <summary>
    /// Tab keys are compared literally elsewhere; for example "AddonManager" gates the
    /// Nexus_ModMaster check. A misspelled key silently skips that tab's refresh.
    /// </summary>
    [ObservableProperty]
    private string _currentTab = "Dashboard";

    [ObservableProperty]
    private string _latestLogText = "Hệ thống sẵn sàng.";

    [ObservableProperty]
    private string _gameStatusBadge = "Chưa phát hiện";

    [ObservableProperty]
    private string _gameVersionBadge = "v1.0.xxxx";

    [ObservableProperty]
    private string _gameVersionDisplay = "v1.0.xxxx";

    [ObservableProperty]
    private bool _isTechnicianMode = true;

    [ObservableProperty]
    private string _hourlyCountdownText = "00:00:00";

    [ObservableProperty]
    private string _planTypeBadge = "BẢN FREE";

    [ObservableProperty]
    private string _planTypeBadgeColor = "#3B82F6";

    [ObservableProperty]
    private string _countdownStatusHint = "Phiên làm việc đang hoạt động";

    [ObservableProperty]
    private bool _isHourlyPackage = true;

    /// <summary>
    /// Copied from the session in UpdateTokenDisplay. Only the free tier shows this number in the
    /// widget title.
    /// </summary>
    [ObservableProperty]
    private int _tokensRemaining = 0;

    [ObservableProperty]
    private string _tokenWidgetTitle = "-- Lượt Mod";

    [ObservableProperty]
    private string _tokenWidgetSubtitle = "Đang kiểm tra...";

    /// <summary>
    /// IsFreeTier and IsVipTier are kept as opposites. UpdateTokenDisplay derives both from
    /// IsOnline.
    /// </summary>
    [ObservableProperty]
    private bool _isFreeTier = true;

    [ObservableProperty]
    private bool _isVipTier = false;

    [ObservableProperty]
    private bool _isReferralModalOpen = false;

    [ObservableProperty]
    private string _referralCode = string.Empty;

    [ObservableProperty]
    private string _shareUrl = string.Empty;

    [ObservableProperty]
    private string _friendReferralInput = string.Empty;

    [ObservableProperty]
    private string _referralModalStatusMessage = string.Empty;

    /// <summary>
    /// Visibility of the status banner in the referral and feedback modal. The three colour fields
    /// below are always set together for each outcome: green for success, red for errors, and amber
    /// for an unsuccessful CopyShareLink result.
    /// </summary>
    [ObservableProperty]
    private bool _hasReferralStatusMessage = false;

    [ObservableProperty]
    private bool _isReferralSuccessMessage = true;

    [ObservableProperty]
    private string _referralStatusBgColor = "#F0FDF4";

    [ObservableProperty]
    private string _referralStatusBorderColor = "#86EFAC";

    [ObservableProperty]
    private string _referralStatusFgColor = "#15803D";

    /// <summary>
    /// Mirrors the session's daily share flag. CanClaimTodayShare is kept as its negation so
    /// bindings can use it for enabling.
    /// </summary>
    [ObservableProperty]
    private bool _hasClaimedTodayShare = false;

    [ObservableProperty]
    private bool _canClaimTodayShare = true;

    [ObservableProperty]
    private string _shareClaimButtonText = "📋 Copy Link Giới Thiệu";

    [ObservableProperty]
    private string _feedbackFeatureTitle = string.Empty;

    [ObservableProperty]
    private string _feedbackContent = string.Empty;

    [ObservableProperty]
    private bool _isSubmittingFeedback = false;

    /// <summary>
    /// Enable state for the submit button. It is raised from OnIsSubmittingFeedbackChanged because
    /// a computed property does not notify on its own, and it blocks a second submit while
    /// ValidateKeyAsync is pending.
    /// </summary>
    public bool CanSubmitFeedback => !IsSubmittingFeedback;

    [ObservableProperty]
    private bool _hasClaimedTodayFeedback = false;

    /// <summary>
    /// These initial texts match the free tier in Vietnamese. UpdateTokenDisplay and
    /// OpenReferralModal overwrite them for the current tier and language.
    /// </summary>
    [ObservableProperty]
    private string _feedbackButtonText = "💡 Gửi Đóng Góp & Nhận +2 Lượt Mod Hôm Nay ➔";

    [ObservableProperty]
    private string _feedbackSidebarButtonText = "💡 Góp Ý / Nhận Lượt";

    [ObservableProperty]
    private string _feedbackSidebarButtonToolTip = "Đóng góp ý kiến cải thiện tool (+2 lượt) hoặc nhập mã giới thiệu (+3 lượt)";

    [ObservableProperty]
    private string _feedbackModalTitle = "ĐÓNG GÓP Ý KIẾN & NHẬN THÊM LƯỢT MOD";

    [ObservableProperty]
    private string _feedbackModalSubtitle = "Hạn mức Free: 5 lượt/ngày. Đóng góp ý kiến hoặc nhập mã bạn bè nhận thêm lượt:";

    [ObservableProperty]
    private string _feedbackCardBadgeText = "+2 LƯỢT / NGÀY";

    [ObservableProperty]
    private string _feedbackCardDesc = "Mỗi ngày, hãy đóng góp 1 ý kiến cải thiện công cụ (tính năng mới, báo lỗi, đề xuất giao diện). Bạn được cộng ngay +2 lượt mod hôm nay. Nếu ý tưởng của bạn được áp dụng ở bản update tới, bạn sẽ nhận được Thẻ Giảm Giá hoặc Quà Tặng VIP từ tác giả!";

    [ObservableProperty]
    private string _referralCardBadgeText = "+3 LƯỢT MOD";

    [ObservableProperty]
    private string _referralCardTitle = "👥 CÁCH 2: NHẬP MÃ GIỚI THIỆU TỪ BẠN BÈ";

    [ObservableProperty]
    private bool _isOnlineNoticeModalOpen = false;

    /// <summary>
    /// The notice fields are filled by DisplayNotice from the notice being shown. Their defaults
    /// match its announcement style.
    /// </summary>
    [ObservableProperty]
    private string _onlineNoticeTitle = string.Empty;

    [ObservableProperty]
    private string _onlineNoticeMessage = string.Empty;

    [ObservableProperty]
    private string _onlineNoticeDetail = string.Empty;

    [ObservableProperty]
    private string _onlineNoticeType = "ANNOUNCEMENT";

    [ObservableProperty]
    private string _onlineNoticeIcon = "📢";

    [ObservableProperty]
    private string _onlineNoticeBadgeText = "📢 THÔNG BÁO TỪ NEXUS MODMASTER CLOUD";

    [ObservableProperty]
    private string _onlineNoticeBadgeBg = "#EFF6FF";

    [ObservableProperty]
    private string _onlineNoticeBadgeBorder = "#BFDBFE";

    [ObservableProperty]
    private string _onlineNoticeBadgeFg = "#1D4ED8";

    [ObservableProperty]
    private string _onlineNoticeButtonText = "Đã Hiểu";

    [ObservableProperty]
    private string _onlineNoticeActionUrl = string.Empty;

    [ObservableProperty]
    private bool _hasOnlineNoticeActionUrl = false;

    [ObservableProperty]
    private bool _hasOnlineNoticeDetail = false;

    /// <summary>
    /// True when the displayed notice has IsVisible set. That case gets reward styling and is
    /// acknowledged through ConfirmFeatureAsync when the dialog closes.
    /// </summary>
    [ObservableProperty]
    private bool _isPersonalReward = false;

    /// <summary>
    /// The notice whose dialog is open, or null. Closing the dialog reads it to acknowledge the
    /// right notice, then resets it.
    /// </summary>
    private NoticeInfo? _currentDisplayingNotice;
    /// <summary>
    /// Notices that arrived while a dialog was open. CloseOnlineNoticeModalAsync shows them one at
    /// a time in arrival order. The queue is only touched inside dispatcher-posted code and UI
    /// commands.
    /// </summary>
    private readonly Queue<NoticeInfo> _pendingNoticesQueue = new();

    [ObservableProperty]
    private bool _isSelectGameModalOpen = false;

    /// <summary>
    /// Persisted as a flag file by OnDontShowGameSelectionModalAgainChanged. At startup, the
    /// presence of that file decides whether the picker is skipped when several installs exist.
    /// </summary>
    [ObservableProperty]
    private bool _dontShowGameSelectionModalAgain = false;

    /// <summary>
    /// Lower-cased path|exe key of the last applied install. ApplyGameSelection returns early when
    /// the key repeats, so repeated selection events neither rescan DLCs nor log again.
    /// </summary>
    private string? _lastAppliedGameKey = null;

    private readonly IDlcListService _dlcListService;
    private readonly IGen9ConversionService _gen9Service;

    /// <summary>
    /// Re-entry guard for CheckAndPromptNexusModMasterAsync. It is set before the first await and
    /// cleared in finally, so switching tabs while a dialog is up does not start a second check.
    /// </summary>
    private bool _isCheckingNexusModMaster;

    /// <summary>
    /// Once the user declines, or there is nothing to install, the activation prompt stays quiet
    /// for the rest of this instance's life. The flag is not persisted, so a restart asks again.
    /// </summary>
    private bool _hasDismissedNexusActivation;

    /// <summary>
    /// Computed from DetectedGames.Count. Every place that edits the collection raises this change
    /// explicitly.
    /// </summary>
    public bool HasMultipleGames => DetectedGames.Count > 1;

    [RelayCommand]
    public void OpenRegisterPage()
    {
        try
        {
            // UseShellExecute lets the shell open the address in the default browser. A failure is
            // only logged.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://register.example/p/checkout.html",
                UseShellExecute = true
            });
            _logger.Log("[AUTH] Đã mở trang web Đăng ký tài khoản & Mua Token VIP: https://register.example/p/checkout.html");
        }
        catch (Exception ex)
        {
            _logger.LogError($"Không thể mở trang web Đăng ký tài khoản: {ex.Message}");
        }
    }

    // Nested ViewModels
    public DashboardViewModel DashboardVM { get; }
    public CoreModsViewModel CoreModsVM { get; }
    public GameconfigViewModel GameconfigVM { get; }
    public AddonManagerViewModel AddonManagerVM { get; }
    public ReplaceModViewModel ReplaceModVM { get; }
    public FiveMConverterViewModel FiveMConverterVM { get; }
    public OivInstallerViewModel OivInstallerVM { get; }
    public HistoryViewModel HistoryVM { get; }
    public SettingsViewModel SettingsVM { get; }
    public HandlingEditorViewModel HandlingEditorVM { get; }

    private readonly OverlayDialogService _overlayDialogService;

    [ObservableProperty]
    private bool _isSessionKicked = false;

    [ObservableProperty]
    private string _sessionKickedMessage = string.Empty;

    /// <summary>
    /// True only around the startup SelectedGame assignment. The change handler's
    /// ApplyGameSelection then skips the DLC prompt while the picker may still be about to open.
    /// </summary>
    private bool _suppressNexusPrompt;

    /// <summary>
    /// Path_ticks_length key of the dlc.rpf whose update prompt was last answered. That same file
    /// is not offered again until it is rewritten or resized, or until UpdateNexusModMasterDlcAsync
    /// clears this key.
    /// </summary>
    private string? _dismissedUpdateFileKey;

    public MainViewModel(
        IGameLocator gameDetectionService,
        IGameDoctor doctorService,
        IGameLauncher launcherService,
        ILogger logger,
        IAuthService authService,
        IDlcListService dlcListService,
        OverlayDialogService overlayDialogService,
        IGen9ConversionService gen9Service,
        DashboardViewModel dashboardVM,
        CoreModsViewModel coreModsVM,
        GameconfigViewModel gameconfigVM,
        AddonManagerViewModel addonManagerVM,
        ReplaceModViewModel replaceModVM,
        FiveMConverterViewModel fiveMConverterVM,
        OivInstallerViewModel oivInstallerVM,
        HistoryViewModel historyVM,
        SettingsViewModel settingsVM,
        HandlingEditorViewModel handlingEditorVM)
    {
        _gameDetectionService = gameDetectionService;
        _doctorService = doctorService;
        _launcherService = launcherService;
        _logger = logger;
        _authService = authService;
        _dlcListService = dlcListService;
        _overlayDialogService = overlayDialogService;
        _gen9Service = gen9Service;

        DashboardVM = dashboardVM;
        CoreModsVM = coreModsVM;
        GameconfigVM = gameconfigVM;
        AddonManagerVM = addonManagerVM;
        ReplaceModVM = replaceModVM;
        FiveMConverterVM = fiveMConverterVM;
        OivInstallerVM = oivInstallerVM;
        HistoryVM = historyVM;
        SettingsVM = settingsVM;
        HandlingEditorVM = handlingEditorVM;

        // Files handed over from Replace Mods are routed to the matching tab:
        // .nexus/.oiv/.oivs packages and archives go to the OIV Installer, .rpf goes to the Add-on Manager.
        ReplaceModVM.RequestInstallModAction = async (filePath) =>
        {
            // Empty or missing paths are dropped silently, so the caller gets no error.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return;

            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            if (ext == ".nexus" || ext == ".oiv" || ext == ".oivs" || ArchiveExtractor.IsArchive(filePath))
            {
                CurrentTab = "OivInstaller";
                await OivInstallerVM.ProcessIncomingOivFileOrArchiveAsync(filePath);
            }
            else if (ext == ".rpf")
            {
                // A .rpf only switches the tab. The path is not passed on to the Add-on Manager.
                CurrentTab = "AddonManager";
            }
            else
            {
                // Any other extension is also handed to the OIV installer, just like a package.
                CurrentTab = "OivInstaller";
                await OivInstallerVM.ProcessIncomingOivFileOrArchiveAsync(filePath);
            }
        };

        _logMessages = _logger.GetEntries();

        // Logger callbacks may arrive from any thread, so the status-bar text is updated through
        // the UI dispatcher. With no AppHost or no dispatcher, the update is dropped.
        _logger.AddLogHandler((LogEntry entry) =>
        {
            AppHost.Instance?.Dispatcher?.Post(() =>
            {
                LatestLogText = $"[{entry.FormattedTime}] {entry.LevelPrefix} {entry.Message}";
            });
        });

        // Refreshes the countdown text from GetDisplayName and then the whole tier and token
        // display.
        _authService.AddDownloadProgressHandler(() =>
        {
            AppHost.Instance?.Dispatcher?.Post(() =>
            {
                HourlyCountdownText = _authService.GetDisplayName();
                UpdateTokenDisplay();
            });
        });

        // The token count argument is ignored, because UpdateTokenDisplay rereads the session
        // itself.
        _authService.AddDownloadProgressHandler((int tokens) =>
        {
            AppHost.Instance?.Dispatcher?.Post(() => UpdateTokenDisplay());
        });

        // Initial fill, so the widget is correct before any callback fires.
        UpdateTokenDisplay();

        // A blank reason falls back to the built-in one-device message. IsSessionKicked keeps the
        // overlay shown until AcknowledgeSessionKicked runs.
        _authService.AddDownloadProgressHandler((string reason) =>
        {
            AppHost.Instance?.Dispatcher?.Post(() =>
            {
                SessionKickedMessage = string.IsNullOrWhiteSpace(reason)
                    ? "Tài khoản của bạn vừa đăng nhập trên một thiết bị khác. Theo quy định bản quyền, mỗi thời điểm chỉ có 1 thiết bị được phép hoạt động!"
                    : reason;
                IsSessionKicked = true;
                _logger.LogWarning($"[CONCURRENCY_LOCK] {SessionKickedMessage}");
            });
        });

        // Unlike the other callbacks, this one does not post to the dispatcher. It logs and hands
        // the email, machine id and reason to the overlay service on whatever thread raised it.
        _authService.AddDownloadProgressHandler((string email, string reason) =>
        {
            _logger.LogWarning($"[ACCOUNT_BLOCKED] Tài khoản {email} bị khóa do vi phạm: {reason}");
            _overlayDialogService.CopyFiles(email, _authService.GetMachineId(), reason);
        });

        // Language switches rerun UpdateTokenDisplay, which chooses its strings by comparing
        // L.Current with vi-VN.
        Localization.L.Changed += () =>
        {
            AppHost.Instance?.Dispatcher?.Post(() => UpdateTokenDisplay());
        };
    }

    /// <summary>
    /// Recomputes every tier-dependent text from the current session. IsOnline alone selects the
    /// paid branch. Within that branch, LicenseTier.ProShop gets the studio badge and any other
    /// tier gets the gamer badge. Only the exact culture vi-VN gives Vietnamese; any other value
    /// gives English. The claim flags are copied at the end for both branches.
    /// </summary>
    public void UpdateTokenDisplay()
    {
        var sess = _authService.GetCurrentSession();
        TokensRemaining = sess.TokensRemaining;

        IsVipTier = _authService.IsOnline();
        IsFreeTier = !IsVipTier;

        bool isVi = Localization.L.Current == "vi-VN";

        if (IsVipTier)
        {
            TokenWidgetTitle = isVi ? "VÔ HẠN" : "UNLIMITED";
            if (sess.Tier == LicenseTier.ProShop)
            {
                PlanTypeBadge = isVi ? "STUDIO ĐA MÁY" : "STUDIO MULTI-PC";
                PlanTypeBadgeColor = "#10B981";
                TokenWidgetSubtitle = isVi ? "Bản quyền vĩnh viễn (Đa máy)" : "Lifetime License (Multi-PC)";
                CountdownStatusHint = isVi ? "Studio: Vô hạn lượt mod & Đổi thương hiệu" : "Studio: Unlimited mod tokens & Rebranding";
            }
            else
            {
                PlanTypeBadge = "VIP GAMER";
                PlanTypeBadgeColor = "#F59E0B";
                TokenWidgetSubtitle = isVi ? "Bản quyền vĩnh viễn (1 Máy)" : "Lifetime License (1 PC)";
                CountdownStatusHint = isVi ? "VIP Gamer: Vô hạn lượt mod & Full tính năng" : "VIP Gamer: Unlimited mod tokens & Full features";
            }

            FeedbackSidebarButtonText = isVi ? "💡 Đóng Góp Ý Kiến" : "💡 Submit Feedback";
            FeedbackSidebarButtonToolTip = isVi ? "Gửi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi tới tác giả" : "Submit feedback, suggest new features, or report bugs to author";
            FeedbackModalTitle = isVi ? "ĐÓNG GÓP Ý KIẾN & PHÁT TRIỂN HỆ THỐNG" : "SUBMIT FEEDBACK & SYSTEM DEVELOPMENT";
            FeedbackModalSubtitle = isVi ? "Gửi phản hồi, đề xuất tính năng mới hoặc báo lỗi game tới tác giả:" : "Send feedback, suggest new features, or report game bugs to the author:";
            FeedbackCardBadgeText = isVi ? "👑 ĐẶC QUYỀN VIP" : "👑 VIP PRIVILEGE";
            FeedbackCardDesc = isVi ? "Mọi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi từ thành viên VIP & Studio luôn được tác giả ưu tiên xử lý hàng đầu và nhận quà tri ân độc quyền!" : "All feedback, feature suggestions, or bug reports from VIP & Studio members are prioritized and rewarded with exclusive perks!";
            FeedbackButtonText = isVi ? "💡 Gửi Đóng Góp Ý Kiến Tới Tác Giả ➔" : "💡 Submit Feedback To Author ➔";
            ReferralCardBadgeText = isVi ? "👥 KẾT NỐI BẠN BÈ" : "👥 CONNECT WITH FRIENDS";
            ReferralCardTitle = isVi ? "👥 MÃ GIỚI THIỆU CỦA BẠN" : "👥 YOUR REFERRAL CODE";
        }
        else
        {
            // Only the free branch shows the numeric count. For example, 3 remaining tokens in
            // English gives "3 Tokens", while paid tiers show an unlimited title instead.
            TokenWidgetTitle = isVi ? $"{TokensRemaining} Lượt Mod" : $"{TokensRemaining} Tokens";
            PlanTypeBadge = isVi ? "BẢN FREE" : "FREE EDITION";
            PlanTypeBadgeColor = "#3B82F6";
            TokenWidgetSubtitle = isVi ? "5 lượt/ngày (Reset 00:00)" : "5 tokens/day (Reset 00:00)";
            CountdownStatusHint = isVi ? "Free: 5 lượt/ngày + Góp ý nhận thêm" : "Free: 5 tokens/day + Feedback for more";

            FeedbackSidebarButtonText = isVi ? "💡 Góp Ý / Nhận Lượt" : "💡 Feedback / Get Tokens";
            FeedbackSidebarButtonToolTip = isVi ? "Đóng góp ý kiến cải thiện tool (+2 lượt) hoặc nhập mã giới thiệu (+3 lượt)" : "Submit tool improvements (+2 tokens) or enter referral code (+3 tokens)";
            FeedbackModalTitle = isVi ? "ĐÓNG GÓP Ý KIẾN & NHẬN THÊM LƯỢT MOD" : "SUBMIT FEEDBACK & GET EXTRA TOKENS";
            FeedbackModalSubtitle = isVi ? "Hạn mức Free: 5 lượt/ngày. Đóng góp ý kiến hoặc nhập mã bạn bè nhận thêm lượt:" : "Free tier: 5 tokens/day. Submit feedback or enter friend's code to get more:";
            FeedbackCardBadgeText = isVi ? "+2 LƯỢT / NGÀY" : "+2 TOKENS / DAY";
            FeedbackCardDesc = isVi ? "Mỗi ngày, hãy đóng góp 1 ý kiến cải thiện công cụ (tính năng mới, báo lỗi, đề xuất giao diện). Bạn được cộng ngay +2 lượt mod hôm nay. Nếu ý tưởng của bạn được áp dụng ở bản update tới, bạn sẽ nhận được Thẻ Giảm Giá hoặc Quà Tặng VIP từ tác giả!" : "Every day, submit 1 feedback to improve the tool (new features, bugs, UI suggestions) to claim +2 tokens today. If accepted, you will receive VIP discount gifts from author!";
            // The caption shows whether today's +2 feedback bonus was already claimed. Submitting
            // stays possible either way; only the wording changes.
            FeedbackButtonText = sess.HasClaimedTodayFeedback 
                ? (isVi ? "✓ Đã nhận +2 lượt hôm nay (Gửi thêm ý kiến mới) ➔" : "✓ Claimed +2 tokens today (Submit another idea) ➔") 
                : (isVi ? "💡 Gửi Đóng Góp & Nhận +2 Lượt Mod Hôm Nay ➔" : "💡 Submit Feedback & Claim +2 Tokens Today ➔");
            ReferralCardBadgeText = isVi ? "+3 LƯỢT MOD" : "+3 MOD TOKENS";
            ReferralCardTitle = isVi ? "👥 CÁCH 2: NHẬP MÃ GIỚI THIỆU TỪ BẠN BÈ" : "👥 METHOD 2: ENTER FRIEND REFERRAL CODE";
        }

        // Placed after the branch so both tiers get the claim flags from the same session object.
        HasClaimedTodayFeedback = sess.HasClaimedTodayFeedback;
        HasClaimedTodayShare = sess.HasClaimedTodayShare;
        CanClaimTodayShare = !sess.HasClaimedTodayShare;
    }

    /// <summary>
    /// Resets the inputs and the status banner and reloads the claim flags from the session. It
    /// then sets the modal texts with the same tier split as UpdateTokenDisplay before opening, so
    /// a reopened modal never shows a stale message or half-typed input.
    /// </summary>
    [RelayCommand]
    public void OpenReferralModal()
    {
        ReferralCode = _authService.GetServerUrl();
        ShareUrl = _authService.GetReferralCode();
        FriendReferralInput = string.Empty;
        FeedbackFeatureTitle = string.Empty;
        FeedbackContent = string.Empty;
        ReferralModalStatusMessage = string.Empty;
        HasReferralStatusMessage = false;
        IsReferralSuccessMessage = true;
        HasClaimedTodayFeedback = _authService.GetCurrentSession().HasClaimedTodayFeedback;
        HasClaimedTodayShare = _authService.GetCurrentSession().HasClaimedTodayShare;

        // Same language rule as UpdateTokenDisplay: only vi-VN selects Vietnamese.
        bool isVi = Localization.L.Current == "vi-VN";

        // Update dynamic modal texts based on Login Type Policy
        if (_authService.IsOnline())
        {
            FeedbackModalTitle = isVi ? "ĐÓNG GÓP Ý KIẾN & PHÁT TRIỂN HỆ THỐNG" : "SUBMIT FEEDBACK & SYSTEM DEVELOPMENT";
            FeedbackModalSubtitle = isVi ? "Gửi phản hồi, đề xuất tính năng mới hoặc báo lỗi game tới tác giả:" : "Send feedback, suggest new features, or report game bugs to the author:";
            FeedbackCardBadgeText = isVi ? "👑 ĐẶC QUYỀN VIP" : "👑 VIP PRIVILEGE";
            FeedbackCardDesc = isVi ? "Mọi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi từ thành viên VIP & Studio luôn được tác giả ưu tiên xử lý hàng đầu và nhận quà tri ân độc quyền!" : "All feedback, feature suggestions, or bug reports from VIP & Studio members are prioritized and rewarded with exclusive perks!";
            FeedbackButtonText = isVi ? "💡 Gửi Đóng Góp Ý Kiến Tới Tác Giả ➔" : "💡 Submit Feedback To Author ➔";
            ReferralCardBadgeText = isVi ? "👥 KẾT NỐI BẠN BÈ" : "👥 CONNECT WITH FRIENDS";
            ReferralCardTitle = isVi ? "👥 MÃ GIỚI THIỆU CỦA BẠN" : "👥 YOUR REFERRAL CODE";
        }
        else
        {
            FeedbackModalTitle = isVi ? "ĐÓNG GÓP Ý KIẾN & NHẬN THÊM LƯỢT MOD" : "SUBMIT FEEDBACK & GET EXTRA TOKENS";
            FeedbackModalSubtitle = isVi ? "Hạn mức Free: 5 lượt/ngày. Đóng góp ý kiến hoặc nhập mã bạn bè nhận thêm lượt:" : "Free tier: 5 tokens/day. Submit feedback or enter friend's code to get more:";
            FeedbackCardBadgeText = isVi ? "+2 LƯỢT / NGÀY" : "+2 TOKENS / DAY";
            FeedbackCardDesc = isVi ? "Mỗi ngày, hãy đóng góp 1 ý kiến cải thiện công cụ (tính năng mới, báo lỗi, đề xuất giao diện). Bạn được cộng ngay +2 lượt mod hôm nay. Nếu ý tưởng của bạn được áp dụng ở bản update tới, bạn sẽ nhận được Thẻ Giảm Giá hoặc Quà Tặng VIP từ tác giả!" : "Every day, submit 1 feedback to improve the tool (new features, bugs, UI suggestions) to claim +2 tokens today. If accepted, you will receive VIP discount gifts from author!";
            // Uses the flag reloaded from the session a few lines above.
            FeedbackButtonText = HasClaimedTodayFeedback 
                ? (isVi ? "✓ Đã nhận +2 lượt hôm nay (Gửi thêm ý kiến mới) ➔" : "✓ Claimed +2 tokens today (Submit another idea) ➔") 
                : (isVi ? "💡 Gửi Đóng Góp & Nhận +2 Lượt Mod Hôm Nay ➔" : "💡 Submit Feedback & Claim +2 Tokens Today ➔");
            ReferralCardBadgeText = isVi ? "+3 LƯỢT MOD" : "+3 MOD TOKENS";
            ReferralCardTitle = isVi ? "👥 CÁCH 2: NHẬP MÃ GIỚI THIỆU TỪ BẠN BÈ" : "👥 METHOD 2: ENTER FRIEND REFERRAL CODE";
        }

        IsReferralModalOpen = true;
    }

    /// <summary>
    /// Also hides the banner, so a message from the last visit is not briefly shown when the modal
    /// reopens.
    /// </summary>
    [RelayCommand]
    public void CloseReferralModal()
    {
        IsReferralModalOpen = false;
        HasReferralStatusMessage = false;
    }

    /// <summary>
    /// Validates the length, derives a title, sends the title and content through ValidateKeyAsync,
    /// and shows the returned message. Inputs are cleared and tokens refreshed only on success. On
    /// a refusal or exception the text stays so the user can retry.
    /// </summary>
    [RelayCommand]
    public async Task SubmitFeedbackAsync()
    {
        // Content is trimmed before the length test. "hello" (5 characters) is rejected, "hello!"
        // (6) passes, and whitespace-only content is rejected without any service call.
        if (string.IsNullOrWhiteSpace(FeedbackContent) || FeedbackContent.Trim().Length < 6)
        {
            ReferralModalStatusMessage = "Vui lòng nhập nội dung ý kiến đóng góp cụ thể (tối thiểu 6 ký tự).";
            IsReferralSuccessMessage = false;
            HasReferralStatusMessage = true;
            ReferralStatusBgColor = "#FEF2F2";
            ReferralStatusBorderColor = "#FCA5A5";
            ReferralStatusFgColor = "#DC2626";
            return;
        }

        // Disables submit through CanSubmitFeedback. The finally block resets it even when the
        // call throws.
        IsSubmittingFeedback = true;
        try
        {
            // 1. Dynamic Title Determination
            string autoTitle;
            if (string.IsNullOrWhiteSpace(FeedbackFeatureTitle))
            {
                // Without a typed title, the first non-empty line of the trimmed content becomes
                // the title.
                var firstLine = FeedbackContent.Trim().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                autoTitle = firstLine ?? "Đóng góp ý kiến";
            }
            else
            {
                autoTitle = FeedbackFeatureTitle.Trim();
            }

            // Giới hạn title tối đa ~50 ký tự
            if (autoTitle.Length > 50)
            {
                // 47 characters plus the ellipsis make exactly 50. A 60-character title becomes
                // its first 47 characters followed by "...", while a 50-character title is kept
                // whole.
                autoTitle = autoTitle.Substring(0, 47) + "...";
            }

            // 2. Submit feedback
            var (success, message) = await _authService.ValidateKeyAsync(autoTitle, FeedbackContent);

            // The service message is shown as-is for both outcomes. The colours below follow the
            // success flag.
            ReferralModalStatusMessage = message;
            IsReferralSuccessMessage = success;
            HasReferralStatusMessage = true;
            
            if (success)
            {
                ReferralStatusBgColor = "#F0FDF4";
                ReferralStatusBorderColor = "#86EFAC";
                ReferralStatusFgColor = "#15803D";

                // Clean up input
                FeedbackFeatureTitle = string.Empty;
                FeedbackContent = string.Empty;

                UpdateTokenDisplay();
            }
            else
            {
                ReferralStatusBgColor = "#FEF2F2";
                ReferralStatusBorderColor = "#FCA5A5";
                ReferralStatusFgColor = "#DC2626";
            }
        }
        catch (Exception ex)
        {
            ReferralModalStatusMessage = $"Lỗi gửi đóng góp: {ex.Message}";
            IsReferralSuccessMessage = false;
            HasReferralStatusMessage = true;
            ReferralStatusBgColor = "#FEF2F2";
            ReferralStatusBorderColor = "#FCA5A5";
            ReferralStatusFgColor = "#DC2626";
        }
        finally
        {
            IsSubmittingFeedback = false;
        }
    }

    /// <summary>
    /// Copies ShareUrl to the clipboard; a clipboard failure is only logged. It then calls
    /// ValidateStoredToken whether or not the copy worked and shows that result. An unsuccessful
    /// result is styled amber rather than red, and the token display is refreshed afterwards.
    /// </summary>
    [RelayCommand]
    public void CopyShareLink()
    {
        try { ClipboardHelper.SetText(ShareUrl); }
        catch (Exception ex) { _logger.LogWarning("[REFERRAL] Lỗi copy clipboard: " + ex.Message); }

        var (success, message) = _authService.ValidateStoredToken();
        ReferralModalStatusMessage = message;
        IsReferralSuccessMessage = success;
        HasReferralStatusMessage = true;
        ReferralStatusBgColor = success ? "#F0FDF4" : "#FFFBEB";
        ReferralStatusBorderColor = success ? "#86EFAC" : "#FDE68A";
        ReferralStatusFgColor = success ? "#15803D" : "#B45309";

        UpdateTokenDisplay();
    }

    /// <summary>
    /// Copies ReferralCode as filled by OpenReferralModal. Both outcomes are reported in the banner
    /// rather than in the log.
    /// </summary>
    [RelayCommand]
    public void CopyReferralCode()
    {
        try
        {
            ClipboardHelper.SetText(ReferralCode);
            ReferralModalStatusMessage = "📋 Đã sao chép mã giới thiệu vào bộ nhớ tạm!";
            IsReferralSuccessMessage = true;
            HasReferralStatusMessage = true;
            ReferralStatusBgColor = "#F0FDF4";
            ReferralStatusBorderColor = "#86EFAC";
            ReferralStatusFgColor = "#15803D";
        }
        catch (Exception ex)
        {
            ReferralModalStatusMessage = $"Không thể sao chép: {ex.Message}";
            IsReferralSuccessMessage = false;
            HasReferralStatusMessage = true;
            ReferralStatusBgColor = "#FEF2F2";
            ReferralStatusBorderColor = "#FCA5A5";
            ReferralStatusFgColor = "#DC2626";
        }
    }

    /// <summary>
    /// Blank input is rejected locally, without a service call. Otherwise the code goes through
    /// ValidateKey. Only on success is the input cleared and the token display refreshed, so a
    /// mistyped code stays in the box for editing.
    /// </summary>
    [RelayCommand]
    public void ClaimFriendCode()
    {
        if (string.IsNullOrWhiteSpace(FriendReferralInput))
        {
            ReferralModalStatusMessage = "Vui lòng nhập mã giới thiệu của bạn bè!";
            IsReferralSuccessMessage = false;
            HasReferralStatusMessage = true;
            ReferralStatusBgColor = "#FEF2F2";
            ReferralStatusBorderColor = "#FCA5A5";
            ReferralStatusFgColor = "#DC2626";
            return;
        }

        var (success, message) = _authService.ValidateKey(FriendReferralInput);
        ReferralModalStatusMessage = message;
        IsReferralSuccessMessage = success;
        HasReferralStatusMessage = true;
        ReferralStatusBgColor = success ? "#F0FDF4" : "#FEF2F2";
        ReferralStatusBorderColor = success ? "#86EFAC" : "#FCA5A5";
        ReferralStatusFgColor = success ? "#15803D" : "#DC2626";

        if (success)
        {
            FriendReferralInput = string.Empty;
            UpdateTokenDisplay();
        }
    }

    /// <summary>
    /// Raised after the kicked overlay is acknowledged. Subscribers own whatever happens next.
    /// </summary>
    public event Action? RequestRelogin;

    /// <summary>
    /// The overlay is hidden first and subscribers are told afterwards. With no subscriber, only
    /// the overlay closes.
    /// </summary>
    [RelayCommand]
    public void AcknowledgeSessionKicked()
    {
        IsSessionKicked = false;
        RequestRelogin?.Invoke();
    }

    /// <summary>
    /// Entry point for notices. A null notice is ignored, and a notice without IsVisible is dropped
    /// when HasPendingRequest reports its Title. The open-or-queue decision runs inside the
    /// dispatcher post, so it happens on the UI thread in post order. Two notices posted back to
    /// back therefore show the first and queue the second.
    /// </summary>
    public void QueueAndShowNotice(NoticeInfo notice)
    {
        if (notice == null) return;
        if (!notice.IsVisible)
        {
            if (_authService.HasPendingRequest(notice.Title)) return;
        }

        AppHost.Instance?.Dispatcher?.Post(() =>
        {
            if (IsOnlineNoticeModalOpen)
            {
                // A notice dialog is already presented: queue the new announcement
                // so that dialogs never overlap.
                _pendingNoticesQueue.Enqueue(notice);
            }
            else
            {
                DisplayNotice(notice);
            }
        });
    }

    /// <summary>
    /// Copies the notice into the bound fields and opens the dialog. The mapping is fixed: Message
    /// becomes the title, LinkText the body, LinkUrl the detail line, ActionText the action target,
    /// and ActionUrl the button caption. A blank detail or action target hides that part.
    /// </summary>
    private void DisplayNotice(NoticeInfo notice)
    {
        _currentDisplayingNotice = notice;
        OnlineNoticeTitle = notice.Message;
        OnlineNoticeMessage = notice.LinkText;
        OnlineNoticeDetail = notice.LinkUrl;
        HasOnlineNoticeDetail = !string.IsNullOrWhiteSpace(notice.LinkUrl);
        OnlineNoticeActionUrl = notice.ActionText;
        HasOnlineNoticeActionUrl = !string.IsNullOrWhiteSpace(notice.ActionText);
        IsPersonalReward = notice.IsVisible;

        // IsVisible notices use the reward style regardless of ImageUrl.
        if (notice.IsVisible)
        {
            OnlineNoticeIcon = "🎉";
            OnlineNoticeBadgeText = "🎁 CHÚC MỪNG BẠN NHẬN ĐƯỢC PHẦN QUÀ TỪ TÁC GIẢ";
            OnlineNoticeBadgeBg = "#FAF5FF";
            OnlineNoticeBadgeBorder = "#E9D5FF";
            OnlineNoticeBadgeFg = "#7E22CE";
            OnlineNoticeButtonText = string.IsNullOrWhiteSpace(notice.ActionUrl) ? "🎁 Nhận Quà Ngay" : notice.ActionUrl;
        }
        else
        {
            // ImageUrl picks the style without regard to case. "reward" or "REWARD" gives the
            // reward badge, "UPDATE" gives the update badge, and anything else, including null,
            // gives the announcement badge.
            switch (notice.ImageUrl?.ToUpperInvariant())
            {
                case "REWARD":
                    OnlineNoticeIcon = "🎁";
                    OnlineNoticeBadgeText = "🎉 QUÀ TẶNG TOÀN SERVER TỪ TÁC GIẢ";
                    OnlineNoticeBadgeBg = "#FEFCE8";
                    OnlineNoticeBadgeBorder = "#FEF08A";
                    OnlineNoticeBadgeFg = "#A16207";
                    break;
                case "UPDATE":
                    OnlineNoticeIcon = "🚀";
                    OnlineNoticeBadgeText = "⚡ BẢN CẬP NHẬT MỚI TỪ NEXUS CLOUD";
                    OnlineNoticeBadgeBg = "#ECFDF5";
                    OnlineNoticeBadgeBorder = "#A7F3D0";
                    OnlineNoticeBadgeFg = "#047857";
                    break;
                default:
                    OnlineNoticeIcon = "📢";
                    OnlineNoticeBadgeText = "📢 THÔNG BÁO TỪ NEXUS MODMASTER CLOUD";
                    OnlineNoticeBadgeBg = "#EFF6FF";
                    OnlineNoticeBadgeBorder = "#BFDBFE";
                    OnlineNoticeBadgeFg = "#1D4ED8";
                    break;
            }
            // When ActionUrl is blank, the caption depends on whether there is an action target:
            // an open-link caption if there is, a plain acknowledgement if not.
            OnlineNoticeButtonText = string.IsNullOrWhiteSpace(notice.ActionUrl)
                ? (HasOnlineNoticeActionUrl ? "🌐 Mở Link / Nhận Ngay" : "Đã Hiểu")
                : notice.ActionUrl;
        }

        IsOnlineNoticeModalOpen = true;
    }

    /// <summary>
    /// Acknowledges the current notice, closes the dialog, then shows the next queued notice.
    /// IsVisible notices are confirmed by their Priority. Other notices with a non-blank Title are
    /// passed to SetStatusMessage by that Title. Notices with neither are closed without any call.
    /// </summary>
    [RelayCommand]
    public async Task CloseOnlineNoticeModalAsync()
    {
        if (_currentDisplayingNotice != null)
        {
            if (_currentDisplayingNotice.IsVisible)
            {
                _authService.ConfirmFeatureAsync(_currentDisplayingNotice.Priority);
            }
            else if (!string.IsNullOrWhiteSpace(_currentDisplayingNotice.Title))
            {
                _authService.SetStatusMessage(_currentDisplayingNotice.Title);
            }
        }

        IsOnlineNoticeModalOpen = false;
        _currentDisplayingNotice = null;

        // Smooth visual transition between back-to-back dialogs
        if (_pendingNoticesQueue.Count > 0)
        {
            // The 250 ms gap lets the closed dialog leave before the next one opens. A dequeued
            // notice skips QueueAndShowNotice's checks because it already passed them when it was
            // queued.
            await Task.Delay(250);
            var nextNotice = _pendingNoticesQueue.Dequeue();
            DisplayNotice(nextNotice);
        }
    }

    [RelayCommand]
    public async Task ExecuteOnlineNoticeActionAsync()
    {
        if (_currentDisplayingNotice != null)
        {
            string actionUrl = _currentDisplayingNotice.ActionText;
            if (!string.IsNullOrWhiteSpace(actionUrl))
            {
                // If it is a URL, open browser, otherwise copy text
                if (actionUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || actionUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = actionUrl, UseShellExecute = true });
                        _logger.LogSuccess("[NOTICE] Đã mở liên kết: " + actionUrl);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("[NOTICE] Không thể mở liên kết: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        ClipboardHelper.SetText(actionUrl);
                        _logger.LogSuccess("[NOTICE] Đã sao chép mã quà tặng vào bộ nhớ tạm: " + actionUrl);
                    }
                    catch { }
                }
            }
        }

        await CloseOnlineNoticeModalAsync();
    }

    /// <summary>
    /// Waits one second, then uses the cached branding notices and fetches only when both are null.
    /// The secondary notice is queued before the primary, so when both exist the secondary opens
    /// first and the primary waits in the queue. Errors are logged as warnings and never reach the
    /// caller.
    /// </summary>
    public async Task CheckOnlineAnnouncementsAsync()
    {
        try
        {
            await Task.Delay(1000);

            // Perform network fetch ONLY if both notices are null (not cached yet)
            NoticeInfo? noticeToDisplay = _authService.SecondaryBranding;
            NoticeInfo? successNotice = _authService.PrimaryBranding;

            if (noticeToDisplay == null && successNotice == null)
            {
                (successNotice, noticeToDisplay) = await _authService.RefreshBrandingAsync();
            }

            if (noticeToDisplay != null)
            {
                QueueAndShowNotice(noticeToDisplay);
            }

            // The primary notice is filtered by HasPendingRequest even when IsVisible is set,
            // which QueueAndShowNotice alone would not do.
            if (successNotice != null && !_authService.HasPendingRequest(successNotice.Title))
            {
                QueueAndShowNotice(successNotice);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("[NOTICE] Lỗi kiểm tra thông báo online: " + ex.Message);
        }
    }

    /// <summary>
    /// Startup sequence. It scans for installs, then picks one or asks the user, and the finally
    /// block always starts the announcement check. With several installs, the saved path and exe
    /// choose the default. With exactly one, that install is selected directly. With none, the user
    /// is told to browse for the folder.
    /// </summary>
    public async Task InitializeAsync()
    {
        _logger.Log("=== KHỞI ĐỘNG NEXUS MODMASTER - GTA 5 PRO MOD INSTALLER ===");
        _logger.Log("Mã phần cứng (HWID): " + _authService.GetMachineId());

        // Show global busy spinner while scanning disks for game installations
        IsBusy = true;
        StatusMessage = "Đang quét tìm các bản GTA 5 trên hệ thống...";

        try
        {
            // 1. Run game detection
            var games = await _gameDetectionService.FindInstallationsAsync(false);
            // Cleared and refilled rather than replaced, so bindings to the collection instance
            // keep working.
            DetectedGames.Clear();
            foreach (var game in games)
            {
                DetectedGames.Add(game);
            }
            OnPropertyChanged(nameof(HasMultipleGames));

            // 2. Handle game selection based on detection results
            if (DetectedGames.Count > 1)
            {
                _logger.LogWarning($"[!] Phát hiện {DetectedGames.Count} phiên bản/bản cài GTA 5 trên máy tính. Đang mở giao diện để người dùng lựa chọn bản muốn sử dụng...");
                
                // 📟 PERSISTENCE CACHE: Load the last used game path from file
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string lastGamePathFile = Path.Combine(appDir, "last_game_path.txt");
                string lastExeFile = Path.Combine(appDir, "last_selected_exe.txt");
                
                string savedPath = File.Exists(lastGamePathFile) ? File.ReadAllText(lastGamePathFile).Trim() : string.Empty;
                string savedExe = File.Exists(lastExeFile) ? File.ReadAllText(lastExeFile).Trim() : string.Empty;
                
                // The default is the install whose path matches the saved path and, if an exe was
                // saved, whose selected exe matches too; otherwise it is the first detected
                // install. For example, a saved path D:\Game with no saved exe matches the first
                // entry at D:\Game, whatever its exe.
                var defaultGame = DetectedGames.FirstOrDefault(g => 
                    string.Equals(g.GamePath, savedPath, StringComparison.OrdinalIgnoreCase) && 
                    (string.IsNullOrEmpty(savedExe) || string.Equals(g.SelectedExeName, savedExe, StringComparison.OrdinalIgnoreCase))) 
                    ?? DetectedGames[0];
                
                foreach (var g in DetectedGames)
                {
                    g.IsCurrentlySelected = (g == defaultGame);
                }
                
                // The generated setter runs the change handler synchronously, so resetting the
                // flag right after the assignment covers exactly that ApplyGameSelection call.
                _suppressNexusPrompt = true;
                SelectedGame = defaultGame;
                _suppressNexusPrompt = false;

                // 📟 PERSISTENCE CACHE: Load the skip modal preference
                bool suppressModal = File.Exists(Path.Combine(appDir, "suppress_game_selection_modal.flag"));
                // When the loaded value differs from the current one, the change handler runs and
                // rewrites or deletes the same flag file to match.
                DontShowGameSelectionModalAgain = suppressModal;

                if (suppressModal && defaultGame != null)
                {
                    _logger.LogSuccess($"[✓] Đã ghi nhớ và tự động chọn bản game: {defaultGame.GamePath} ({defaultGame.EditionDisplayName}) - Bỏ qua bảng hỏi theo cài đặt của bạn.");
                    IsBusy = false;
                    StatusMessage = string.Empty;
                    IsSelectGameModalOpen = false;
                    // Usually a no-op, because the SelectedGame assignment above already applied
                    // this install and stored its key.
                    ApplyGameSelection(defaultGame);
                }
                else
                {
                    IsBusy = false;
                    StatusMessage = string.Empty;
                    // The picker stays open with the default already selected. Closing it through
                    // CloseSelectGameModal keeps that default.
                    IsSelectGameModalOpen = true;
                }
            }
            else if (DetectedGames.Count == 1)
            {
                DetectedGames[0].IsCurrentlySelected = true;
                // A single install is applied through the change handler without the suppress
                // flag, so the DLC prompt can run if the add-on tab is already current.
                SelectedGame = DetectedGames[0];
                IsSelectGameModalOpen = false;
            }
            else
            {
                IsSelectGameModalOpen = false;
                _logger.LogWarning("Không tìm thấy game GTA 5 tự động. Vui lòng bấm '📁 Chọn Thư Mục' để trỏ vào thư mục chứa GTA5.exe.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Lỗi khởi tạo ứng dụng: " + ex.Message, ex);
        }
        finally
        {
            // Ensure busy state is turned off even if errors occur
            IsBusy = false;
            StatusMessage = string.Empty;
            // Not awaited; the method logs its own errors.
            _ = CheckOnlineAnnouncementsAsync();
        }
    }

    /// <summary>
    /// Makes an install current. It stores the install in the locator, sets the badges, saves the
    /// choice, restores saved custom launchers whose files still exist, refreshes the dependent
    /// view models and, on the add-on tab, starts the DLC check. Key example: path D:\Game with no
    /// selected exe and ExeName Play.exe gives d:\game|play.exe. A second call with the same key
    /// returns at once unless force is true.
    /// </summary>
    private void ApplyGameSelection(GameInstallInfo value, bool force = false)
    {
        // Avoid redundant/duplicate loading prints and redundant DLC scans
        string gameKey = (value.GamePath + "|" + (value.SelectedExeName ?? value.ExeName)).ToLowerInvariant();
        if (!force && string.Equals(_lastAppliedGameKey, gameKey, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        _lastAppliedGameKey = gameKey;

        _gameDetectionService.SelectedInstall = value;
        GameVersionBadge = $"[{value.Platform}] v{value.ProductVersion} (Build {value.BuildNumber})";
        
        // Isolated content means online mode and takes precedence. Otherwise, an existing ModsPath
        // folder gives the mods badge and a missing one gives the vanilla badge.
        if (IsolationFiles.HasIsolatedContent(value.GamePath))
        {
            GameStatusBadge = "Chế độ Online (Sạch 100%)";
        }
        else
        {
            GameStatusBadge = Directory.Exists(value.ModsPath) ? "Mở chế độ mods" : "Bản gốc (Vanilla)";
        }
        _logger.LogSuccess($"[✓] Đang làm việc với bản game: {value.GamePath} ({GameVersionBadge})");

        // Persist the selected game choice to disk cache
        try
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(appDir, "last_game_path.txt"), value.GamePath);
            File.WriteAllText(Path.Combine(appDir, "last_selected_exe.txt"), value.SelectedExeName ?? value.ExeName);

            // Saved launchers are restored only if the file they name still exists, so a deleted
            // exe silently falls back to the default. Any IO error skips the rest of this block,
            // but the selection itself still goes ahead.
            string lastLaunchExeFile = Path.Combine(appDir, "last_launch_exe.txt");
            if (File.Exists(lastLaunchExeFile))
            {
                string savedLaunchExe = File.ReadAllText(lastLaunchExeFile).Trim();
                if (File.Exists(savedLaunchExe))
                {
                    value.CustomLaunchExePath = savedLaunchExe;
                    _logger.Log($"[✓] Tải file khởi động tùy chọn đã lưu: {Path.GetFileName(savedLaunchExe)}");
                }
            }

            string lastLspdfrExeFile = Path.Combine(appDir, "last_lspdfr_exe.txt");
            if (File.Exists(lastLspdfrExeFile))
            {
                string savedLspdfrExe = File.ReadAllText(lastLspdfrExeFile).Trim();
                if (File.Exists(savedLspdfrExe))
                {
                    value.CustomLspdfrExePath = savedLspdfrExe;
                    _logger.Log($"[✓] Tải file khởi động LSPDFR tùy chọn đã lưu: {Path.GetFileName(savedLspdfrExe)}");
                }
            }
        }
        catch { }

        // Refresh metadata in dependent view models
        DashboardVM.InitializeAsync();
        CoreModsVM.InitializeAsync();
        AddonManagerVM.RefreshDlcsAsync();
        HistoryVM.RefreshHistoryAsync();

        // Kiểm tra Nexus_ModMaster DLC ngay lập tức nếu đang ở tab AddonManager
        if (!_suppressNexusPrompt && CurrentTab == "AddonManager")
        {
            // Startup keeps this quiet through _suppressNexusPrompt. Elsewhere it only runs here
            // when the add-on tab is already current; otherwise NavigateTo starts it once the tab
            // is opened.
            _ = CheckAndPromptNexusModMasterAsync(value);
        }
    }

    /// <summary>
    /// Makes sure the Nexus_ModMaster pack file is present and listed in dlclist.xml for the
    /// install. If the file exists but is not listed, it is registered silently. If either is still
    /// missing, FindDlcFolderWithFallback leads to one of three dialogs: install from the
    /// matching-engine source, install from the other engine's source, or an explanation that no
    /// source exists. When both checks pass, it moves on to the update check.
    /// </summary>
    private async Task CheckAndPromptNexusModMasterAsync(GameInstallInfo gameInfo)
    {
        // Only check while the Add-on Manager tab is open, the prompt was not dismissed and no check is running
        if (gameInfo == null || string.IsNullOrWhiteSpace(gameInfo.GamePath) || CurrentTab != "AddonManager") return;
        if (_hasDismissedNexusActivation) return;

        if (_isCheckingNexusModMaster) return;
        _isCheckingNexusModMaster = true;

        try
        {
            // Step 1: Check if the Nexus_ModMaster dlc.rpf exists
            var modDir = Path.Combine(Path.Combine(Path.Combine(gameInfo.GamePath, "mods", "update", "x64", "dlcpacks"), "Nexus_ModMaster"), "dlc.rpf");
            bool folderExists = File.Exists(modDir);
            bool isRegistered = false;

            // Check registration in dlclist.xml
            try
            {
                var currentDlcList = await _dlcListService.ReadDlcListTextAsync(gameInfo.GamePath);
                // A plain case-insensitive substring test on the list text. A read failure leaves
                // isRegistered false, which leads into the install paths below.
                isRegistered = currentDlcList.Contains("Nexus_ModMaster", StringComparison.OrdinalIgnoreCase);
            }
            catch { }

            if (folderExists && !isRegistered)
            {
                // Register the existing DLC in dlclist.xml
                try
                {
                    // If adding the entry fails, isRegistered stays false and the install dialog
                    // is still offered.
                    await _dlcListService.AddDlcListEntryAsync(gameInfo.GamePath, "Nexus_ModMaster");
                    isRegistered = true;
                }
                catch { }
            }

            // If it has not been found, check alternate folder (Nexus_DLC_Enhanced or Nexus_DLC_Legacy) based on game engine type
            if (!folderExists || !isRegistered)
            {
                bool isEnhanced = gameInfo.IsEnhanced;
                string? fallbackDir = DlcPackManager.FindDlcFolderWithFallback(isEnhanced, out bool fallbackIsEnhanced);
                // Matching engine: the source folder found suits this install's engine type.
                if (fallbackDir != null && fallbackIsEnhanced == isEnhanced)
                {
                    string targetDlcName = isEnhanced ? "Nexus_DLC_Enhanced" : "Nexus_DLC_Legacy";
                    string engineIcon = isEnhanced ? "⚡ GTA 5 Enhanced (OpenRPF / Gen9)" : "🎮 GTA 5 Legacy (OpenIV / GTA5.exe)";
                    string engineName = isEnhanced ? "Enhanced" : "Legacy";
                    var notice = new ModernConfirmDialogConfig
                    {
                        Title = Localization.L.Tr("NexusDlc.ActivateTitle", "Yêu Cầu Kích Hoạt Nexus_ModMaster"),
                        Subtitle = Localization.L.T("NexusDlc.ActivateAutoDetect", engineIcon),
                        Icon = "📦",
                        PrimaryMessage = Localization.L.T("NexusDlc.ActivatePrimary", "Nexus_ModMaster", engineName, targetDlcName),
                        FeatureBulletPoints = new System.Collections.Generic.List<string>
                        {
                            Localization.L.T("NexusDlc.ActivateBullet1", engineIcon),
                            Localization.L.T("NexusDlc.ActivateBullet2", targetDlcName),
                            Localization.L.T("NexusDlc.ActivateBullet3", "Nexus_ModMaster"),
                            Localization.L.Tr("NexusDlc.ActivateBullet4", "Tự động đăng ký vào dlclist.xml")
                        },
                        NoteMessage = Localization.L.Tr("NexusDlc.ActivateNote", "Gói nền tảng dùng để nạp các mod Xe Replace, Nhân vật (Ped) và Bản đồ (Ymap)."),
                        ConfirmButtonText = Localization.L.T("NexusDlc.ActivateBtn", targetDlcName),
                        CancelButtonText = Localization.L.Tr("NexusDlc.ActivateLater", "✕ Để Sau / Bỏ Qua")
                    };

                    // On confirm, the pack is installed from the found source, and the add-on list
                    // is refreshed only if the install reports success. A failed install does not
                    // set the dismissal flag, so the prompt can return on the next tab visit.
                    if (await _overlayDialogService.Confirm(notice))
                    {
                        _logger.Log($"[*] Bắt đầu nạp gói nền tảng Nexus_ModMaster từ {targetDlcName}...");
                        bool success = await DlcPackManager.InstallDlcFilesAsync(fallbackDir, gameInfo, _logger, _dlcListService);
                        if (success)
                        {
                            AddonManagerVM.RefreshDlcsAsync();
                        }
                    }
                    else
                    {
                        // Declining sets the instance-wide dismissal, so later tab switches do not
                        // ask again.
                        _hasDismissedNexusActivation = true;
                    }
                }
                else if (fallbackDir != null && fallbackIsEnhanced != isEnhanced)
                {
                    // MISMATCH: Game is enhanced but only Legacy folder exists or vice versa
                    string correctFolder = isEnhanced ? "Nexus_DLC_Enhanced" : "Nexus_DLC_Legacy";
                    // Mismatch: the only source found is for the other engine. Its folder name is
                    // shown so the user can decide whether to use it anyway.
                    string foundFolderName = Path.GetFileName(fallbackDir);
                    string engineType = isEnhanced ? "⚡ GTA 5 Enhanced" : "🎮 GTA 5 Legacy";
                    string targetEngineName = isEnhanced ? "Enhanced" : "Legacy";

                    var notice = new ModernConfirmDialogConfig
                    {
                        Title = Localization.L.Tr("NexusDlc.ActivateFallbackTitle", "Kích Hoạt Gói Nền Tảng Nexus_ModMaster"),
                        Subtitle = Localization.L.T("NexusDlc.ActivateFallbackSub", engineType, correctFolder),
                        Icon = "⚠️",
                        PrimaryMessage = Localization.L.T("NexusDlc.ActivateFallbackPrimary", targetEngineName, correctFolder, foundFolderName),
                        FeatureBulletPoints = new System.Collections.Generic.List<string>
                        {
                            Localization.L.T("NexusDlc.ActivateFallbackBullet1", isEnhanced ? "⚡ Enhanced" : "🎮 Legacy"),
                            Localization.L.T("NexusDlc.ActivateFallbackBullet2", foundFolderName),
                            Localization.L.T("NexusDlc.ActivateFallbackBullet3", correctFolder)
                        },
                        NoteMessage = Localization.L.T("NexusDlc.ActivateBullet3", "Nexus_ModMaster"),
                        ConfirmButtonText = Localization.L.T("NexusDlc.ActivateFallbackBtn", foundFolderName),
                        CancelButtonText = Localization.L.Tr("NexusDlc.ActivateFallbackSkip", "✕ Bỏ Qua / Tôi Sẽ Thêm Thư Mục Sau")
                    };

                    if (await _overlayDialogService.Confirm(notice))
                    {
                        _logger.Log($"[*] Bắt đầu nạp gói nền tảng Nexus_ModMaster từ {foundFolderName}...");
                        bool success = await DlcPackManager.InstallDlcFilesAsync(fallbackDir, gameInfo, _logger, _dlcListService);
                        if (success)
                        {
                            AddonManagerVM.RefreshDlcsAsync();
                        }
                    }
                    else
                    {
                        _hasDismissedNexusActivation = true;
                    }
                }
                else
                {
                    // Set before the dialog, so this explanation appears only once per instance
                    // whatever the user clicks.
                    _hasDismissedNexusActivation = true;

                    string engineTypeHint = isEnhanced ? "⚡ GTA 5 Enhanced -> Cần thư mục 'Nexus_DLC_Enhanced'" : "🎮 GTA 5 Legacy -> Cần thư mục 'Nexus_DLC_Legacy'";
                    var notice = new ModernConfirmDialogConfig
                    {
                        Title = Localization.L.Tr("NexusDlc.MissingTitle", "Chưa Có Gói Nền Tảng Nexus_ModMaster"),
                        Subtitle = Localization.L.Tr("NexusDlc.MissingSub", "Yêu Cầu Chuẩn Bị Thư Mục DLC Cục Bộ"),
                        Icon = "📁",
                        PrimaryMessage = Localization.L.T("NexusDlc.MissingPrimary", "Nexus_ModMaster", engineTypeHint),
                        FeatureBulletPoints = new System.Collections.Generic.List<string>
                        {
                            Localization.L.T("NexusDlc.MissingBullet1", "Nexus_DLC_Legacy"),
                            Localization.L.T("NexusDlc.MissingBullet2", "Nexus_DLC_Enhanced"),
                            Localization.L.Tr("NexusDlc.MissingBullet3", "Tool sẽ tự động nhận diện và kích hoạt khi bạn mở lại phần mềm")
                        },
                        NoteMessage = Localization.L.Tr("NexusDlc.MissingNote", "Sau khi tạo thư mục và copy dlc.rpf vào, hãy mở lại Tool để kích hoạt."),
                        ConfirmButtonText = Localization.L.Tr("DataDlc.Understood", "Đã Hiểu"),
                        CancelButtonText = Localization.L.Tr("Common.Cancel", "✕ Đóng")
                    };
                    await _overlayDialogService.Confirm(notice);
                }
            }
            else
            {
                // DLC folder found and properly registered, proceed to check updates
                await CheckAndPromptNexusDlcUpdateAsync(gameInfo);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Lỗi khi kiểm tra gói Nexus_ModMaster: {ex.Message}", ex);
        }
        finally
        {
            _isCheckingNexusModMaster = false;
        }
    }

    /// <summary>
    /// Offers a smart merge when NeedsDlcUpdate reports that the installed pack is behind the local
    /// source folder. The prompt is skipped for a file key that was already answered. Declining, or
    /// accepting with a successful update, stores the key; a failed update does not, so the prompt
    /// returns on the next check.
    /// </summary>
    private async Task CheckAndPromptNexusDlcUpdateAsync(GameInstallInfo gameInfo)
    {
        try
        {
            bool isEnhanced = gameInfo.IsEnhanced;
            // Prefers the source for this install's engine and falls back to the other, so a
            // mismatched source can still drive updates.
            string? currentDir = DlcPackManager.FindDlcFolder(isEnhanced) ?? DlcPackManager.FindDlcFolder(!isEnhanced);

            if (currentDir != null && DlcPackManager.NeedsDlcUpdate(gameInfo.DlcPacksPath, currentDir, isEnhanced))
            {
                var dlcRpf = Path.Combine(currentDir, "dlc.rpf");
                FileInfo? fileInfo = File.Exists(dlcRpf) ? new FileInfo(dlcRpf) : null;
                if (fileInfo != null)
                {
                    // Key example: the same dlc.rpf path with an unchanged write time and length
                    // gives the same key, while copying in a new file changes the ticks and
                    // re-enables the prompt. Without a dlc.rpf there is no key, so nothing
                    // suppresses the prompt.
                    string fileKey = $"{dlcRpf}_{fileInfo.LastWriteTimeUtc.Ticks}_{fileInfo.Length}";
                    if (string.Equals(_dismissedUpdateFileKey, fileKey, StringComparison.Ordinal))
                    {
                        return;
                    }
                }

                string foundDlcName = Path.GetFileName(currentDir);
                string engineIcon = isEnhanced ? "⚡ GTA 5 Enhanced" : "🎮 GTA 5 Legacy";

                var notice = new ModernConfirmDialogConfig
                {
                    Title = Localization.L.Tr("DataDlc.UpdateTitle", "Cập Nhật Gói Nền Tảng Data_dlc"),
                    Subtitle = Localization.L.T("DataDlc.UpdateSubtitle", foundDlcName, engineIcon),
                    Icon = "🔄",
                    PrimaryMessage = Localization.L.T("DataDlc.UpdatePrimaryMessage", "Nexus_ModMaster"),
                    FeatureBulletPoints = new System.Collections.Generic.List<string>
                    {
                        Localization.L.T("DataDlc.UpdateBullet1", foundDlcName),
                        Localization.L.Tr("DataDlc.UpdateBullet2", "Bảo tồn nguyên vẹn 100% Xe Replace, Nhân vật (Ped), Bản đồ (Ymap)"),
                        Localization.L.Tr("DataDlc.UpdateBullet3", "Tự động nâng cấp shader & texture Gen9 DX12 nếu là bản GTA 5 Enhanced"),
                        Localization.L.Tr("DataDlc.UpdateBullet4", "Đảm bảo đăng ký kích hoạt chính xác trong dlclist.xml")
                    },
                    NoteMessage = Localization.L.Tr("DataDlc.UpdateNote", "Quá trình cập nhật an toàn tuyệt đối và không làm mất bất kỳ mod nào đã cài đặt."),
                    ConfirmButtonText = Localization.L.Tr("DataDlc.UpdateConfirm", "⚡ Cập Nhật Ngay (Smart Merge)"),
                    CancelButtonText = Localization.L.Tr("DataDlc.UpdateCancel", "✕ Hủy Bỏ")
                };

                if (await _overlayDialogService.Confirm(notice))
                {
                    _logger.Log($"[*] Bắt đầu cập nhật gói nền tảng Nexus_ModMaster từ {foundDlcName}...");
                    var result = await DlcPackManager.SmartUpdateDlcAsync(currentDir, gameInfo, _logger, _dlcListService, _gen9Service);
                    // GetIsUpdated decides the outcome. On success, the key of the file that was
                    // offered is stored and the add-on list refreshed before the summary dialog is
                    // shown.
                    if (result.GetIsUpdated())
                    {
                        if (fileInfo != null)
                        {
                            _dismissedUpdateFileKey = $"{dlcRpf}_{fileInfo.LastWriteTimeUtc.Ticks}_{fileInfo.Length}";
                        }
                        AddonManagerVM.RefreshDlcsAsync();

                        var successNotice = new ModernConfirmDialogConfig
                        {
                            Title = Localization.L.Tr("DataDlc.SuccessTitle", "Cập Nhật Data_dlc Thành Công"),
                            Subtitle = Localization.L.Tr("DataDlc.SuccessSubtitle", "Nexus_ModMaster Smart Merge (Cách 1)"),
                            Icon = "🎉",
                            PrimaryMessage = result.GetSummary(),
                            FeatureBulletPoints = new System.Collections.Generic.List<string>
                            {
                                Localization.L.T("DataDlc.SuccessVehicleCount", result.GetInstalledCount()),
                                Localization.L.T("DataDlc.SuccessPedCount", result.GetSkippedCount()),
                                Localization.L.T("DataDlc.SuccessMapCount", result.GetFailedCount()),
                                Localization.L.Tr("DataDlc.SuccessSynced", "Đã đồng bộ an toàn với dlclist.xml")
                            },
                            NoteMessage = Localization.L.Tr("DataDlc.SuccessNote", "Bạn có thể vào game trải nghiệm ngay hoặc tiếp tục cài đặt các bản mod khác."),
                            ConfirmButtonText = Localization.L.Tr("DataDlc.SuccessClose", "✓ Đóng"),
                            CancelButtonText = string.Empty
                        };
                        await _overlayDialogService.Confirm(successNotice);
                    }
                    else
                    {
                        // PrimaryMessage uses result.Message, falling back to the summary when
                        // Message is null.
                        var errorNotice = new ModernConfirmDialogConfig
                        {
                            Title = Localization.L.Tr("DataDlc.ErrorTitle", "Lỗi Cập Nhật Data_dlc"),
                            Subtitle = Localization.L.Tr("DataDlc.ErrorSubtitle", "Nexus_ModMaster Smart Merge"),
                            Icon = "❌",
                            PrimaryMessage = Localization.L.T("DataDlc.ErrorMessage", result.Message ?? result.GetSummary()),
                            ConfirmButtonText = Localization.L.Tr("DataDlc.Understood", "Đã Hiểu"),
                            CancelButtonText = string.Empty
                        };
                        await _overlayDialogService.Confirm(errorNotice);
                    }
                }
                else
                {
                    if (fileInfo != null)
                    {
                        _dismissedUpdateFileKey = $"{dlcRpf}_{fileInfo.LastWriteTimeUtc.Ticks}_{fileInfo.Length}";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Lỗi khi kiểm tra cập nhật Data_dlc: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Manual trigger. It uses the locator's SelectedInstall, which ApplyGameSelection sets, and
    /// does nothing without a game path.
    /// </summary>
    [RelayCommand]
    public async Task UpdateNexusModMasterDlcAsync()
    {
        var game = _gameDetectionService.SelectedInstall;
        if (game != null && !string.IsNullOrWhiteSpace(game.GamePath))
        {
            // Forget the dismissed update so the prompt is shown again
            _dismissedUpdateFileKey = null;
            await CheckAndPromptNexusDlcUpdateAsync(game);
        }
    }

    /// <summary>
    /// Switches tabs and starts the matching refresh. FiveMConverter is refused when IsStudio is
    /// false: CurrentTab stays unchanged, but a change notification is raised anyway so a bound tab
    /// selector rereads the current tab instead of showing the refused one.
    /// </summary>
    [RelayCommand]
    public void NavigateTo(string tabName)
    {
        if (tabName == "FiveMConverter" && !_authService.IsStudio())
        {
            OnPropertyChanged("CurrentTab");
            if (_overlayDialogService != null)
            {
                _overlayDialogService.Confirm(new ModernConfirmDialogConfig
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
                _logger.LogWarning("[💎 STUDIO ONLY] Tab Chuyển Đổi FiveM chỉ dành riêng cho tài khoản Studio (Pro Shop)!");
            }
            return;
        }

        CurrentTab = tabName;
        if (tabName == "CoreMods") CoreModsVM.InitializeAsync();
        if (tabName == "Gameconfig") GameconfigVM.InitializeAsync();
        if (tabName == "HandlingEditor") HandlingEditorVM.InitializeAsync();

        // Opening the add-on tab refreshes the DLC list and starts the activation check. The
        // check's own guards keep it to one run at a time and stop it after dismissal.
        if (tabName == "AddonManager")
        {
            AddonManagerVM.RefreshDlcsAsync();
            if (SelectedGame != null)
            {
                _ = CheckAndPromptNexusModMasterAsync(SelectedGame);
            }
        }

        if (tabName == "ReplaceMod") ReplaceModVM.InitializeAsync();
        if (tabName == "History") HistoryVM.RefreshHistoryAsync();
        if (tabName == "Dashboard") DashboardVM.RunDoctorCheckAsync();
    }

    /// <summary>
    /// The folder picker is tried first. Only an exception, not a cancel, switches to picking the
    /// executable file, whose directory is then used. If no directory can be taken from the picked
    /// path, the path itself is used.
    /// </summary>
    [RelayCommand]
    public void BrowseGameDirectory()
    {
        try
        {
            var dialog = new FolderPicker();
            dialog.Title = "Chọn thư mục cài đặt game GTA 5 (Thư mục chứa GTA5.exe)";

            if (dialog.ShowDialog() == true)
            {
                var folder = dialog.SelectedPath;
                ApplyGameFolder(folder);
            }
        }
        catch
        {
            var fallbackDialog = new FileDialogOpener();
            fallbackDialog.SetTitle("Chọn file GTA5.exe trong thư mục game");
            fallbackDialog.SetFilter("File Thực Thi Game (GTA5.exe;PlayGTAV.exe)|GTA5.exe;PlayGTAV.exe|Tất cả file (*.*)|*.*");
            if (fallbackDialog.ShowDialog() == true)
            {
                var dir = Path.GetDirectoryName(fallbackDialog.GetFileName()) ?? fallbackDialog.GetFileName();
                ApplyGameFolder(dir);
            }
        }
    }

    /// <summary>
    /// Marks one entry as selected, closes the picker, and makes it SelectedGame. When it was
    /// already SelectedGame the setter raises nothing, so ApplyGameSelection is called directly.
    /// With force false, that call still returns early if the path|exe key is unchanged.
    /// </summary>
    [RelayCommand]
    public void SelectGameVersion(GameInstallInfo game)
    {
        if (game == null) return;

        foreach (var g in DetectedGames)
        {
            g.IsCurrentlySelected = (g == game);
        }

        IsSelectGameModalOpen = false;
        
        bool wasAlreadySelected = (SelectedGame == game);
        SelectedGame = game;

        if (wasAlreadySelected)
        {
            ApplyGameSelection(game, force: false);
        }

        _logger.LogSuccess($"[✓] Đã chọn làm việc với phiên bản: {game.GamePath} ({game.EditionDisplayName})");
    }

    /// <summary>
    /// With at most one known install, it rescans first and replaces the list only when the scan
    /// finds something. The selection is re-marked by path and selected exe, not by reference,
    /// because rescanned entries are new objects. If one install or none remains, it opens the
    /// folder browser instead of the picker.
    /// </summary>
    [RelayCommand]
    public async Task OpenSelectGameModal()
    {
        if (DetectedGames.Count <= 1)
        {
            var scannedGames = await _gameDetectionService.FindInstallationsAsync(false);
            if (scannedGames != null && scannedGames.Count > 0)
            {
                DetectedGames.Clear();
                foreach (var g in scannedGames)
                {
                    DetectedGames.Add(g);
                }
                OnPropertyChanged(nameof(HasMultipleGames));
            }
        }

        if (DetectedGames.Count > 1)
        {
            foreach (var g in DetectedGames)
            {
                g.IsCurrentlySelected = SelectedGame != null && 
                    string.Equals(g.GamePath, SelectedGame.GamePath, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(g.SelectedExeName, SelectedGame.SelectedExeName, StringComparison.OrdinalIgnoreCase);
            }
            
            string flagFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "suppress_game_selection_modal.flag");
            // When the value read from disk differs from the property, the change handler runs and
            // rewrites the same file.
            DontShowGameSelectionModalAgain = File.Exists(flagFilePath);
            IsSelectGameModalOpen = true;
        }
        else
        {
            BrowseGameDirectory();
        }
    }

    /// <summary>
    /// Closing without a new pick keeps SelectedGame. The call reapplies it and is a no-op when
    /// that key was already applied.
    /// </summary>
    [RelayCommand]
    public void CloseSelectGameModal()
    {
        IsSelectGameModalOpen = false;
        if (SelectedGame != null)
        {
            ApplyGameSelection(SelectedGame, force: false);
        }
    }

    /// <summary>
    /// Runs synchronously from the generated setter when the value changes. A null value applies
    /// nothing and clears nothing.
    /// </summary>
    partial void OnSelectedGameChanged(GameInstallInfo? value)
    {
        if (value != null)
        {
            ApplyGameSelection(value);
        }
    }

    /// <summary>
    /// Keeps CanSubmitFeedback in step with the flag it is computed from.
    /// </summary>
    partial void OnIsSubmittingFeedbackChanged(bool value)
    {
        OnPropertyChanged(nameof(CanSubmitFeedback));
    }

    /// <summary>
    /// Writes the flag file with "1" when the box is checked and deletes it when unchecked; only
    /// the file's existence is ever read back. Errors are logged, so after a failure the in-memory
    /// choice can differ from what is on disk.
    /// </summary>
    partial void OnDontShowGameSelectionModalAgainChanged(bool value)
    {
        try
        {
            string flagFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "suppress_game_selection_modal.flag");
            if (value)
            {
                File.WriteAllText(flagFilePath, "1");
                _logger.Log("[✓] Đã bật tùy chọn: Không tự động hiện lại khung chọn phiên bản GTA 5 trên máy này.");
            }
            else
            {
                if (File.Exists(flagFilePath))
                {
                    File.Delete(flagFilePath);
                }
                _logger.Log("[✓] Đã bỏ tùy chọn: Sẽ tiếp tục hiện lại khung chọn phiên bản GTA 5 khi phát hiện nhiều bản cài.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Lỗi lưu trạng thái ẩn khung chọn game: " + ex.Message);
        }
    }

    /// <summary>
    /// Inspects the folder, and if it is not an install, tries a fixed subfolder of it, so picking
    /// the folder that contains the install also works. A found install is added only if no entry
    /// shares both its path and selected exe (ignoring case), then selected, which runs
    /// ApplyGameSelection through the change handler. An unrecognised folder is logged and reported
    /// in a warning dialog.
    /// </summary>
    private void ApplyGameFolder(string folder)
    {
        var inspected = _gameDetectionService.GetInstallInfo(folder);
        if (inspected == null)
        {
            var cleanPath = Path.Combine(folder, "Grand Theft Auto V");
            if (Directory.Exists(cleanPath))
            {
                inspected = _gameDetectionService.GetInstallInfo(cleanPath);
            }
        }

        if (inspected != null)
        {
            // Only add to detected games list if not already added
            if (!DetectedGames.Any(g => string.Equals(g.GamePath, inspected.GamePath, StringComparison.OrdinalIgnoreCase) && 
                                       string.Equals(g.SelectedExeName, inspected.SelectedExeName, StringComparison.OrdinalIgnoreCase)))
            {
                DetectedGames.Add(inspected);
                OnPropertyChanged(nameof(HasMultipleGames));
            }
            
            SelectedGame = inspected;
            IsSelectGameModalOpen = false;
            // Also sets GameVersionDisplay, which ApplyGameSelection does not touch.
            GameVersionBadge = $"[{inspected.Platform}] v{inspected.ProductVersion} (Build {inspected.BuildNumber})";
            GameVersionDisplay = GameVersionBadge;
            _logger.LogSuccess("[✓] Đã chọn và xác nhận thư mục GTA 5: " + inspected.GamePath);
        }
        else
        {
            _logger.LogError("Thư mục được chọn không chứa file GTA5.exe hợp lệ: " + folder);
            MessageDialog.Show("Thư mục được chọn không chứa file GTA5.exe hợp lệ:\n" + folder + "\n\nVui lòng chọn đúng thư mục chứa game GTA 5!", "Thông Báo", MessageButtons.OK, MessageIcon.Warning);
        }
    }

    /// <summary>
    /// Without a selected install nothing is launched; only an error is logged.
    /// </summary>
    [RelayCommand]
    public async Task LaunchGameAsync()
    {
        if (SelectedGame == null)
        {
            _logger.LogError("Vui lòng chọn hoặc trỏ đường dẫn game trước khi khởi động!");
            return;
        }
        await _launcherService.LaunchAsync(SelectedGame, false);
    }

    /// <summary>
    /// The chosen path is kept on the current install and saved to last_launch_exe.txt.
    /// ApplyGameSelection reads that file back for whichever install is applied next, since the
    /// file is not tied to an install. A save failure is ignored.
    /// </summary>
    [RelayCommand]
    public void SelectLaunchExe()
    {
        if (SelectedGame == null || string.IsNullOrWhiteSpace(SelectedGame.GamePath))
        {
            _logger.LogError("Vui lòng trỏ đường dẫn game trước khi chọn file khởi động!");
            return;
        }

        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn File Khởi Động GTA 5 Tùy Chỉnh (*.exe)");
        dialog.SetInitialDirectory(SelectedGame.GamePath);
        dialog.SetFilter("File thực thi (*.exe)|*.exe|Tất cả tệp (*.*)|*.*");
        dialog.SetMultiselect(false);

        if (dialog.ShowDialog() == true)
        {
            var selectedPath = dialog.GetFileName();
            SelectedGame.CustomLaunchExePath = selectedPath;
            _logger.LogSuccess($"[✓] Đã chỉ định file khởi động game: {Path.GetFileName(selectedPath)} ({selectedPath})");

            // Lưu vào cache
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                File.WriteAllText(Path.Combine(appDir, "last_launch_exe.txt"), selectedPath);
            }
            catch { }
        }
    }

    /// <summary>
    /// Clears the override and deletes the saved file, so it is not restored on the next selection.
    /// Delete errors are ignored.
    /// </summary>
    [RelayCommand]
    public void ResetLaunchExe()
    {
        if (SelectedGame != null)
        {
            SelectedGame.CustomLaunchExePath = null;
            _logger.Log("[✓] Đã đặt lại file khởi động về mặc định (PlayGTAV.exe / GTA5.exe).");
            
            try
            {
                string lastLaunchExeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "last_launch_exe.txt");
                if (File.Exists(lastLaunchExeFile))
                {
                    File.Delete(lastLaunchExeFile);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// After a failed launch, the warning dialog appears only when no existing custom exe is
    /// configured and the default hook executable is missing from the game folder. Other failures
    /// show nothing here.
    /// </summary>
    [RelayCommand]
    public async Task LaunchLspdfrAsync()
    {
        if (SelectedGame == null)
        {
            _logger.LogError("Vui lòng chọn hoặc trỏ đường dẫn game trước khi khởi động LSPDFR!");
            return;
        }

        bool success = await _launcherService.LaunchAsync(SelectedGame);
        if (!success)
        {
            // Nếu thiếu RPH và chưa cấu hình custom exe, báo cho người dùng cách chọn file
            bool hasRphDefault = File.Exists(Path.Combine(SelectedGame.GamePath, "RAGEPluginHook.exe"));
            if (string.IsNullOrWhiteSpace(SelectedGame.CustomLspdfrExePath) || !File.Exists(SelectedGame.CustomLspdfrExePath))
            {
                if (!hasRphDefault)
                {
                    MessageDialog.Show("Không tìm thấy file RAGEPluginHook.exe trong thư mục game:\n" + SelectedGame.GamePath + "\n\nBạn có thể chuột phải vào nút 'Mở LSPDFR' để chọn file .exe khởi động tùy chỉnh!", "Thông Báo LSPDFR", MessageButtons.OK, MessageIcon.Warning);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as SelectLaunchExe, saved to last_lspdfr_exe.txt, which is likewise shared by
    /// every install applied later.
    /// </summary>
    [RelayCommand]
    public void SelectLspdfrExe()
    {
        if (SelectedGame == null || string.IsNullOrWhiteSpace(SelectedGame.GamePath))
        {
            _logger.LogError("Vui lòng trỏ đường dẫn game trước khi chọn file khởi động LSPDFR!");
            return;
        }

        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn File Khởi Động LSPDFR Tùy Chỉnh (*.exe)");
        dialog.SetInitialDirectory(SelectedGame.GamePath);
        dialog.SetFilter("File thực thi (*.exe)|*.exe|Tất cả tệp (*.*)|*.*");
        dialog.SetMultiselect(false);

        if (dialog.ShowDialog() == true)
        {
            var selectedPath = dialog.GetFileName();
            SelectedGame.CustomLspdfrExePath = selectedPath;
            _logger.LogSuccess($"[✓] Đã chỉ định file khởi động LSPDFR: {Path.GetFileName(selectedPath)} ({selectedPath})");

            // Lưu vào cache
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                File.WriteAllText(Path.Combine(appDir, "last_lspdfr_exe.txt"), selectedPath);
            }
            catch { }
        }
    }

    /// <summary>
    /// Clears the override and deletes its saved file, so ApplyGameSelection no longer restores it.
    /// Delete errors are ignored.
    /// </summary>
    [RelayCommand]
    public void ResetLspdfrExe()
    {
        if (SelectedGame != null)
        {
            SelectedGame.CustomLspdfrExePath = null;
            _logger.Log("[✓] Đã đặt lại file khởi động LSPDFR về mặc định (RAGEPluginHook.exe).");
            
            try
            {
                string lastLspdfrExeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "last_lspdfr_exe.txt");
                if (File.Exists(lastLspdfrExeFile))
                {
                    File.Delete(lastLspdfrExeFile);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Replaces the status-bar text, which would otherwise keep showing the last entry after the
    /// log is cleared.
    /// </summary>
    [RelayCommand]
    public void ClearLogs()
    {
        _logger.ClearLog();
        LatestLogText = "Đã xóa toàn bộ nhật ký.";
    }

    /// <summary>
    /// The default file name carries the local time to the second, so repeated exports get distinct
    /// suggested names. An exception from the write is not caught here.
    /// </summary>
    [RelayCommand]
    public void ExportLogs()
    {
        var dialog = new FileDialogSaver();
        dialog.SetFilter("Text File (*.txt)|*.txt");
        dialog.SetFileName($"gta5_mod_log_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
        if (dialog.ShowDialog() == true)
        {
            File.WriteAllText(dialog.GetFileName(), _logger.ExportText());
            _logger.LogSuccess($"Đã xuất file log ra: {dialog.GetFileName()}");
        }
    }
}
