/*
 * Shows a crash diagnosis as an overlay and offers a repair chosen from that diagnosis. If no
 * crash was found it shows a plain status panel; otherwise it shows a detailed panel.
 * ShowAndWaitAsync stores the result and game path in fields, fills the UI, and then waits on a
 * completion source that only the close button completes; every button handler reads those same
 * two fields. The auto-fix handler checks a fixed sequence of cases and acts only on the first
 * that applies, behind a confirmation panel that is reused afterwards for result alerts. Its
 * helpers rename folders or files to ".disabled", rewrite .ini files, call IDlcListService from
 * the app's service provider, and prune list entries that refer to a removed pack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using App.Notifications;
using Bindings;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationCrashDiagnosticOverlay : UserControl
    {
        /// <summary>
        /// The diagnosis being shown. It is assigned only by ShowAndWaitAsync, so any handler that
        /// runs before the first show sees null and has to guard for it.
        /// </summary>
        private CrashDiagnosticResult _result;
        /// <summary>
        /// Game root folder passed to ShowAndWaitAsync. Every repair, search and "open folder"
        /// action builds its paths from this value.
        /// </summary>
        private string _gamePath;
        /// <summary>
        /// Completed only by BtnClose_Click. ShowAndWaitAsync awaits it, so the overlay stays
        /// visible until the close button is pressed.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        // Header UI Controls
        private Border _headerIconBorder;
        private TextBlock _txtHeaderIcon;
        private TextBlock _txtDialogTitle;
        private Border _statusBadge;
        private TextBlock _txtStatusBadge;
        private TextBlock _txtHeaderSubtitle;

        // Panels & State Content Elements
        private Border _panelSafeMode;
        private TextBlock _txtSafeScanTime;

        private ScrollViewer _panelDangerMode;
        private TextBlock _txtDangerTitle;
        private TextBlock _txtDangerCrashTime;
        private TextBlock _txtDangerFaultModule;
        private Grid _rowDangerDlcFolder;
        private TextBlock _txtDangerDlcFolder;
        private Grid _rowDangerFaultPath;
        private TextBlock _txtDangerFaultPath;
        /// <summary>
        /// Row with the open-folder action. It is visible when either a DLC folder path or a fault
        /// file path is present, and hidden only when both are blank.
        /// </summary>
        private Grid _rowDangerOpenFolder;
        private TextBlock _txtDangerExceptionCode;

        // Badges
        private Border _badgeGameconfig;
        private TextBlock _txtGameconfig;
        private Border _badgeHeap;
        private TextBlock _txtHeap;
        private Border _badgePackfile;
        private TextBlock _txtPackfile;

        private TextBlock _txtDangerDiagnosisDetails;
        private ItemsControl _listDangerFixSteps;
        private TextBox _txtDangerRawLog;

        private Button _btnCopyResult;
        private Button _btnAutoFix;
        private Button _btnOpenGameDir;
        private Button _btnClose;

        // Embedded Custom Hybrid Dialog Modal Controls
        private Border _panelAutoFixDialog;
        private Border _dialogIconBorder;
        private TextBlock _txtDialogIcon;
        private TextBlock _txtDialogHeaderTitle;
        private TextBlock _txtDialogHeaderSubtitle;
        private TextBlock _txtDialogHeading;
        private TextBlock _txtDialogBody;
        private Border _boxDialogAction;
        private TextBlock _txtDialogAction;
        private TextBlock _txtDialogQuestion;
        private Button _btnDialogCancel;
        private Button _btnDialogConfirm;

        /// <summary>
        /// Completed by the dialog's confirm and cancel click handlers with true or false. Only
        /// PromptConfirmDialogAsync replaces it; ShowDialogAlertAsync uses its own local source
        /// instead.
        /// </summary>
        private TaskCompletionSource<bool> _dialogTcs;

        public WorkstationCrashDiagnosticOverlay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loads the XAML and caches each named control once. A name missing from the markup leaves
        /// its field null, which is why every later use of these fields is null-checked.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            // Retrieve UI controls
            _headerIconBorder = this.FindControl<Border>("HeaderIconBorder");
            _txtHeaderIcon = this.FindControl<TextBlock>("TxtHeaderIcon");
            _txtDialogTitle = this.FindControl<TextBlock>("TxtDialogTitle");
            _statusBadge = this.FindControl<Border>("StatusBadge");
            _txtStatusBadge = this.FindControl<TextBlock>("TxtStatusBadge");
            _txtHeaderSubtitle = this.FindControl<TextBlock>("TxtHeaderSubtitle");

            _panelSafeMode = this.FindControl<Border>("PanelSafeMode");
            _txtSafeScanTime = this.FindControl<TextBlock>("TxtSafeScanTime");

            _panelDangerMode = this.FindControl<ScrollViewer>("PanelDangerMode");
            _txtDangerTitle = this.FindControl<TextBlock>("TxtDangerTitle");
            _txtDangerCrashTime = this.FindControl<TextBlock>("TxtDangerCrashTime");
            _txtDangerFaultModule = this.FindControl<TextBlock>("TxtDangerFaultModule");
            _rowDangerDlcFolder = this.FindControl<Grid>("RowDangerDlcFolder");
            _txtDangerDlcFolder = this.FindControl<TextBlock>("TxtDangerDlcFolder");
            _rowDangerFaultPath = this.FindControl<Grid>("RowDangerFaultPath");
            _txtDangerFaultPath = this.FindControl<TextBlock>("TxtDangerFaultPath");
            _rowDangerOpenFolder = this.FindControl<Grid>("RowDangerOpenFolder");
            _txtDangerExceptionCode = this.FindControl<TextBlock>("TxtDangerExceptionCode");

            // Badges
            _badgeGameconfig = this.FindControl<Border>("BadgeGameconfig");
            _txtGameconfig = this.FindControl<TextBlock>("TxtGameconfig");
            _badgeHeap = this.FindControl<Border>("BadgeHeap");
            _txtHeap = this.FindControl<TextBlock>("TxtHeap");
            _badgePackfile = this.FindControl<Border>("BadgePackfile");
            _txtPackfile = this.FindControl<TextBlock>("TxtPackfile");

            _txtDangerDiagnosisDetails = this.FindControl<TextBlock>("TxtDangerDiagnosisDetails");
            _listDangerFixSteps = this.FindControl<ItemsControl>("ListDangerFixSteps");
            _txtDangerRawLog = this.FindControl<TextBox>("TxtDangerRawLog");

            _btnCopyResult = this.FindControl<Button>("BtnCopyResult");
            _btnAutoFix = this.FindControl<Button>("BtnAutoFix");
            _btnOpenGameDir = this.FindControl<Button>("BtnOpenGameDir");
            _btnClose = this.FindControl<Button>("BtnClose");

            // Dialog Controls
            _panelAutoFixDialog = this.FindControl<Border>("PanelAutoFixDialog");
            _dialogIconBorder = this.FindControl<Border>("DialogIconBorder");
            _txtDialogIcon = this.FindControl<TextBlock>("TxtDialogIcon");
            _txtDialogHeaderTitle = this.FindControl<TextBlock>("TxtDialogHeaderTitle");
            _txtDialogHeaderSubtitle = this.FindControl<TextBlock>("TxtDialogHeaderSubtitle");
            _txtDialogHeading = this.FindControl<TextBlock>("TxtDialogHeading");
            _txtDialogBody = this.FindControl<TextBlock>("TxtDialogBody");
            _boxDialogAction = this.FindControl<Border>("BoxDialogAction");
            _txtDialogAction = this.FindControl<TextBlock>("TxtDialogAction");
            _txtDialogQuestion = this.FindControl<TextBlock>("TxtDialogQuestion");
            _btnDialogCancel = this.FindControl<Button>("BtnDialogCancel");
            _btnDialogConfirm = this.FindControl<Button>("BtnDialogConfirm");
        }

        /// <summary>
        /// Swaps in a fresh close-completion source before filling the UI, so that the close button
        /// ends this call and not an earlier one. The overlay is hidden only after the await
        /// resumes.
        /// </summary>
        public async Task ShowAndWaitAsync(CrashDiagnosticResult result, string gamePath)
        {
            _result = result;
            _gamePath = gamePath;
            _tcs = new TaskCompletionSource<bool>();
            // Must run after the fields are assigned, because it reads _result directly.
            ApplyResultToUI();
            this.IsVisible = true;
            await _tcs.Task;
            this.IsVisible = false;
        }

        /// <summary>
        /// Chooses the no-crash layout when the result is null or reports no crash, and the
        /// detailed layout otherwise. Each control is touched only if its lookup succeeded.
        /// </summary>
        private void ApplyResultToUI()
        {
            if (_result == null || !_result.HasCrashDetected)
            {
                if (_panelSafeMode != null) _panelSafeMode.IsVisible = true;
                if (_panelDangerMode != null) _panelDangerMode.IsVisible = false;
                if (_btnCopyResult != null) _btnCopyResult.IsVisible = false;
                if (_btnAutoFix != null) _btnAutoFix.IsVisible = false;
                if (_txtHeaderIcon != null) _txtHeaderIcon.Text = "🛡️";
                // The status badge reuses the same background and foreground values that
                // SetupBadge uses for a present item.
                if (_statusBadge != null) _statusBadge.Background = new SolidColorBrush(Color.Parse("#ECFDF5"));
                if (_txtStatusBadge != null)
                {
                    _txtStatusBadge.Foreground = new SolidColorBrush(Color.Parse("#059669"));
                    _txtStatusBadge.Text = "HỆ THỐNG AN TOÀN";
                }
                if (_txtHeaderSubtitle != null) _txtHeaderSubtitle.Text = "Kiểm tra nhật ký hệ thống: Game hoạt động bình thường, không bị sập";
                // The scan time comes from the local clock at display time, not from the result.
                if (_txtSafeScanTime != null) _txtSafeScanTime.Text = DateTime.Now.ToString("HH:mm:ss - dd/MM/yyyy");
            }
            else
            {
                if (_panelSafeMode != null) _panelSafeMode.IsVisible = false;
                if (_panelDangerMode != null) _panelDangerMode.IsVisible = true;
                if (_btnCopyResult != null) _btnCopyResult.IsVisible = true;
                if (_btnAutoFix != null)
                {
                    // Re-enables the button and restores its label, because a successful fix
                    // disables it and changes its text. A later show would otherwise inherit that
                    // finished state.
                    _btnAutoFix.IsVisible = true;
                    _btnAutoFix.IsEnabled = true;
                    _btnAutoFix.Content = "⚡ Tự Động Khắc Phục Sự Cố (👑 VIP)";
                }
                if (_txtHeaderIcon != null) _txtHeaderIcon.Text = "⚠️";
                // Same background and foreground values that SetupBadge uses for a missing item.
                if (_statusBadge != null) _statusBadge.Background = new SolidColorBrush(Color.Parse("#FEF2F2"));
                if (_txtStatusBadge != null)
                {
                    _txtStatusBadge.Foreground = new SolidColorBrush(Color.Parse("#DC2626"));
                    _txtStatusBadge.Text = "PHÁT HIỆN VĂNG GAME";
                }
                if (_txtHeaderSubtitle != null) _txtHeaderSubtitle.Text = "Phát hiện sự cố sập game";

                if (_txtDangerTitle != null) _txtDangerTitle.Text = _result.SummaryTitle;
                // When no crash time was recorded, a fixed placeholder text is shown instead of a
                // timestamp.
                if (_txtDangerCrashTime != null) _txtDangerCrashTime.Text = _result.CrashTime.HasValue ? _result.CrashTime.Value.ToString("HH:mm:ss - dd/MM/yyyy") : "Gần đây";
                // A blank module name falls back to a label naming the main game executable.
                if (_txtDangerFaultModule != null) _txtDangerFaultModule.Text = !string.IsNullOrWhiteSpace(_result.FaultModuleName) ? _result.FaultModuleName : "GTA5.exe (Chính Game)";
                if (_txtDangerExceptionCode != null) _txtDangerExceptionCode.Text = !string.IsNullOrWhiteSpace(_result.ExceptionCode) ? _result.ExceptionCode : "Không rõ mã";

                if (!string.IsNullOrWhiteSpace(_result.DlcFolderPath))
                {
                    if (_rowDangerDlcFolder != null) _rowDangerDlcFolder.IsVisible = true;
                    if (_txtDangerDlcFolder != null)
                    {
                        // The short display form goes in the text and the full path goes in the
                        // tooltip, so long paths stay readable without losing detail.
                        _txtDangerDlcFolder.Text = _result.DisplayShortDlcFolder;
                        ToolTip.SetTip(_txtDangerDlcFolder, _result.DlcFolderPath);
                    }
                    if (_rowDangerOpenFolder != null) _rowDangerOpenFolder.IsVisible = true;
                }
                else
                {
                    if (_rowDangerDlcFolder != null) _rowDangerDlcFolder.IsVisible = false;
                    if (_rowDangerOpenFolder != null) _rowDangerOpenFolder.IsVisible = false;
                }

                if (!string.IsNullOrWhiteSpace(_result.FaultFilePath))
                {
                    if (_rowDangerFaultPath != null) _rowDangerFaultPath.IsVisible = true;
                    if (_txtDangerFaultPath != null)
                    {
                        // Only the file name is shown in the row; the full path is available
                        // through the tooltip.
                        _txtDangerFaultPath.Text = Path.GetFileName(_result.FaultFilePath);
                        ToolTip.SetTip(_txtDangerFaultPath, _result.FaultFilePath);
                    }
                    if (_rowDangerOpenFolder != null) _rowDangerOpenFolder.IsVisible = true;
                }
                else
                {
                    if (_rowDangerFaultPath != null) _rowDangerFaultPath.IsVisible = false;
                    // The open-folder row stays visible here if the DLC folder branch above showed
                    // it. Together, the two checks show the row when either path exists.
                    if (string.IsNullOrWhiteSpace(_result.DlcFolderPath) && _rowDangerOpenFolder != null)
                        _rowDangerOpenFolder.IsVisible = false;
                }

                if (_txtDangerDiagnosisDetails != null) 
                    _txtDangerDiagnosisDetails.Text = CleanDiagnosisDetails(_result.DiagnosisDetails);
                
                if (_listDangerFixSteps != null) 
                    _listDangerFixSteps.ItemsSource = BuildCleanFixSteps(_result);

                if (_txtDangerRawLog != null) 
                    _txtDangerRawLog.Text = !string.IsNullOrWhiteSpace(_result.RawLogSnippet) ? _result.RawLogSnippet : "Không có bản ghi raw log.";

                // Each badge switches between a present style and a missing style based on the
                // result's flags.
                SetupBadge(_badgeGameconfig, _txtGameconfig, _result.HasGameconfig, "Gameconfig");
                SetupBadge(_badgeHeap, _txtHeap, _result.HasHeapAdjuster, "HeapAdjuster");
                SetupBadge(_badgePackfile, _txtPackfile, _result.HasPackfileAdjuster, "PackfileAdjuster");
            }
        }

        /// <summary>
        /// Does nothing unless both the border and its text exist. For example, hasItem=false with
        /// name "HeapAdjuster" sets the missing-style brushes and the text "✕ Thiếu HeapAdjuster".
        /// The border thickness is 1 in both styles.
        /// </summary>
        private void SetupBadge(Border badge, TextBlock txt, bool hasItem, string name)
        {
            if (badge == null || txt == null) return;
            if (hasItem)
            {
                badge.Background = new SolidColorBrush(Color.Parse("#ECFDF5"));
                badge.BorderBrush = new SolidColorBrush(Color.Parse("#A7F3D0"));
                badge.BorderThickness = new Thickness(1);
                txt.Foreground = new SolidColorBrush(Color.Parse("#059669"));
                txt.Text = "✓ " + name;
            }
            else
            {
                badge.Background = new SolidColorBrush(Color.Parse("#FEF2F2"));
                badge.BorderBrush = new SolidColorBrush(Color.Parse("#FECACA"));
                badge.BorderThickness = new Thickness(1);
                txt.Foreground = new SolidColorBrush(Color.Parse("#DC2626"));
                txt.Text = "✕ Thiếu " + name;
            }
        }

        // --- Inline Custom Hybrid Dialog Helpers ---
        private async Task<bool> PromptConfirmDialogAsync(string title, string heading, string body, string actionText, string questionText = "Bạn có muốn hệ thống thực hiện khắc phục ngay không?")
        {
            // Without the dialog panel it returns false and shows nothing. Callers treat that as a
            // declined confirmation, so no fix runs.
            if (_panelAutoFixDialog == null) return false;

            // A fresh source, so the next confirm or cancel click answers this prompt rather than
            // a finished one.
            _dialogTcs = new TaskCompletionSource<bool>();

            if (_txtDialogIcon != null) 
                _txtDialogIcon.Text = "⚡";
            
            if (_txtDialogHeaderTitle != null) 
                _txtDialogHeaderTitle.Text = title;
            
            if (_txtDialogHeaderSubtitle != null) 
                _txtDialogHeaderSubtitle.Text = "Phương án xử lý sự cố văng game an toàn";
            
            if (_txtDialogHeading != null) 
                _txtDialogHeading.Text = heading;
            
            if (_txtDialogBody != null) 
                _txtDialogBody.Text = body;

            // The action box appears only when actionText has content and both of its controls
            // exist; otherwise it is hidden.
            if (!string.IsNullOrWhiteSpace(actionText) && _boxDialogAction != null && _txtDialogAction != null)
            {
                _boxDialogAction.IsVisible = true;
                _txtDialogAction.Text = actionText;
            }
            else if (_boxDialogAction != null)
            {
                _boxDialogAction.IsVisible = false;
            }

            // The question text, the cancel button and the confirm label are all set again here
            // because ShowDialogAlertAsync hides or relabels them on the same shared panel.
            if (_txtDialogQuestion != null) 
            { 
                _txtDialogQuestion.IsVisible = true; 
                _txtDialogQuestion.Text = questionText; 
            }
            
            if (_btnDialogCancel != null) _btnDialogCancel.IsVisible = true;
            if (_btnDialogConfirm != null) _btnDialogConfirm.Content = "✓ Đồng Ý Khắc Phục";

            _panelAutoFixDialog.IsVisible = true;
            // The panel stays open until BtnDialogConfirm_Click or BtnDialogCancel_Click completes
            // _dialogTcs.
            bool result = await _dialogTcs.Task;
            _panelAutoFixDialog.IsVisible = false;
            return result;
        }

        private async Task ShowDialogAlertAsync(string title, string message, bool isSuccess = true)
        {
            // Returns at once when the panel is missing, so the caller continues without showing
            // the message.
            if (_panelAutoFixDialog == null) return;

            // A local source rather than _dialogTcs, so an alert shown while no prompt is pending
            // does not depend on the prompt's state.
            var tcs = new TaskCompletionSource<bool>();

            // isSuccess chooses only the icon, the heading text and the heading colour. The title
            // and body come from the arguments in both cases.
            if (isSuccess)
            {
                if (_txtDialogIcon != null) _txtDialogIcon.Text = "✓";
                if (_txtDialogHeading != null)
                {
                    _txtDialogHeading.Text = "HỆ THỐNG ĐÃ XỬ LÝ HOÀN TẤT";
                    _txtDialogHeading.Foreground = new SolidColorBrush(Color.Parse("#059669"));
                }
            }
            else
            {
                if (_txtDialogIcon != null) _txtDialogIcon.Text = "ℹ️";
                if (_txtDialogHeading != null)
                {
                    _txtDialogHeading.Text = "THÔNG BÁO HỆ THỐNG";
                    _txtDialogHeading.Foreground = new SolidColorBrush(Color.Parse("#DC2626"));
                }
            }

            if (_txtDialogHeaderTitle != null) _txtDialogHeaderTitle.Text = title;
            if (_txtDialogHeaderSubtitle != null) _txtDialogHeaderSubtitle.Text = "Kết quả khắc phục hệ thống";
            if (_txtDialogBody != null) _txtDialogBody.Text = message;

            if (_boxDialogAction != null) _boxDialogAction.IsVisible = false;
            if (_txtDialogQuestion != null) _txtDialogQuestion.IsVisible = false;
            // With the question, action box and cancel button hidden, the confirm button is the
            // only way to dismiss the alert.
            if (_btnDialogCancel != null) _btnDialogCancel.IsVisible = false;

            if (_btnDialogConfirm != null)
            {
                _btnDialogConfirm.Content = "✓ Đã Hiểu";
                // The handler detaches itself before completing the source. Each alert therefore
                // adds exactly one handler to the shared confirm button and removes it after one
                // click, so handlers do not pile up across alerts.
                EventHandler<RoutedEventArgs> handler = null;
                handler = (s, e) =>
                {
                    _btnDialogConfirm.Click -= handler;
                    tcs.TrySetResult(true);
                };
                _btnDialogConfirm.Click += handler;
            }

            _panelAutoFixDialog.IsVisible = true;
            await tcs.Task;
            _panelAutoFixDialog.IsVisible = false;
        }

        /// <summary>
        /// The null-conditional covers clicks before any prompt exists, and TrySetResult ignores
        /// clicks that arrive after the prompt has already been answered.
        /// </summary>
        private void BtnDialogConfirm_Click(object sender, RoutedEventArgs e) => _dialogTcs?.TrySetResult(true);
        private void BtnDialogCancel_Click(object sender, RoutedEventArgs e) => _dialogTcs?.TrySetResult(false);

        /// <summary>
        /// Tries the repair cases in a fixed order: broken dlclist.xml, memory or packfile limit
        /// codes, a named DLC pack, missing adjusters, a root .asi file, a .NET script, an LSPDFR
        /// plugin, then running game processes. The first case that applies returns, whether the
        /// user confirms or declines, so later cases never run on that click.
        /// </summary>
        private async void BtnAutoFix_Click(object sender, RoutedEventArgs e)
        {
            // Precondition for every case below: a result must be present and the game folder must
            // exist. This check sits outside the try block.
            if (_result == null || string.IsNullOrWhiteSpace(_gamePath) || !Directory.Exists(_gamePath))
            {
                await ShowDialogAlertAsync("Lỗi Đường Dẫn", "Không tìm thấy đường dẫn game hoặc kết quả chẩn đoán.", false);
                return;
            }

            // 👑 VIP COMMERCIAL CHECK – TÍNH NĂNG TỰ ĐỘNG KHẮC PHỤC LỖI SẬP GAME CHỈ DÀNH CHO GÓI VIP GAMER & STUDIO
            // The gate applies only when the auth service resolves and reports offline. If no
            // service is registered, the fixes proceed.
            var authService = App.GetServiceProvider?.GetService<IAuthService>();

            if (authService != null && !authService.IsOnline())
            {
                await ShowDialogAlertAsync(
                    "👑 ĐẶC QUYỀN VIP GAMER & STUDIO",
                    "Tính năng [TỰ ĐỘNG KHẮC PHỤC LỖI SẬP GAME / CRASH] là đặc quyền dành riêng cho gói VIP Gamer và Studio!\n\n" +
                    "• Tự động cô lập và vô hiệu hóa gói mod dlcpacks xung đột.\n" +
                    "• Tự nạp và cấu hình bản vá chống tràn bộ nhớ Heap & Packfile.\n" +
                    "• Cứu sống toàn bộ 100GB dữ liệu game mà không cần xóa tải lại!\n\n" +
                    "Vui lòng nâng cấp gói VIP Gamer để mở khóa tính năng cứu mạng này.",
                    false);
                return;
            }

            try
            {
                // Either the diagnosis category or a fault module literally named dlclist.xml,
                // compared without regard to case, selects the XML repair.
                bool isBugOrCrc = _result.IssueCategory == CrashIssueCategory.InvalidDlcListXml ||
                                  string.Equals(_result.FaultModuleName, "dlclist.xml", StringComparison.OrdinalIgnoreCase);

                if (isBugOrCrc)
                {
                    bool confirm = await PromptConfirmDialogAsync(
                        "Sửa Lỗi Cú Pháp dlclist.xml", 
                        "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                        "Tệp cấu hình 'dlclist.xml' bên trong update.rpf bị hỏng cấu trúc / cú pháp XML, khiến GTA 5 lập tức bị sập khi khởi động.", 
                        "Hành động đề xuất: TỰ ĐỘNG CHUẨN HÓA VÀ SỬA LỖI file dlclist.xml (loại bỏ các thẻ sai cú pháp, khôi phục cấu trúc XML chuẩn của GTA V).\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                        "Bạn có muốn hệ thống tự động sửa file dlclist.xml ngay không?");
                    if (confirm)
                    {
                        // RepairDlclistXmlAsync closes game processes first and returns false if
                        // the service is missing or throws.
                        bool ok = await RepairDlclistXmlAsync();
                        if (ok)
                        {
                            // Reported to the auth service only after a fix succeeds; the
                            // null-conditional skips this when no service is registered.
                            authService?.CheckFeatureAccess(1, "Tự động sửa lỗi cú pháp dlclist.xml");
                            // Disabling the button stops the same fix from being repeated until
                            // the next ShowAndWaitAsync re-enables it.
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Sửa Xong XML"; }
                            await ShowDialogAlertAsync("Khắc Phục Thành Công", "Đã chuẩn hóa và khôi phục thành công cấu trúc tệp 'dlclist.xml'!\n\n👑 Lỗi cú pháp XML đã được xử lý triệt để, bạn có thể khởi động lại game an toàn.");
                        }
                        else
                        {
                            await ShowDialogAlertAsync("Không Thể Ghi File", "Không thể ghi tệp dlclist.xml vào update.rpf. Vui lòng kiểm tra quyền Administrator.", false);
                        }
                    }
                    // Returns even when the user declined, so a dlclist problem never falls
                    // through to the other repairs.
                    return;
                }

                // A null code is treated as empty. Because this is a substring test, a code such
                // as "ERR_MEM_EMBEDDEDALLOC_ALLOC" also matches.
                bool isResourceLimitCrash =
                    (_result.ExceptionCode ?? "").Contains("ERR_MEM_EMBEDDEDALLOC", StringComparison.OrdinalIgnoreCase) ||
                    (_result.ExceptionCode ?? "").Contains("ERR_FIL_PACK", StringComparison.OrdinalIgnoreCase);

                if (isResourceLimitCrash)
                {
                    bool confirm = await PromptConfirmDialogAsync(
                        "Tối Ưu Hóa Bộ Nhớ Chống Tràn",
                        "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:",
                        "Game bị tràn vùng nhớ cấp phát đồ họa (Embedded Allocator / Packfile Limit) khi nạp số lượng lớn xe Add-on hoặc file texture độ phân giải cao.",
                        "Hành động đề xuất:\n• Nâng hạn mức allocation_size = 2000 trong HeapAdjuster.ini.\n• Thiết lập packfile_list_size = 10000 trong PackfileLimitAdjuster.ini.\n• Đảm bảo đủ các bản vá chống sập trong thư mục game.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!",
                        "Bạn có muốn hệ thống tự động tối ưu hóa ngay bây giờ không?");

                    if (confirm)
                    {
                        // Runs synchronously on the UI thread and writes the .ini files directly
                        // into the game root.
                        bool ok = FixMemoryAllocAndPackfileLimits();
                        if (ok)
                        {
                            authService?.CheckFeatureAccess(1, "Tự động tối ưu cấu hình chống tràn bộ nhớ game");
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Tối Ưu Xong"; }
                            await ShowDialogAlertAsync("Tối Ưu Thành Công", "Đã cấu hình thành công:\n• HeapAdjuster.ini: allocation_size = 2000 (Mở rộng RAM đồ họa)\n• PackfileLimitAdjuster.ini: packfile_list_size = 10000\n\n👑 Bộ nhớ đệm game đã được tối ưu đạt chuẩn, bạn có thể khởi động lại game an toàn!");
                        }
                        else
                        {
                            await ShowDialogAlertAsync("Không Thể Cập Nhật", "Không thể ghi file cấu hình vào thư mục game. Vui lòng kiểm tra quyền Administrator hoặc quyền ghi ổ đĩa.", false);
                        }
                    }
                    return;
                }

                // Returns null when no pack name can be found, in which case the whole DLC section
                // below is skipped.
                string dlcName = ExtractCulpritDlcName();
                if (!string.IsNullOrEmpty(dlcName))
                {
                    bool dlcExists = DirectoryExistsAnywhere(_gamePath, dlcName);
                    // When there is no DLC folder path, a relative path under mods is assembled
                    // from the pack name purely for display in the dialog text.
                    string shortPath = !string.IsNullOrWhiteSpace(_result.DlcFolderPath) ? CrashDiagnosticResult.FormatShortPath(_result.DlcFolderPath) : "...\\mods\\update\\x64\\dlcpacks\\" + dlcName;

                    // Copies OrphanDlcs so that adding the culprit does not change the result's
                    // own list.
                    var culpritList = _result.OrphanDlcs != null ? new List<string>(_result.OrphanDlcs) : new List<string>();
                    // The culprit is added only when its folder was not found anywhere. The
                    // duplicate check uses List.Contains, which compares with case.
                    if (!dlcExists && !string.IsNullOrWhiteSpace(dlcName) && !culpritList.Contains(dlcName))
                    {
                        culpritList.Add(dlcName);
                    }

                    if (culpritList.Count > 0)
                    {
                        // Example: OrphanDlcs ["a","b"], the culprit "c" exists on disk, and the
                        // category is CorruptDlcRpf. The list count is 2, but isMissingFolder is
                        // false, so execution continues to the CorruptDlcRpf branch and disables
                        // "c".
                        bool isMissingFolder = _result.IssueCategory == CrashIssueCategory.MissingDlcFolder || !dlcExists;
                        if (isMissingFolder)
                        {
                            // At most six names are listed. For example, eight culprits show the
                            // first six followed by "...".
                            string namesStr = string.Join(", ", culpritList.Take(6)) + (culpritList.Count > 6 ? "..." : "");
                            bool confirm = await PromptConfirmDialogAsync(
                                "Dọn Sạch Khai Báo DLC Thừa", 
                                "HỆ THỐNG PHÁT HIỆN DÒNG KHAI BÁO DLC ẢO TRONG DLCLIST.XML:", 
                                $"Phát hiện {culpritList.Count} gói mod được khai báo trong file 'dlclist.xml' nhưng KHÔNG CÓ thư mục dữ liệu trên ổ cứng ({namesStr}).", 
                                $"Hành động đề xuất: GỠ BỎ TẤT CẢ {culpritList.Count} dòng khai báo thừa này khỏi 'dlclist.xml' trong 1 lần duy nhất để làm sạch danh sách DLC.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                                $"Bạn có muốn hệ thống tự động gỡ bỏ toàn bộ {culpritList.Count} dòng khai báo thừa này ngay không?");

                            if (confirm)
                            {
                                var serviceProvider = App.GetServiceProvider;
                                var dlcListService = serviceProvider?.GetService<IDlcListService>();
                                int removedCount = 0;
                                if (dlcListService != null && !string.IsNullOrWhiteSpace(_gamePath))
                                {
                                    // Removes all listed entries in one call and returns how many
                                    // were removed. The count stays 0 when the service is not
                                    // registered.
                                    removedCount = await dlcListService.RemoveDlcListEntriesAsync(_gamePath, culpritList);
                                }

                                if (removedCount > 0)
                                {
                                    // List entries are cleaned only after at least one dlclist
                                    // entry was actually removed.
                                    foreach (var name in culpritList)
                                    {
                                        CleanMenyooEntriesForDlc(_gamePath, name);
                                    }

                                    authService?.CheckFeatureAccess(1, $"Dọn sạch {removedCount} dòng khai báo DLC thừa khỏi dlclist.xml");
                                    if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = $"✓ Đã Dọn {removedCount} Dòng DLC"; }
                                    await ShowDialogAlertAsync("Khắc Phục Thành Công", $"Đã gỡ bỏ thành công toàn bộ {removedCount} dòng khai báo DLC thừa khỏi file 'dlclist.xml' và dọn sạch Menu Menyoo F8 trong 1 lần duy nhất!\n\n" +
                                                                          "👑 Danh sách dlclist.xml và Menu F8 đã được làm sạch hoàn toàn, game nạp nhanh hơn và tối ưu nhất.");
                                }
                                else
                                {
                                    await ShowDialogAlertAsync("Không Thể Gỡ Bỏ", "Không thể cập nhật file dlclist.xml trong update.rpf. Vui lòng kiểm tra quyền Administrator hoặc quyền ghi ổ đĩa.", false);
                                }
                            }
                            return;
                        }
                    }

                    // A pack folder with no dlc.rpf inside. DisableDlcPackAsync renames the folder
                    // and also removes its dlclist entry and list entries.
                    if (_result.IssueCategory == CrashIssueCategory.MissingDlcRpf)
                    {
                        bool confirm = await PromptConfirmDialogAsync(
                            "Vô Hiệu Hóa Thư Mục Rỗng", 
                            "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                            $"Thư mục mod '{dlcName}' tồn tại tại {shortPath} nhưng hoàn toàn KHÔNG CÓ file 'dlc.rpf' bên trong khiến game không thể nạp dữ liệu.", 
                            $"Hành động đề xuất: VÔ HIỆU HÓA thư mục '{dlcName}' (đổi tên thành {dlcName}.disabled), ĐỒNG THỜI GỠ BỎ khỏi 'dlclist.xml' và dọn sạch Menu Menyoo F8.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                            "Bạn có muốn hệ thống thực hiện khắc phục ngay không?");
                        
                        if (confirm)
                        {
                            // Failure here means only that no folder could be renamed. The dlclist
                            // and list cleanup inside DisableDlcPackAsync has already run by this
                            // point.
                            if (!await DisableDlcPackAsync(dlcName))
                            {
                                await ShowDialogAlertAsync("Không Thể Vô Hiệu Hóa", $"Không thể đổi tên thư mục '{dlcName}'. Vui lòng kiểm tra quyền Administrator hoặc quyền ghi ổ đĩa.", false);
                                return;
                            }
                            authService?.CheckFeatureAccess(1, $"Vô hiệu hóa thư mục rỗng '{dlcName}'");
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Xử Lý Xong"; }
                            await ShowDialogAlertAsync("Khắc Phục Thành Công", $"Đã vô hiệu hóa thành công thư mục '{dlcName}', gỡ khỏi 'dlclist.xml' và dọn sạch khỏi Menu Menyoo F8!\n" +
                                                                  $"Thư mục đã được đổi tên thành '{dlcName}.disabled'.\n\n" +
                                                                  "👑 Game của bạn đã an toàn để khởi động lại.");
                        }
                        return;
                    }

                    if (_result.IssueCategory == CrashIssueCategory.CorruptDlcRpf)
                    {
                        bool confirm = await PromptConfirmDialogAsync(
                            "Vô Hiệu Hóa Gói DLC Hỏng", 
                            "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                            $"File 'dlc.rpf' của gói '{dlcName}' bị hỏng (dung lượng 0 Bytes hoặc sai cấu trúc RPF GTA V), gây lỗi Access Violation khi game đọc.", 
                            $"Hành động đề xuất: VÔ HIỆU HÓA gói mod '{dlcName}' (đổi tên thư mục {shortPath} thành {dlcName}.disabled), ĐỒNG THỜI GỠ BỎ khỏi 'dlclist.xml' và dọn sạch Menu Menyoo F8.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                            "Bạn có muốn hệ thống thực hiện khắc phục ngay không?");
                        
                        if (confirm)
                        {
                            if (!await DisableDlcPackAsync(dlcName))
                            {
                                await ShowDialogAlertAsync("Không Thể Vô Hiệu Hóa", $"Không thể đổi tên thư mục '{dlcName}'. Vui lòng kiểm tra quyền Administrator hoặc quyền ghi ổ đĩa.", false);
                                return;
                            }
                            authService?.CheckFeatureAccess(1, $"Vô hiệu hóa gói DLC hỏng '{dlcName}'");
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Xử Lý Xong"; }
                            await ShowDialogAlertAsync("Khắc Phục Thành Công", $"Đã vô hiệu hóa thành công gói mod hỏng '{dlcName}', gỡ khỏi 'dlclist.xml' và dọn sạch khỏi Menu Menyoo F8!\n" +
                                                                  $"Thư mục đã được đổi tên thành '{dlcName}.disabled'.\n\n" +
                                                                  "👑 Bạn có thể tải lại bản mod này sau khi game đã hoạt động ổn định.");
                        }
                        return;
                    }

                    // Fallback for any other named pack: the same disable path, with wording that
                    // treats the pack as a suspect rather than a confirmed cause.
                    bool confirmGeneric = await PromptConfirmDialogAsync(
                        "Cô Lập Gói Mod Xung Đột", 
                        "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                        $"Gói mod dlcpack '{dlcName}' vừa được nạp trước khi game sập hoặc mới được chỉnh sửa gần đây (nghi vấn lỗi model 3D / texture / shader).", 
                        $"Hành động đề xuất: TẠM THỜI VÔ HIỆU HÓA gói mod '{dlcName}' (đổi tên thư mục {shortPath} thành {dlcName}.disabled, gỡ khỏi 'dlclist.xml' và dọn Menu Menyoo F8) để loại bỏ crash ngay lập tức.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                        "Bạn có muốn hệ thống thực hiện khắc phục ngay không?");
                        
                    if (confirmGeneric)
                    {
                        if (!await DisableDlcPackAsync(dlcName))
                        {
                            await ShowDialogAlertAsync("Không Thể Vô Hiệu Hóa", $"Không thể đổi tên thư mục '{dlcName}'. Vui lòng kiểm tra quyền Administrator hoặc quyền ghi ổ đĩa.", false);
                            return;
                        }
                        authService?.CheckFeatureAccess(1, $"Tự động cô lập gói mod '{dlcName}'");
                        if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Xử Lý Xong"; }
                        await ShowDialogAlertAsync("Khắc Phục Thành Công", $"Đã tạm thời vô hiệu hóa gói '{dlcName}', gỡ khỏi 'dlclist.xml' và dọn sạch khỏi Menu Menyoo F8!\n" +
                                                              $"Thư mục đã được đổi tên thành '{dlcName}.disabled'.\n\n" +
                                                              "👑 Game của bạn đã được dọn sạch mod lỗi, sẵn sàng khởi động lại an toàn.");
                    }
                    return;
                }
                // Reached only when no pack name was found. Note that TryInstallMissingAdjusters
                // returns true even when none of the .asi files is present in the app folder.
                if (!_result.HasHeapAdjuster || !_result.HasPackfileAdjuster)
                {
                    bool confirm = await PromptConfirmDialogAsync(
                        "Khắc Phục Thiếu Bản Vá", 
                        "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                        "Game của bạn đang THIẾU CÁC BẢN VÁ CHỐNG TRÀN BỘ NHỚ (HeapAdjuster / PackfileLimitAdjuster).\n" +
                        "Đây là lý do hàng đầu gây văng game (ERR_MEM_EMBEDDEDALLOC_ALLOC / ERR_FIL_PACK_1).", 
                        "Hành động đề xuất: Tự động cài đặt và cấu hình bản vá chống tràn bộ nhớ vào thư mục game.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                        "Bạn có muốn hệ thống tự động cài đặt bản vá chống văng ngay bây giờ không?");
                    
                    if (confirm)
                    {
                        bool ok = TryInstallMissingAdjusters();
                        if (ok)
                        {
                            authService?.CheckFeatureAccess(1, "Tự động nạp bản vá chống văng game");
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Nạp Bản Vá"; }
                            await ShowDialogAlertAsync("Khắc Phục Thành Công", "Đã nạp thành công các bản vá chống tràn bộ nhớ (HeapAdjuster & PackfileLimitAdjuster) vào thư mục game!\n\n👑 Game của bạn đã được tối ưu chống tràn bộ nhớ an toàn!");
                        }
                    }
                    return;
                }
                // Only a .asi file in the game root is considered. An exception from File.Move is
                // reported by the outer catch.
                if (!string.IsNullOrWhiteSpace(_result.FaultModuleName) && _result.FaultModuleName.EndsWith(".asi", StringComparison.OrdinalIgnoreCase))
                {
                    string asiFile = Path.Combine(_gamePath, _result.FaultModuleName);
                    if (File.Exists(asiFile))
                    {
                        bool confirm = await PromptConfirmDialogAsync(
                            "Vô Hiệu Hóa Script Lỗi", 
                            "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                            "Plugin script '" + _result.FaultModuleName + "' bị xung đột phiên bản và gây sập game.", 
                            "Hành động: Tạm thời vô hiệu hóa file (đổi tên thành '" + _result.FaultModuleName + ".disabled') để game khởi động bình thường.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                            "Bạn có đồng ý để hệ thống thực hiện không?");
                        
                        if (confirm)
                        {
                            File.Move(asiFile, asiFile + ".disabled", true);
                            authService?.CheckFeatureAccess(1, "Vô hiệu hóa script lỗi '" + _result.FaultModuleName + "'");
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Vô Hiệu Hóa Script"; }
                            await ShowDialogAlertAsync("Khắc Phục Thành Công", "Đã vô hiệu hóa plugin '" + _result.FaultModuleName + "' thành công!\n\n👑 Plugin gây xung đột đã được vô hiệu hóa an toàn.");
                        }
                        return;
                    }
                }

                // Matches either the .NET script category or any fault module name ending in .dll
                // or .cs.
                bool isScriptDotNetCrash = _result.IssueCategory == CrashIssueCategory.ScriptHookVDotNetCrash ||
                                           (!string.IsNullOrWhiteSpace(_result.FaultModuleName) &&
                                            (_result.FaultModuleName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                                             _result.FaultModuleName.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)));

                if (isScriptDotNetCrash)
                {
                    string scriptName = _result.FaultModuleName;
                    string asiFile = _result.FaultFilePath;

                    // Resolves the script file in order: the recorded fault path, then a recursive
                    // search of the scripts folder by full name or by name without extension, then
                    // the game root.
                    if (string.IsNullOrWhiteSpace(asiFile) || !File.Exists(asiFile))
                    {
                        string scriptsDir = Path.Combine(_gamePath, "scripts");
                        if (Directory.Exists(scriptsDir))
                        {
                            var matched = Directory.GetFiles(scriptsDir, "*.*", SearchOption.AllDirectories)
                                .FirstOrDefault(f =>
                                    string.Equals(Path.GetFileName(f), scriptName, StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(Path.GetFileNameWithoutExtension(f), scriptName, StringComparison.OrdinalIgnoreCase));

                            if (matched != null)
                                asiFile = matched;
                        }

                        if (string.IsNullOrWhiteSpace(asiFile) || !File.Exists(asiFile))
                        {
                            string gameRootFile = Path.Combine(_gamePath, scriptName);
                            if (File.Exists(gameRootFile))
                                asiFile = gameRootFile;
                        }
                    }

                    // If no file was found, this case is skipped and the LSPDFR check runs next.
                    if (!string.IsNullOrWhiteSpace(asiFile) && File.Exists(asiFile))
                    {
                        bool confirm = await PromptConfirmDialogAsync(
                            "Vô Hiệu Hóa Script .NET Lỗi", 
                            "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                            "Script .NET '" + scriptName + "' gặp lỗi ngoại lệ nghiêm trọng trong ScriptHookVDotNet và làm sập game.", 
                            "Hành động đề xuất: Tạm thời vô hiệu hóa script (đổi tên thành '" + Path.GetFileName(asiFile) + ".disabled') để ngăn lỗi văng game.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                            "Bạn có đồng ý để hệ thống tự động vô hiệu hóa script này ngay không?");

                        if (confirm)
                        {
                            try
                            {
                                File.Move(asiFile, asiFile + ".disabled", true);
                                authService?.CheckFeatureAccess(1, "Vô hiệu hóa script .NET lỗi '" + scriptName + "'");
                                if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Vô Hiệu Hóa Script"; }
                                await ShowDialogAlertAsync("Khắc Phục Thành Công", "Đã vô hiệu hóa script '" + scriptName + "' thành công!\n" +
                                                                      "File đã được đổi tên thành '" + Path.GetFileName(asiFile) + ".disabled'.\n\n" +
                                                                      "👑 Script gây lỗi đã được cô lập an toàn, bạn có thể khởi động lại game bình thường.");
                            }
                            catch (Exception ex)
                            {
                                await ShowDialogAlertAsync("Lỗi Thao Tác", "Không thể đổi tên file script: " + ex.Message, false);
                            }
                        }
                        return;
                    }
                }

                if (_result.IsLspdfrCrash && !string.IsNullOrEmpty(_result.CrashedPluginName))
                {
                    bool confirm = await PromptConfirmDialogAsync(
                        "Khắc Phục Plugin LSPDFR", 
                        "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                        "Plugin LSPDFR '" + _result.CrashedPluginName + "' đã bị sập do lỗi ngoại lệ trong khi game đang chạy.", 
                        "Hành động đề xuất:\n• Trong game, bạn có thể bấm phím F4 và gõ: LoadPlugin \"" + _result.CrashedPluginName + ".dll\" để nạp lại ngay.\n• Bấm Đồng Ý để hệ thống tự động tạm vô hiệu hóa file plugin này nếu lỗi lặp lại liên tục.\n👑 Đặc Quyền VIP: Hoàn toàn miễn phí!", 
                        "Bạn có muốn hệ thống tạm vô hiệu hóa plugin LSPDFR này không?");
                    
                    if (confirm)
                    {
                        // Returns false when the plugin file is not found in any of the searched
                        // folders; in that case no alert is shown.
                        bool ok = TryDisableLspdfrPlugin(_result.CrashedPluginName);
                        if (ok)
                        {
                            authService?.CheckFeatureAccess(1, "Vô hiệu hóa plugin LSPDFR '" + _result.CrashedPluginName + "'");
                            if (_btnAutoFix != null) { _btnAutoFix.IsEnabled = false; _btnAutoFix.Content = "✓ Đã Vô Hiệu Hóa"; }
                            await ShowDialogAlertAsync("Khắc Phục Thành Công", "Đã tạm thời vô hiệu hóa plugin '" + _result.CrashedPluginName + "' (đổi tên thành .disabled)!\n\n👑 Plugin đã được cách ly an toàn, LSPDFR sẽ không bị sập bởi plugin này nữa.");
                        }
                    }
                    return;
                }
                // Only processes with these two names are checked here. KillHungGtaProcesses, used
                // by the DLC helpers, covers a wider set of process names.
                var procs = Process.GetProcessesByName("GTA5").Concat(Process.GetProcessesByName("GTA5_Enhanced")).ToArray();
                if (procs.Length > 0)
                {
                    bool confirm = await PromptConfirmDialogAsync(
                        "Đóng Tiến Trình Treo", 
                        "HỆ THỐNG TỰ ĐỘNG ĐÃ XÁC ĐỊNH NGUYÊN NHÂN:", 
                        "Có tiến trình game GTA 5 đang chạy ngầm hoặc bị treo nền khiến game không thể khởi động lại.", 
                        "Hành động: Buộc đóng toàn bộ tiến trình game bị treo (Miễn phí 0 Token).", 
                        "Bạn có muốn hệ thống đóng ngay không?");
                    
                    if (confirm)
                    {
                        DelayHelper.WaitWithPollingAndUI(TimeSpan.FromSeconds(25));
                        // A failed Kill on one process is ignored, so the remaining processes are
                        // still attempted.
                        foreach (var p in procs) { try { p.Kill(); } catch { } }
                        
                        if (_btnAutoFix != null) 
                        { 
                            _btnAutoFix.Content = "✓ Đã Đóng Tiến Trình Treo"; 
                            _btnAutoFix.IsEnabled = false; 
                        }
                        await ShowDialogAlertAsync("Thành Công", "Đã dọn dẹp và đóng sạch sẽ các tiến trình GTA 5 bị treo nền an toàn!\n(Thao tác này hoàn toàn miễn phí)");
                    }
                    return;
                }

                // Reached when no case applied. It is only a message; nothing on disk is changed.
                await ShowDialogAlertAsync("Hướng Dẫn Tự Khắc Phục", "Đã kiểm tra nhật ký lỗi: Sự cố thuộc về phân vùng game engine. Vui lòng làm theo các bước khắc phục được hướng dẫn chi tiết trong bảng đề xuất.\n(Không bị trừ lượt thao tác của bạn)", false);
            }
            catch (Exception ex)
            {
                // Catches exceptions from any case above, for example a failed rename or directory
                // search, and shows the error message.
                await ShowDialogAlertAsync("Lỗi Khắc Phục", "Lỗi trong quá trình khắc phục tự động: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Tries sources in order: the explicit pack name, the last folder of DlcFolderPath, a
        /// "dlcpacks\name" segment in the fault paths, a leading "name (" in the module name, and
        /// finally the same segment in the text fields. For example, "...\dlcpacks\car1\dlc.rpf"
        /// gives "car1", and the module "car1 (dlc.rpf)" gives "car1". Concatenating null fields
        /// yields empty text, so null fields are harmless.
        /// </summary>
        private string ExtractCulpritDlcName()
        {
            if (_result == null) return null;
            if (!string.IsNullOrWhiteSpace(_result.DlcPackName)) return _result.DlcPackName.Trim();
            if (!string.IsNullOrWhiteSpace(_result.DlcFolderPath))
            {
                try
                {
                    // Trailing separators are trimmed first, so "...\car1\" yields "car1" rather
                    // than an empty name.
                    string folderName = Path.GetFileName(_result.DlcFolderPath.TrimEnd('\\', '/'));
                    if (!string.IsNullOrWhiteSpace(folderName)) return folderName;
                }
                catch { }
            }
            var m = Regex.Match(_result.FaultRelativePath + " " + _result.FaultFilePath, @"dlcpacks[\\/]([a-zA-Z0-9_\-]+)", RegexOptions.IgnoreCase);
            if (m.Success) return m.Groups[1].Value;
            if (!string.IsNullOrWhiteSpace(_result.FaultModuleName))
            {
                var m2 = Regex.Match(_result.FaultModuleName, @"^([a-zA-Z0-9_\-]+)\s*\(", RegexOptions.IgnoreCase);
                if (m2.Success) return m2.Groups[1].Value;
            }
            var m3 = Regex.Match((_result.DiagnosisDetails + " " + _result.RawLogSnippet + " " + _result.SummaryTitle), @"dlcpacks[\\/]([a-zA-Z0-9_\-]+)", RegexOptions.IgnoreCase);
            if (m3.Success) return m3.Groups[1].Value;
            return null;
        }

        /// <summary>
        /// Waits and then kills processes under four names, including the launcher and the plugin
        /// hook. Every failure is swallowed, so callers continue either way.
        /// </summary>
        private void KillHungGtaProcesses()
        {
            try
            {
                DelayHelper.WaitWithPollingAndUI(TimeSpan.FromSeconds(25));
                var procs = Process.GetProcessesByName("GTA5")
                    .Concat(Process.GetProcessesByName("GTA5_Enhanced"))
                    .Concat(Process.GetProcessesByName("PlayGTAV"))
                    .Concat(Process.GetProcessesByName("RAGEPluginHook"))
                    .ToArray();
                foreach (var p in procs) { try { p.Kill(); } catch { }; }
            }
            catch { }
        }

        /// <summary>
        /// Returns true as soon as the result's DLC folder exists, whatever dlcName is. Otherwise
        /// it checks the mods copy and then the base copy, and finally scans both dlcpacks folders
        /// comparing folder names case-insensitively. Directory errors during the scans count as
        /// not found.
        /// </summary>
        private bool DirectoryExistsAnywhere(string gamePath, string dlcName)
        {
            if (string.IsNullOrWhiteSpace(gamePath) || string.IsNullOrWhiteSpace(dlcName)) return false;
            if (!string.IsNullOrWhiteSpace(_result?.DlcFolderPath) && Directory.Exists(_result.DlcFolderPath)) return true;
            string p1 = Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks", dlcName);
            if (Directory.Exists(p1)) return true;
            string p2 = Path.Combine(gamePath, "update", "x64", "dlcpacks", dlcName);
            if (Directory.Exists(p2)) return true;
            try
            {
                string searchDir1 = Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks");
                if (Directory.Exists(searchDir1) && Directory.GetDirectories(searchDir1).Any(d => Path.GetFileName(d).Equals(dlcName, StringComparison.OrdinalIgnoreCase))) return true;
            }
            catch { }
            try
            {
                string searchDir2 = Path.Combine(gamePath, "update", "x64", "dlcpacks");
                if (Directory.Exists(searchDir2) && Directory.GetDirectories(searchDir2).Any(d => Path.GetFileName(d).Equals(dlcName, StringComparison.OrdinalIgnoreCase))) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Closes game processes, then removes a single entry. Returns false when the service or
        /// game path is missing or the call throws.
        /// </summary>
        private async Task<bool> RemoveDlcFromDlclistAsync(string dlcName)
        {
            KillHungGtaProcesses();
            try
            {
                var serviceProvider = App.GetServiceProvider;
                var dlcListService = serviceProvider?.GetService<IDlcListService>();
                if (dlcListService != null && !string.IsNullOrWhiteSpace(_gamePath))
                {
                    return await dlcListService.RemoveDlcListEntryAsync(_gamePath, dlcName);
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Closes game processes before the service rewrites dlclist.xml, and returns false on a
        /// missing service or any exception.
        /// </summary>
        private async Task<bool> RepairDlclistXmlAsync()
        {
            KillHungGtaProcesses();
            try
            {
                var serviceProvider = App.GetServiceProvider;
                var dlcListService = serviceProvider?.GetService<IDlcListService>();
                if (dlcListService != null && !string.IsNullOrWhiteSpace(_gamePath))
                {
                    return await dlcListService.RepairDlcListAsync(_gamePath);
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Renames the first folder it finds to "&lt;folder&gt;.disabled", trying in order: the
        /// result's DLC folder, the mods copy, the base copy, then a case-insensitive scan under
        /// mods. The dlclist entry and the list cleanup then run whether or not a rename happened.
        /// The return value reflects only the rename.
        /// </summary>
        private async Task<bool> DisableDlcPackAsync(string dlcName)
        {

            KillHungGtaProcesses();
            bool moved = false;
            if (!string.IsNullOrWhiteSpace(_result?.DlcFolderPath) && Directory.Exists(_result.DlcFolderPath))
            {
                try
                {
                    string src = _result.DlcFolderPath.TrimEnd('\\', '/');
                    string dst = src + ".disabled";
                    // Any previous ".disabled" copy is deleted first because Directory.Move fails
                    // when the destination already exists. If that delete fails, the move below
                    // fails too and the next location is tried.
                    if (Directory.Exists(dst)) try { Directory.Delete(dst, true); } catch { }
                    Directory.Move(src, dst);
                    moved = true;
                }
                catch (Exception) { }
            }
            if (!moved && !string.IsNullOrWhiteSpace(_gamePath))
            {
                string mDir = Path.Combine(_gamePath, "mods", "update", "x64", "dlcpacks", dlcName);
                if (Directory.Exists(mDir))
                {
                    try
                    {
                        string dst = mDir + ".disabled";
                        if (Directory.Exists(dst)) try { Directory.Delete(dst, true); } catch { }
                        Directory.Move(mDir, dst);
                        moved = true;
                    }
                    catch (Exception) { }
                }
                if (!moved)
                {
                    string uDir = Path.Combine(_gamePath, "update", "x64", "dlcpacks", dlcName);
                    if (Directory.Exists(uDir))
                    {
                        try
                        {
                            string dst = uDir + ".disabled";
                            if (Directory.Exists(dst)) try { Directory.Delete(dst, true); } catch { }
                            Directory.Move(uDir, dst);
                            moved = true;
                        }
                        catch (Exception) { }
                    }
                }
                if (!moved)
                {
                    try
                    {
                        string searchDir = Path.Combine(_gamePath, "mods", "update", "x64", "dlcpacks");
                        if (Directory.Exists(searchDir))
                        {
                            var matchedDir = Directory.GetDirectories(searchDir).FirstOrDefault(d => Path.GetFileName(d).Equals(dlcName, StringComparison.OrdinalIgnoreCase));
                            if (!string.IsNullOrEmpty(matchedDir) && Directory.Exists(matchedDir))
                            {
                                string dst = matchedDir + ".disabled";
                                if (Directory.Exists(dst)) try { Directory.Delete(dst, true); } catch { }
                                Directory.Move(matchedDir, dst);
                                moved = true;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // Runs after the rename; any service failure is ignored and does not change the
            // returned value.
            try
            {
                var serviceProvider = App.GetServiceProvider;
                var dlcListService = serviceProvider?.GetService<IDlcListService>();
                if (dlcListService != null && !string.IsNullOrWhiteSpace(_gamePath))
                {
                    await dlcListService.RemoveDlcListEntryAsync(_gamePath, dlcName);
                }
            }
            catch { }
            // Runs after the rename so that the meta search inside it can also find the pack under
            // its ".disabled" name.
            CleanMenyooEntriesForDlc(_gamePath, dlcName);
            return moved;
        }

        /// <summary>
        /// Adds ".dll" if it is missing, then checks plugins\LSPDFR, then plugins, then the game
        /// root, and renames the first match. For example, "MyPlugin" first checks
        /// plugins\LSPDFR\MyPlugin.dll. Any exception returns false.
        /// </summary>
        private bool TryDisableLspdfrPlugin(string pluginName)
        {
            if (string.IsNullOrWhiteSpace(_gamePath)) return false;
            try
            {
                string fileName = pluginName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? pluginName : pluginName + ".dll";
                string[] searchDirs = {
                    Path.Combine(_gamePath, "plugins", "LSPDFR"),
                    Path.Combine(_gamePath, "plugins"),
                    _gamePath
                };
                foreach (var dir in searchDirs)
                {
                    if (Directory.Exists(dir))
                    {
                        string file = Path.Combine(dir, fileName);
                        if (File.Exists(file))
                        {
                            // Overwrites an existing ".disabled" file of the same name.
                            File.Move(file, file + ".disabled", true);
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Searches the app folder recursively for three .asi name patterns and copies the first
        /// match of each into the game root, overwriting existing copies. It returns true unless an
        /// exception occurs, even when nothing was copied.
        /// </summary>
        private bool TryInstallMissingAdjusters()
        {
            if (string.IsNullOrWhiteSpace(_gamePath)) return false;
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string heapAsi = Directory.GetFiles(appDir, "HeapAdjuster*.asi", SearchOption.AllDirectories).FirstOrDefault();
                if (!string.IsNullOrEmpty(heapAsi) && File.Exists(heapAsi))
                {
                    string fileName = Path.GetFileName(heapAsi);
                    File.Copy(heapAsi, Path.Combine(_gamePath, fileName), true);
                }

                string pfAsi = Directory.GetFiles(appDir, "PackfileLimitAdjuster*.asi", SearchOption.AllDirectories).FirstOrDefault();
                if (!string.IsNullOrEmpty(pfAsi) && File.Exists(pfAsi))
                {
                    string fileName = Path.GetFileName(pfAsi);
                    File.Copy(pfAsi, Path.Combine(_gamePath, fileName), true);
                }

                string mkAsi = Directory.GetFiles(appDir, "ModkitLimitAdjuster*.asi", SearchOption.AllDirectories).FirstOrDefault();
                if (!string.IsNullOrEmpty(mkAsi) && File.Exists(mkAsi))
                {
                    string fileName = Path.GetFileName(mkAsi);
                    File.Copy(mkAsi, Path.Combine(_gamePath, fileName), true);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Installs the adjusters first and ignores whether that succeeded. It then writes both the
        /// plain and the Enhanced .ini for each setting, creating any file that does not exist.
        /// </summary>
        private bool FixMemoryAllocAndPackfileLimits()
        {
            if (string.IsNullOrWhiteSpace(_gamePath) || !Directory.Exists(_gamePath)) return false;
            try
            {
                TryInstallMissingAdjusters();

                string[] heapIniCandidates = { "HeapAdjuster.ini", "HeapAdjusterEnhanced.ini" };
                foreach (var iniName in heapIniCandidates)
                {
                    string iniPath = Path.Combine(_gamePath, iniName);
                    if (File.Exists(iniPath))
                    {
                        // Replaces the first line whose trimmed text starts with the key. For
                        // example, "  allocation_size=500" becomes "allocation_size = 2000". If no
                        // line matches, the setting is appended at the end of the file, which
                        // places it in the last section.
                        var lines = File.ReadAllLines(iniPath).ToList();
                        bool found = false;
                        for (int i = 0; i < lines.Count; i++)
                        {
                            if (lines[i].Trim().StartsWith("allocation_size", StringComparison.OrdinalIgnoreCase))
                            {
                                lines[i] = "allocation_size = 2000";
                                found = true;
                                break;
                            }
                        }
                        if (!found) lines.Add("allocation_size = 2000");
                        File.WriteAllLines(iniPath, lines, Encoding.UTF8);
                    }
                    else
                    {
                        // A new file gets a [SETTINGS] header followed by the value line.
                        string content = "[SETTINGS]\r\nallocation_size = 2000\r\n";
                        File.WriteAllText(iniPath, content, Encoding.UTF8);
                    }
                }

                string[] pfIniCandidates = { "PackfileLimitAdjuster.ini", "PackfileLimitAdjusterEnhanced.ini" };
                foreach (var iniName in pfIniCandidates)
                {
                    string iniPath = Path.Combine(_gamePath, iniName);
                    if (File.Exists(iniPath))
                    {
                        var lines = File.ReadAllLines(iniPath).ToList();
                        bool found = false;
                        for (int i = 0; i < lines.Count; i++)
                        {
                            if (lines[i].Trim().StartsWith("packfile_list_size", StringComparison.OrdinalIgnoreCase))
                            {
                                lines[i] = "packfile_list_size = 10000";
                                found = true;
                                break;
                            }
                        }
                        if (!found) lines.Add("packfile_list_size = 10000");
                        File.WriteAllLines(iniPath, lines, Encoding.UTF8);
                    }
                    else
                    {
                        string content = "[SETTINGS]\r\npackfile_list_size = 10000\r\n";
                        File.WriteAllText(iniPath, content, Encoding.UTF8);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the DLC folder if one is recorded, otherwise the fault file's folder, and falls
        /// back to the game root when that folder does not exist. UseShellExecute lets the shell
        /// open the folder path.
        /// </summary>
        private void BtnOpenFaultFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string target = _result?.DlcFolderPath;
                if (string.IsNullOrWhiteSpace(target))
                {
                    if (!string.IsNullOrWhiteSpace(_result?.FaultFilePath))
                        target = Path.GetDirectoryName(_result.FaultFilePath);
                }
                if (!string.IsNullOrWhiteSpace(target) && Directory.Exists(target))
                {
                    Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
                }
                else if (!string.IsNullOrWhiteSpace(_gamePath) && Directory.Exists(_gamePath))
                {
                    Process.Start(new ProcessStartInfo { FileName = _gamePath, UseShellExecute = true });
                }
            }
            catch { }
        }

        private void BtnOpenGameDir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_gamePath) && Directory.Exists(_gamePath))
                    Process.Start(new ProcessStartInfo { FileName = _gamePath, UseShellExecute = true });
            }
            catch { }
        }

        /// <summary>
        /// The only place that completes _tcs, which ends ShowAndWaitAsync.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => _tcs?.TrySetResult(true);

        private void BtnCopyResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_result != null)
                {
                    // Title, details and each fix step on separate lines. A null step list
                    // contributes nothing after the details.
                    string report = _result.SummaryTitle + "\n" + _result.DiagnosisDetails + "\n" + string.Join("\n", _result.FixSteps ?? new System.Collections.Generic.List<string>());
                    ClipboardHelper.SetText(report);
                }
            }
            catch { }
        }

        /// <summary>
        /// Drops blank lines and any line containing one of the path or pack labels, then joins
        /// what is left with blank lines between them. The "File:" test matches anywhere in a line,
        /// so it also removes any other line containing that text. If nothing remains, the same
        /// default sentence used for empty input is returned.
        /// </summary>
        private static string CleanDiagnosisDetails(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "Game GTA 5 bị sập khi nạp file do cấu trúc file hỏng, thiếu khai báo XML hoặc xung đột dữ liệu với phiên bản game hiện tại.";

            var lines = raw.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                           .Where(l =>
                           {
                               string t = l.Trim();
                               if (string.IsNullOrWhiteSpace(t)) return false;
                               if (t.Contains("Thư mục chứa gói:", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("File trực tiếp gây", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("Thư mục chứa:", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("Thư mục:", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("File:", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("Gói Mod / DLC:", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("Tên gói DLC:", StringComparison.OrdinalIgnoreCase)) return false;
                               if (t.Contains("Gói Mod DLC:", StringComparison.OrdinalIgnoreCase)) return false;
                               return true;
                           }).ToList();

            if (lines.Count == 0) return "Game GTA 5 bị sập khi nạp file do cấu trúc file hỏng, thiếu khai báo XML hoặc xung đột dữ liệu với phiên bản game hiện tại.";
            return string.Join("\n\n", lines).Trim();
        }

        /// <summary>
        /// Returns the result's own list instance when it has items. Otherwise it builds up to two
        /// specific steps plus two fixed steps. For example, with a fault file and a pack name but
        /// no short folder, it returns four steps: check the file, remove the dlclist line, and the
        /// two fixed steps.
        /// </summary>
        private static System.Collections.Generic.List<string> BuildCleanFixSteps(CrashDiagnosticResult result)
        {
            if (result.FixSteps != null && result.FixSteps.Count > 0)
                return result.FixSteps;

            var steps = new System.Collections.Generic.List<string>();
            string shortFolder = result.DisplayShortDlcFolder;
            string filename = !string.IsNullOrWhiteSpace(result.FaultFilePath)
                            ? Path.GetFileName(result.FaultFilePath)
                            : null;

            if (!string.IsNullOrEmpty(shortFolder) && !string.IsNullOrEmpty(filename))
                steps.Add($"Kiểm tra hoặc xoá '{filename}' ra khỏi '{shortFolder}'.");
            else if (!string.IsNullOrEmpty(filename))
                steps.Add($"Kiểm tra hoặc xoá file '{filename}' bị lỗi khỏi thư mục game.");
            else if (!string.IsNullOrEmpty(result.DlcPackName))
                steps.Add($"Kiểm tra và cấu hình lại gói mod '{result.DlcPackName}'.");

            if (!string.IsNullOrEmpty(result.DlcPackName))
                steps.Add($"Xóa dòng nạp '<Item>dlcpacks:/{result.DlcPackName}/</Item>' trong file 'dlclist.xml'.");
            
            steps.Add("Bấm nút '⚡ Tự Động Khắc Phục Sự Cố' để phần mềm tự động xử lý và tối ưu hóa.");
            steps.Add("Cài đặt lại bản mod chuẩn bằng Nexus ModMaster để đảm bảo cấu trúc RPF toàn vẹn.");

            return steps;
        }

        /// <summary>
        /// Builds a set of names to remove, which grows as it goes. It starts with the pack name,
        /// adds names from the matched JSON records, then adds modelName values from the pack's
        /// vehicle meta files, and finally removes matching entries from the two XML files. Each
        /// stage has its own try block, so one failure does not stop the others.
        /// </summary>
        private void CleanMenyooEntriesForDlc(string gamePath, string dlcName)
        {
            if (string.IsNullOrWhiteSpace(gamePath) || string.IsNullOrWhiteSpace(dlcName)) return;
            try
            {
                var candidates = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase) { dlcName.Trim() };
                // Example: "car1.disabled" adds "car1" as well, so entries saved under the
                // original name still match.
                if (dlcName.EndsWith(".disabled", StringComparison.OrdinalIgnoreCase))
                {
                    candidates.Add(dlcName.Substring(0, dlcName.Length - ".disabled".Length).Trim());
                }

                // Both JSON lists are read from the application's folder, not from the game
                // folder.
                string appDir = AppDomain.CurrentDomain.BaseDirectory;

                // 1. Cleanup installed_vehicles.json
                try
                {
                    string vehJsonPath = Path.Combine(appDir, "installed_vehicles.json");
                    if (File.Exists(vehJsonPath))
                    {
                        string json = File.ReadAllText(vehJsonPath, Encoding.UTF8);
                        var vehs = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<VehicleModItem>>(json);
                        if (vehs != null)
                        {
                            // A record matches on an exact name, spawn name or id in the set, or
                            // when its spawn name or name contains the pack name.
                            var matchingVehicles = vehs.Where(v =>
                                candidates.Contains(v.SpawnName ?? "") ||
                                candidates.Contains(v.Name ?? "") ||
                                candidates.Contains(v.Id ?? "") ||
                                (!string.IsNullOrWhiteSpace(v.SpawnName) && v.SpawnName.IndexOf(dlcName, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                (!string.IsNullOrWhiteSpace(v.Name) && v.Name.IndexOf(dlcName, StringComparison.OrdinalIgnoreCase) >= 0)
                            ).ToList();

                            foreach (var v in matchingVehicles)
                            {
                                if (!string.IsNullOrWhiteSpace(v.SpawnName)) candidates.Add(v.SpawnName.Trim());
                                if (!string.IsNullOrWhiteSpace(v.Name)) candidates.Add(v.Name.Trim());
                            }

                            // The file is rewritten only when at least one record was removed.
                            if (matchingVehicles.Count > 0)
                            {
                                vehs.RemoveAll(x => matchingVehicles.Contains(x));
                                File.WriteAllText(vehJsonPath, Newtonsoft.Json.JsonConvert.SerializeObject(vehs, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
                            }
                        }
                    }
                }
                catch (Exception) { }

                // 2. Cleanup installed_peds.json
                try
                {
                    string pedJsonPath = Path.Combine(appDir, "installed_peds.json");
                    if (File.Exists(pedJsonPath))
                    {
                        string json = File.ReadAllText(pedJsonPath, Encoding.UTF8);
                        var peds = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<PedModItem>>(json);
                        if (peds != null)
                        {
                            var matchingPeds = peds.Where(p =>
                                candidates.Contains(p.Name ?? "") ||
                                candidates.Contains(p.Id ?? "") ||
                                (!string.IsNullOrWhiteSpace(p.Name) && p.Name.IndexOf(dlcName, StringComparison.OrdinalIgnoreCase) >= 0)
                            ).ToList();

                            foreach (var p in matchingPeds)
                            {
                                if (!string.IsNullOrWhiteSpace(p.Name)) candidates.Add(p.Name.Trim());
                            }

                            if (matchingPeds.Count > 0)
                            {
                                peds.RemoveAll(x => matchingPeds.Contains(x));
                                File.WriteAllText(pedJsonPath, Newtonsoft.Json.JsonConvert.SerializeObject(peds, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
                            }
                        }
                    }
                }
                catch (Exception) { }

                // 2.5 Extract real spawn names from DLC meta files
                try
                {
                    // Both the enabled and the ".disabled" paths are listed because this usually
                    // runs after the folder has been renamed.
                    var possibleDirs = new System.Collections.Generic.List<string>
                    {
                        Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks", dlcName),
                        Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks", dlcName + ".disabled"),
                        Path.Combine(gamePath, "update", "x64", "dlcpacks", dlcName),
                        Path.Combine(gamePath, "update", "x64", "dlcpacks", dlcName + ".disabled")
                    };

                    if (_result != null && !string.IsNullOrWhiteSpace(_result.DlcFolderPath))
                    {
                        possibleDirs.Add(_result.DlcFolderPath);
                        possibleDirs.Add(_result.DlcFolderPath + ".disabled");
                    }

                    foreach (var dir in possibleDirs)
                    {
                        if (Directory.Exists(dir))
                        {
                            foreach (var metaFile in Directory.GetFiles(dir, "*vehicles*.meta", SearchOption.AllDirectories))
                            {
                                try
                                {
                                    string content = File.ReadAllText(metaFile);
                                    // Example: "<modelName> car1 </modelName>" adds "car1" to the
                                    // set.
                                    var matches = System.Text.RegularExpressions.Regex.Matches(content, @"<modelName>\s*([^<\s]+)\s*</modelName>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                    foreach (System.Text.RegularExpressions.Match m in matches)
                                    {
                                        if (m.Groups.Count > 1 && !string.IsNullOrWhiteSpace(m.Groups[1].Value))
                                        {
                                            candidates.Add(m.Groups[1].Value.Trim());
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }

                // 3. Cleanup menyooStuff/AddedVehicleModels.xml
                try
                {
                    string xmlFile = Path.Combine(gamePath, "menyooStuff", "AddedVehicleModels.xml");
                    if (File.Exists(xmlFile))
                    {
                        var doc = new System.Xml.XmlDocument();
                        doc.Load(xmlFile);
                        var root = doc.DocumentElement;
                        if (root != null)
                        {
                            var nodesToRemove = new System.Collections.Generic.List<System.Xml.XmlNode>();
                            foreach (System.Xml.XmlNode node in root.ChildNodes)
                            {
                                // A VehModel element matches a name in the set by exact model
                                // name, custom name or inner text; by modelHash with or without a
                                // "0x" prefix; or by containment in either direction for names of
                                // at least three characters.
                                if (node is System.Xml.XmlElement el && el.Name.Equals("VehModel", StringComparison.OrdinalIgnoreCase))
                                {
                                    string modelName = el.GetAttribute("modelName")?.Trim();
                                    string customName = el.GetAttribute("customName")?.Trim();
                                    string modelHash = el.GetAttribute("modelHash")?.Trim();
                                    string inner = el.InnerText?.Trim();

                                    bool isMatch = false;
                                    foreach (var c in candidates)
                                    {
                                        if (string.IsNullOrWhiteSpace(c)) continue;
                                        
                                        if (string.Equals(modelName, c, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(customName, c, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(inner, c, StringComparison.OrdinalIgnoreCase))
                                        {
                                            isMatch = true;
                                            break;
                                        }

                                        string hashHex = "0x" + GetJenkinsHashKeyHex(c);
                                        if (string.Equals(modelHash, hashHex, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(modelHash, GetJenkinsHashKeyHex(c), StringComparison.OrdinalIgnoreCase))
                                        {
                                            isMatch = true;
                                            break;
                                        }

                                        // The three-character minimum keeps very short names from
                                        // matching many entries through substring tests.
                                        if (c.Length >= 3)
                                        {
                                            if (!string.IsNullOrEmpty(modelName) && modelName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                isMatch = true;
                                                break;
                                            }
                                            if (!string.IsNullOrEmpty(customName) && customName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                isMatch = true;
                                                break;
                                            }
                                            if (!string.IsNullOrEmpty(modelName) && c.IndexOf(modelName, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                isMatch = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isMatch)
                                    {
                                        nodesToRemove.Add(node);
                                    }
                                    else
                                    {
                                        // Non-matching elements are marked as not empty, so they
                                        // are written with separate open and close tags when the
                                        // file is saved.
                                        el.IsEmpty = false;
                                    }
                                }
                            }

                            // The XML is saved only when something was removed, so unmatched files
                            // keep their original formatting.
                            if (nodesToRemove.Count > 0)
                            {
                                foreach (var node in nodesToRemove) root.RemoveChild(node);
                                var settings = new System.Xml.XmlWriterSettings { Indent = true, IndentChars = "  ", Encoding = Encoding.UTF8, OmitXmlDeclaration = false };
                                using var writer = System.Xml.XmlWriter.Create(xmlFile, settings);
                                doc.Save(writer);
                            }
                        }
                    }
                }
                catch (Exception) { }

                // 4. Cleanup menyooStuff/FavouritePeds.xml
                try
                {
                    string xmlFile = Path.Combine(gamePath, "menyooStuff", "FavouritePeds.xml");
                    if (File.Exists(xmlFile))
                    {
                        var doc = new System.Xml.XmlDocument();
                        doc.Load(xmlFile);
                        var root = doc.DocumentElement;
                        if (root != null)
                        {
                            var nodesToRemove = new System.Collections.Generic.List<System.Xml.XmlNode>();
                            foreach (System.Xml.XmlNode node in root.ChildNodes)
                            {
                                // A Ped element matches by custom name, by hash with or without
                                // "0x", or by containment in either direction for names of at
                                // least three characters.
                                if (node is System.Xml.XmlElement el && el.Name.Equals("Ped", StringComparison.OrdinalIgnoreCase))
                                {
                                    string cName = el.GetAttribute("customName")?.Trim();
                                    string hashStr = el.GetAttribute("hash")?.Trim();

                                    bool isMatch = false;
                                    foreach (var c in candidates)
                                    {
                                        if (string.IsNullOrWhiteSpace(c)) continue;
                                        
                                        if (string.Equals(cName, c, StringComparison.OrdinalIgnoreCase))
                                        {
                                            isMatch = true;
                                            break;
                                        }

                                        string hashHex = "0x" + GetJenkinsHashKeyHex(c);
                                        if (string.Equals(hashStr, hashHex, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(hashStr, GetJenkinsHashKeyHex(c), StringComparison.OrdinalIgnoreCase))
                                        {
                                            isMatch = true;
                                            break;
                                        }

                                        if (c.Length >= 3 && !string.IsNullOrEmpty(cName) &&
                                            (cName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                             c.IndexOf(cName, StringComparison.OrdinalIgnoreCase) >= 0))
                                        {
                                            isMatch = true;
                                            break;
                                        }
                                    }

                                    if (isMatch)
                                    {
                                        nodesToRemove.Add(node);
                                    }
                                }
                            }

                            if (nodesToRemove.Count > 0)
                            {
                                foreach (var node in nodesToRemove) root.RemoveChild(node);
                                var settings = new System.Xml.XmlWriterSettings { Indent = true, IndentChars = "  ", Encoding = Encoding.UTF8, OmitXmlDeclaration = false };
                                using var writer = System.Xml.XmlWriter.Create(xmlFile, settings);
                                doc.Save(writer);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lowercases the input, takes its ASCII bytes (non-ASCII characters become '?'), and mixes
        /// each byte into a 32-bit value with add, shift and XOR steps, followed by three final
        /// steps. The uint arithmetic wraps around silently. The result is 8 lowercase hex digits,
        /// so "Car1" and "car1" give the same text.
        /// </summary>
        private static string GetJenkinsHashKeyHex(string input)
        {
            if (input == null) input = string.Empty;
            byte[] bytes = Encoding.ASCII.GetBytes(input.ToLowerInvariant());
            uint hash = 0;
            foreach (var b in bytes)
            {
                hash += b;
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
            return hash.ToString("x8");
        }
    }
}
