/*
 * Feeds a settings screen with the signed-in account, license tier, machine ID, system info and
 * legal text, and runs its commands: opening web pages, logging out, copying the machine ID,
 * refreshing the license and checking for updates. The constructor reads the machine ID once and
 * calls UpdateSessionData to fill the session-derived properties. It then registers two
 * auth-service callbacks that post back through the app dispatcher and run UpdateSessionData
 * again. UpdateSessionData is where the current session is mapped onto the bound fields, and the
 * license refresh also ends there. The refresh and update-check commands set the inherited IsBusy
 * and StatusMessage, and reset them in finally blocks so the busy state clears even when a call
 * throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels
{
    public partial class SettingsViewModel : BaseViewModel
    {
        private readonly IAuthService _authService;
        private readonly ILogger _logger;
        private readonly IUpdateChecker _autoUpdater;

        /// <summary>
        /// The toolkit generates a public notifying property from each [ObservableProperty] field,
        /// here AccountEmail. Code and bindings must go through that property, because writing the
        /// field directly raises no change notification.
        /// </summary>
        [ObservableProperty]
        private string _accountEmail = string.Empty;

        [ObservableProperty]
        private string _machineHwid = string.Empty;

        /// <summary>
        /// The constructor's UpdateSessionData call overwrites this default and those of
        /// PlanTypeName and ExpiryDateDisplay, since every tier gets a value there.
        /// </summary>
        [ObservableProperty]
        private string _devicePolicyDisplay = "Khóa cứng 1 máy (HWID)";

        [ObservableProperty]
        private string _planTypeName = "Gói Thuê Theo Giờ (HOURLY)";

        [ObservableProperty]
        private string _expiryDateDisplay = "Chưa xác định";
        
        /// <summary>
        /// UpdateSessionData never writes this field; only the first auth callback in the
        /// constructor assigns it.
        /// </summary>
        [ObservableProperty]
        private string _monthlyCountdownText = "0D:00:00:00";

        [ObservableProperty]
        private bool _isMonthlyPackage = false;

        [ObservableProperty]
        private bool _isAdminDev = false;

        [ObservableProperty]
        private int _tokensRemaining = 0;

        /// <summary>
        /// Awaited by the logout and update-check commands; the bool from Confirm decides whether
        /// logout proceeds.
        /// </summary>
        private readonly OverlayDialogService _overlayDialogService;

        [RelayCommand]
        public void OpenFanpage()
        {
            try
            {
                // With UseShellExecute true, the shell opens the URL with its default handler.
                // With it false, .NET would try to run the URL as an executable and throw.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = FanpageUrl,
                    UseShellExecute = true
                });
                // The URL is read from FanpageUrl at click time, so changing that property
                // redirects later clicks.
                _logger.LogInfo("[FANPAGE] Đã mở trình duyệt tới Fanpage hỗ trợ.");
            }
            catch (System.Exception ex)
            {
                // A launch failure is only logged, so the generated command never throws into the
                // UI.
                _logger.LogError($"Không thể mở Fanpage: {ex.Message}", null);
            }
        }

        [RelayCommand]
        public void OpenRegisterPage()
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://register-portal.example/p/checkout.html",
                    UseShellExecute = true
                });
                _logger.LogInfo("[SETTINGS] Đã mở trang web Đăng ký tài khoản & Bản quyền: https://register-portal.example/p/checkout.html");
            }
            catch (System.Exception ex)
            {
                _logger.LogError($"Không thể mở trang Đăng ký: {ex.Message}", null);
            }
        }
        
        // About & Legal Disclaimers properties
        public string AboutSoftwareName => "Nexus ModMaster - GTA 5 Modding Engine Pro";
        public string AboutAuthorTeam => "Example Media = Sample Mods = Demo Studio";
        public string AboutLicenseTerms => "Cấp phép 01 HWID/máy bởi tác giả. Nghiêm cấm sao chép, chia sẻ hoặc crack. Mọi vi phạm sẽ bị khóa bản quyền vĩnh viễn.";
        public string AboutDisclaimer => "CÔNG CỤ NÀY ĐƯỢC THIẾT KẾ CHO MỤC ĐÍCH MOD GAME GTA 5 OFFLINE (STORY MODE). TUYỆT ĐỐI KHÔNG SỬ DỤNG MOD TRONG GTA ONLINE ĐỂ TRÁNH BỊ ROCKSTAR GAMES KHÓA TÀI KHOẢN.";

        // System Specs properties
        public string AppTitle => "Nexus ModMaster";
        /// <summary>
        /// The update checker is called on every read, so FullAppVersionDisplay and the up-to-date
        /// dialog each query it again.
        /// </summary>
        public string AppVersion => $"v{_autoUpdater.GetLatestVersionTag()} Pro Edition (Build 2026.09 Windows x64)";
        public string FullAppVersionDisplay => $"{AppTitle} - {AppVersion}";
        public string CodeWalkerStatus => "CodeWalker.Core v0.4.45 (Active & Stable RPF7 Engine)";
        public string DotNetVersion => ".NET 8.0 (Windows Desktop Runtime)";
        /// <summary>
        /// Both values are computed on each read from the running environment and raise no change
        /// notifications.
        /// </summary>
        public string OsVersion => Environment.OSVersion.VersionString;
        public string CpuArchitecture => RuntimeInformation.ProcessArchitecture.ToString();

        [ObservableProperty]
        private string _licenseStatusText = "Đang hoạt động";

        [ObservableProperty]
        private string _licenseStatusType = "Success";

        [ObservableProperty]
        private string _licenseStatusColor = "#10B981";

        [ObservableProperty]
        private bool _isHourlyPackage = true;

        [ObservableProperty]
        private string _fanpageUrl = "https://support-page.example/";

        public SettingsViewModel(IAuthService authService, ILogger logger, IUpdateChecker autoUpdater, OverlayDialogService overlayDialogService)
        {
            // The services are stored before UpdateSessionData runs, because that method reads
            // _authService.
            _authService = authService;
            _logger = logger;
            _autoUpdater = autoUpdater;
            _overlayDialogService = overlayDialogService;

            // The machine ID is read only here, so CopyHwid always copies the value from
            // construction time.
            MachineHwid = _authService.GetMachineId();
            UpdateSessionData();
            
            // Updates are posted to the dispatcher rather than applied inline. When
            // AppHost.Instance or its Dispatcher is null, the ?. operators skip the refresh
            // silently.
            _authService.AddDownloadProgressHandler(() =>
            {
                AppHost.Instance?.Dispatcher?.Post(() =>
                {
                    MonthlyCountdownText = _authService.GetEmail();
                    UpdateSessionData();
                });
            });

            // The int argument of this overload is ignored; the fresh session supplies
            // TokensRemaining instead.
            _authService.AddDownloadProgressHandler((int tokens) =>
            {
                AppHost.Instance?.Dispatcher?.Post(() =>
                {
                    UpdateSessionData();
                });
            });
        }

        private void UpdateSessionData()
        {
            var session = _authService.GetCurrentSession();
            // A null or empty session email is replaced with a fixed placeholder address for
            // display.
            AccountEmail = string.IsNullOrEmpty(session.Email) ? "free_user@nexus.local" : session.Email;
            IsAdminDev = session.IsAdminDev;
            TokensRemaining = session.TokensRemaining;

            // Both flags come from the tier. VipGamer sets only the monthly flag, Free sets only
            // the hourly flag, and ProShop or any other tier leaves both false.
            IsMonthlyPackage = session.Tier == LicenseTier.VipGamer;
            IsHourlyPackage = session.Tier == LicenseTier.Free;
            
            // Free, VipGamer and ProShop have their own labels. Any other enum value falls to the
            // discard arm, which shows a free label that includes the daily limit.
            PlanTypeName = session.Tier switch
            {
                LicenseTier.Free => "Bản Miễn Phí Trải Nghiệm (FREE)",
                LicenseTier.VipGamer => "VIP Gamer Vĩnh Viễn 1 Máy (499.000đ)",
                LicenseTier.ProShop => "Studio Đa Máy Vĩnh Viễn (1.499.000đ)",
                _ => "Bản Miễn Phí (FREE - 5 Lượt/Ngày)"
            };

            // Free shares the discard arm with any unlisted tier, so only VipGamer and ProShop get
            // distinct policy text.
            DevicePolicyDisplay = session.Tier switch
            {
                LicenseTier.VipGamer => "Khóa cứng 1 máy (HWID duy nhất)",
                LicenseTier.ProShop => "Tự do nhiều máy (Đổi HWID mượt mà)",
                _ => "1 máy (Reset 00:00 hằng ngày)"
            };

            // The label depends on IsOnline, not on the tier. Offline it shows TokensRemaining,
            // which must be assigned above; for example, 3 tokens gives "(3 Lượt Mod Hôm Nay)".
            if (_authService.IsOnline())
            {
                LicenseStatusText = "Đang hoạt động (👑 VÔ HẠN LƯỢT MOD)";
            }
            else
            {
                LicenseStatusText = $"Đang hoạt động ({TokensRemaining} Lượt Mod Hôm Nay)";
            }
            // Type and color are set to the same success values on every call, whatever branch
            // chose the text.
            LicenseStatusType = "Success";
            LicenseStatusColor = "#10B981";
            
            // ProShop and VipGamer get lifetime texts; Free and any other tier get the daily-reset
            // text.
            if (session.Tier == LicenseTier.ProShop)
            {
                ExpiryDateDisplay = "Vĩnh viễn trọn đời ( Đa máy, Vô hạn mod )";
            }
            else if (session.Tier == LicenseTier.VipGamer)
            {
                ExpiryDateDisplay = "Vĩnh viễn trọn đời ( 1 máy, Vô hạn mod )";
            }
            else
            {
                ExpiryDateDisplay = "5 lượt mod/ngày ( Làm mới 00:00 )";
            }
        }

        [RelayCommand]
        public async Task LogoutAsync()
        {
            var res = await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
            {
                Title = "XÁC NHẬN ĐĂNG XUẤT",
                Subtitle = "Hủy phiên làm việc và đổi tài khoản",
                Icon = "🚪",
                PrimaryMessage = "Bạn có chắc chắn muốn đăng xuất khỏi tài khoản này không?",
                FeatureBulletPoints = new System.Collections.Generic.List<string>
                {
                    "Xóa thông tin bản quyền và mã kích hoạt đang lưu trên máy này.",
                    "Ứng dụng sẽ khởi động lại và mở màn hình Đăng Nhập.",
                    "Lượt thao tác trên máy chủ vẫn được bảo toàn theo tài khoản của bạn."
                },
                NoteMessage = "Sau khi đăng xuất, bạn có thể đăng nhập tài khoản khác hoặc dùng bản Free.",
                ConfirmButtonText = "🚪 Đăng Xuất Ngay",
                CancelButtonText = "✕ Ở Lại"
            });

            // Only a true result from the dialog continues; cancelling leaves the session
            // untouched.
            if (res)
            {
                // Credentials are cleared before the relaunch starts, so they are already gone
                // when the new process begins.
                _authService.ClearCachedCredentials();
                
                // Perform a clean restart of the application to return to Login Gate
                string exePath = Environment.ProcessPath;
                // With no process path, nothing is relaunched, but the current instance still
                // shuts down below.
                if (!string.IsNullOrEmpty(exePath))
                {
                    try
                    {
                        // Under the dotnet host, ProcessPath points at dotnet itself. The entry
                        // assembly path is therefore passed as an argument, quoted so that a path
                        // with spaces stays one argument.
                        if (System.IO.Path.GetFileNameWithoutExtension(exePath).Equals("dotnet", StringComparison.OrdinalIgnoreCase))
                        {
                            var entryAssemblyPath = System.Reflection.Assembly.GetEntryAssembly()?.Location;
                            // If the entry assembly has no location, no new process is started,
                            // yet shutdown still follows.
                            if (!string.IsNullOrEmpty(entryAssemblyPath))
                            {
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                                {
                                    FileName = exePath,
                                    Arguments = $"\"{entryAssemblyPath}\"",
                                    UseShellExecute = true
                                });
                            }
                        }
                        else
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = exePath,
                                UseShellExecute = true
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed launch is logged and swallowed, so shutdown still runs and the
                        // app closes without reopening.
                        _logger.LogError($"[AUTH] Lỗi khi khởi động lại ứng dụng: {ex.Message}", null);
                    }
                }

                // Shut down current instance
                AppHost.Instance?.Shutdown();
            }
        }

        [RelayCommand]
        public void CopyHwid()
        {
            ClipboardHelper.SetText(MachineHwid);
            _logger.LogInfo("Đã sao chép mã phần cứng (HWID) vào Clipboard.");
        }

        /// <summary>
        /// The generated command sets busy state, re-signs with the stored email and license key,
        /// and updates the bound fields on success.
        /// </summary>
        [RelayCommand]
        public async Task RefreshLicenseAsync()
        {
            IsBusy = true;
            StatusMessage = "Đang đồng bộ bản quyền với máy chủ Nexus ModMaster Cloud...";

            try
            {
                var session = _authService.GetCurrentSession();
                // Without both an email and a stored key, nothing is sent and the command ends
                // quietly after clearing busy state.
                if (!string.IsNullOrEmpty(session.Email) && !string.IsNullOrEmpty(session.LicenseKey))
                {
                    var res = await _authService.SignInAsync(session.Email, session.LicenseKey);
                    // On an inactive result, PlanName is logged as the reason and the displayed
                    // fields keep their previous values.
                    if (res.IsActive)
                    {
                        UpdateSessionData();
                        _logger.LogSuccess("[AUTH] Đã cập nhật và làm mới bản quyền thành công!");
                    }
                    else
                    {
                        // An exception from SignInAsync is not caught here; the finally block
                        // resets busy state and the exception then propagates.
                        _logger.LogWarning($"[AUTH] Làm mới thất bại: {res.PlanName}");
                    }
                }
            }
            finally
            {
                IsBusy = false;
                StatusMessage = string.Empty;
            }
        }

        [RelayCommand]
        public async Task CheckForUpdatesManualAsync()
        {
            IsBusy = true;
            StatusMessage = "Đang kiểm tra bản cập nhật mới trên Máy chủ Hệ Thống...";
            try
            {
                var updateInfo = await _autoUpdater.CheckForUpdatesAsync();
                // A null result means no newer version; otherwise the update dialog is shown with
                // the returned info.
                if (updateInfo != null)
                {
                    await _overlayDialogService.ShowUpdate(updateInfo);
                }
                else
                {
                    await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                    {
                        Title = "HỆ THỐNG CẬP NHẬT",
                        Subtitle = "Trạng thái phiên bản",
                        Icon = "🎉",
                        PrimaryMessage = $"Bạn đang sử dụng phiên bản mới nhất ({AppVersion})!\nKhông có bản cập nhật nào mới hơn trên GitHub Releases.",
                        ConfirmButtonText = "Đã Hiểu"
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure from the checker or the dialogs is shown in an error dialog instead
                // of propagating, and busy state is cleared afterwards.
                await _overlayDialogService.Confirm(new ModernConfirmDialogConfig
                {
                    Title = "LỖI KIỂM TRA CẬP NHẬT",
                    Subtitle = "Kết nối máy chủ GitHub",
                    Icon = "⚠️",
                    PrimaryMessage = $"Không thể kiểm tra cập nhật:\n{ex.Message}",
                    ConfirmButtonText = "Đóng"
                });
            }
            finally
            {
                IsBusy = false;
                StatusMessage = string.Empty;
            }
        }

        private static bool IsRunningAsAdmin()
        {
            try
            {
                using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }
    }
}
