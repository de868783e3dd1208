/*
 * Backs a login dialog. It holds the email, license key and machine id bound by the view, and
 * pre-fills the email and key from the auth service's current session. It offers two ways in: a
 * keyed sign-in or a session refresh. Both paths set IsBusy and StatusMessage while awaiting and
 * write failures into ErrorMessage. On an active result they set DialogResult to true and invoke
 * RequestClose so the owning window can close and read it. The mask flags choose which box of each
 * text/password pair is visible. ClearSensitiveClipboard runs before, after and around each login
 * and after each paste.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using App.Notifications;
using Bindings;

namespace GTA5ModInstaller.ViewModels
{
    public partial class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the machine id, the current session, keyed sign-in and session refresh.
        /// </summary>
        private readonly IAuthService _authService;
        private readonly ILogger _logger;
        /// <summary>
        /// Used only when a failed keyed sign-in result reports HasBanner.
        /// </summary>
        private readonly OverlayDialogService _overlayDialogService;

        /// <summary>
        /// The toolkit generator turns each [ObservableProperty] field into a public property, here
        /// Email, that raises PropertyChanged when set.
        /// </summary>
        [ObservableProperty]
        private string _email = string.Empty;

        [ObservableProperty]
        private string _licenseKey = string.Empty;

        [ObservableProperty]
        private string _machineHwid = string.Empty;

        [ObservableProperty]
        private string _errorMessage = string.Empty;

        /// <summary>
        /// Has no generated notification of its own, so OnErrorMessageChanged raises it whenever
        /// ErrorMessage changes.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        [ObservableProperty]
        private bool _isRememberMe = true;

        [ObservableProperty]
        private bool _isMaskEmail = true;

        [ObservableProperty]
        private bool _isMaskKey = true;

        /// <summary>
        /// Computed from the mask flags. The Toggle commands raise their change notifications by
        /// hand, not the flag setters.
        /// </summary>
        public string EmailEyeIcon => IsMaskEmail ? "👁️ Hiện" : "🙈 Ẩn";
        public string KeyEyeIcon => IsMaskKey ? "👁️ Hiện" : "🙈 Ẩn";

        /// <summary>
        /// Each pair is exclusive: masked shows the password box, unmasked shows the text box.
        /// </summary>
        public PanelVisibility EmailTextBoxVisibility => IsMaskEmail ? PanelVisibility.Collapsed : PanelVisibility.Visible;
        public PanelVisibility EmailPasswordBoxVisibility => IsMaskEmail ? PanelVisibility.Visible : PanelVisibility.Collapsed;
        public PanelVisibility KeyTextBoxVisibility => IsMaskKey ? PanelVisibility.Collapsed : PanelVisibility.Visible;
        public PanelVisibility KeyPasswordBoxVisibility => IsMaskKey ? PanelVisibility.Visible : PanelVisibility.Collapsed;

        /// <summary>
        /// Inverse alias of IsMaskKey, so setting it to true unmasks the key.
        /// </summary>
        public bool IsShowPassword
        {
            get => !IsMaskKey;
            set => IsMaskKey = !value;
        }

        /// <summary>
        /// Set to true only by an active login result. Exit sets it back to false.
        /// </summary>
        public bool DialogResult { get; private set; } = false;
        /// <summary>
        /// Assigned by the view. The null-conditional invoke means a missing handler just skips
        /// closing.
        /// </summary>
        public Action? RequestClose { get; set; }

        public LoginViewModel(IAuthService authService, ILogger logger, OverlayDialogService overlayDialogService)
        {
            _authService = authService;
            _logger = logger;
            _overlayDialogService = overlayDialogService;

            // The machine id is read once, at construction.
            MachineHwid = _authService.GetMachineId();

            // The session is fetched again for each check and assignment. A null or empty field
            // leaves the empty-string default in place.
            if (!string.IsNullOrEmpty(_authService.GetCurrentSession().Email))
            {
                Email = _authService.GetCurrentSession().Email;
            }
            if (!string.IsNullOrEmpty(_authService.GetCurrentSession().LicenseKey))
            {
                LicenseKey = _authService.GetCurrentSession().LicenseKey;
            }
        }

        /// <summary>
        /// Generated partial hook that runs after ErrorMessage is set.
        /// </summary>
        partial void OnErrorMessageChanged(string value)
        {
            OnPropertyChanged(nameof(HasError));
        }

        [RelayCommand]
        public async Task LoginAsync()
        {
            // Cleared first so a stale error disappears before validation.
            ErrorMessage = string.Empty;

            // Whitespace-only input counts as missing. These early returns happen before IsBusy is
            // set, so nothing needs resetting.
            if (string.IsNullOrWhiteSpace(Email))
            {
                ErrorMessage = "Vui lòng nhập địa chỉ Email của bạn.";
                return;
            }
            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                ErrorMessage = "Vui lòng nhập Mã đăng nhập (License Key).";
                return;
            }

            ClearSensitiveClipboard();
            IsBusy = true;
            StatusMessage = "Đang kết nối và xác thực tới máy chủ Nexus ModMaster Cloud...";

            try
            {
                var result = await _authService.SignInAsync(Email, LicenseKey);
                // An inactive result shows its PlanName as the error text.
                if (result.IsActive)
                {
                    ClearSensitiveClipboard();
                    DialogResult = true;
                    RequestClose?.Invoke();
                }
                else
                {
                    ErrorMessage = result.PlanName;
                    if (result.HasBanner)
                    {
                        // Passes the entered email, the machine id and the result's FooterText.
                        _overlayDialogService.CopyFiles(Email, MachineHwid, result.FooterText);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user and also logged with the full
                // exception.
                ErrorMessage = "Lỗi xác thực: " + ex.Message;
                _logger.LogError("[AUTH_ERROR] " + ex.Message, ex);
            }
            finally
            {
                // The finally block runs after success, failure or exception, so the busy state is
                // reset even after RequestClose has fired.
                IsBusy = false;
                StatusMessage = string.Empty;
                ClearSensitiveClipboard();
            }
        }

        [RelayCommand]
        public async Task LoginFreeAsync()
        {
            // No input validation here, because the refresh call takes no credentials.
            ErrorMessage = string.Empty;
            ClearSensitiveClipboard();
            IsBusy = true;
            StatusMessage = "Đang kích hoạt gói Miễn Phí (5 Lượt Mod Mỗi Ngày)...";

            try
            {
                var result = await _authService.RefreshSessionAsync();
                if (result.IsActive)
                {
                    ClearSensitiveClipboard();
                    DialogResult = true;
                    RequestClose?.Invoke();
                }
                else
                {
                    ErrorMessage = result.PlanName;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Lỗi kích hoạt Free: " + ex.Message;
                _logger.LogError("[AUTH_FREE_ERROR] " + ex.Message, ex);
            }
            finally
            {
                IsBusy = false;
                StatusMessage = string.Empty;
                ClearSensitiveClipboard();
            }
        }

        /// <summary>
        /// This command and OpenRegisterPage both open the same page.
        /// </summary>
        [RelayCommand]
        public void RegisterAccount() => OpenBuyTokensPage();

        [RelayCommand]
        public void OpenRegisterPage() => OpenBuyTokensPage();

        [RelayCommand]
        public void OpenBuyTokensPage()
        {
            try
            {
                // With UseShellExecute set to true, the shell opens the address in the default
                // handler; with false, Process.Start would try to run it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://store.example/p/checkout.html",
                    UseShellExecute = true
                });
                _logger.LogInfo("[AUTH] Đã mở trang web Đăng ký tài khoản & Mua Token VIP: https://store.example/p/checkout.html");
            }
            catch (Exception ex)
            {
                // A failure is only logged and never shown in ErrorMessage.
                _logger.LogError("Không thể mở trang web: " + ex.Message, null);
            }
        }

        [RelayCommand]
        public void ToggleMaskKey()
        {
            IsMaskKey = !IsMaskKey;
            OnPropertyChanged(nameof(KeyEyeIcon));
            OnPropertyChanged(nameof(KeyTextBoxVisibility));
            OnPropertyChanged(nameof(KeyPasswordBoxVisibility));
        }

        [RelayCommand]
        public void ToggleShowPassword()
        {
            // Same effect as ToggleMaskKey, including its notifications.
            ToggleMaskKey();
        }

        [RelayCommand]
        public void ToggleMaskEmail()
        {
            IsMaskEmail = !IsMaskEmail;
            OnPropertyChanged(nameof(EmailEyeIcon));
            OnPropertyChanged(nameof(EmailTextBoxVisibility));
            OnPropertyChanged(nameof(EmailPasswordBoxVisibility));
        }

        /// <summary>
        /// Trims the clipboard text into LicenseKey and then clears the clipboard. Empty text
        /// changes nothing, and all exceptions are swallowed.
        /// </summary>
        [RelayCommand]
        public void SecurePasteKey()
        {
            try
            {
                if (ClipboardHelper.HasText())
                {
                    var cleanedKey = ClipboardHelper.GetText().Trim();
                    if (!string.IsNullOrEmpty(cleanedKey))
                    {
                        LicenseKey = cleanedKey;
                        ClearSensitiveClipboard();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same flow as SecurePasteKey, but fills Email.
        /// </summary>
        [RelayCommand]
        public void SecurePasteEmail()
        {
            try
            {
                if (ClipboardHelper.HasText())
                {
                    var cleaned = ClipboardHelper.GetText().Trim();
                    if (!string.IsNullOrEmpty(cleaned))
                    {
                        Email = cleaned;
                        ClearSensitiveClipboard();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Puts the machine id on the clipboard. The next ClearSensitiveClipboard call, such as at
        /// the start of a login, wipes it.
        /// </summary>
        [RelayCommand]
        public void CopyHwid()
        {
            try
            {
                ClipboardHelper.SetText(MachineHwid);
                _logger.LogInfo("[AUTH] Đã sao chép mã phần cứng HWID.");
            }
            catch { }
        }

        [RelayCommand]
        public void Exit()
        {
            // The clipboard is cleared before the window is asked to close.
            ClearSensitiveClipboard();
            DialogResult = false;
            RequestClose?.Invoke();
        }

        /// <summary>
        /// Three independent clearing steps, each wrapped in its own try so a failure in one does
        /// not skip the others. The method returns before the posted and background work finishes.
        /// </summary>
        public static void ClearSensitiveClipboard()
        {
            try
            {
                // Queued on the UI dispatcher. If AppHost.Instance or its Dispatcher is null, this
                // step is skipped.
                AppHost.Instance?.Dispatcher?.Post(() =>
                {
                    try
                    {
                        ClipboardHelper.Clear();
                        // Clear, write a single space, then clear again.
                        ClipboardHelper.SetText(" ");
                        ClipboardHelper.Clear();
                    }
                    catch { }
                });

                try
                {
                    // Clears the clipboard history through the in-process WinRT API; any exception
                    // is ignored.
                    Windows.ApplicationModel.DataTransfer.Clipboard.ClearHistory();
                }
                catch { }

                // Fire-and-forget: the task is discarded and never awaited.
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        var psi = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "powershell.exe",
                            Arguments = "-NoProfile -NonInteractive -WindowStyle Hidden -Command \"[Windows.ApplicationModel.DataTransfer.Clipboard, Windows.ApplicationModel.DataTransfer, ContentType = WindowsRuntime]::ClearHistory()\"",
                            CreateNoWindow = true,
                            UseShellExecute = false
                        };
                        // Runs the same ClearHistory call in a hidden PowerShell process with no
                        // profile loaded.
                        using var p = System.Diagnostics.Process.Start(psi);
                        // Waits at most 1500 ms. Disposing the Process object after that does not
                        // end a process that is still running.
                        p?.WaitForExit(1500);
                    }
                    catch { }
                });
            }
            catch { }
        }
    }
}
