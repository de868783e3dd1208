/*
 * Shows a full-page notice that the account is blocked. ShowAndWaitAsync fills four text blocks
 * with the email, hardware ID, reason and current time, using fixed fallback text for blank
 * inputs. It then makes the overlay visible and awaits a per-call task. The copy button puts the
 * stored hardware ID on the clipboard, and the exit button ends the process.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using App.Notifications;
using System;
using System.Threading.Tasks;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationAccountBlockedOverlay : UserControl
    {
        /// <summary>
        /// Replaced on every ShowAndWaitAsync call; its task is what the caller awaits.
        /// </summary>
        private TaskCompletionSource<bool>? _tcs;

        private TextBlock? _txtEmail;
        private TextBlock? _txtHwid;
        private TextBlock? _txtReason;
        private TextBlock? _txtTime;
        private Button? _btnCopyHwid;

        /// <summary>
        /// Hold the trimmed input or its fallback text, so _hwid is never empty once
        /// ShowAndWaitAsync has run.
        /// </summary>
        private string _email = string.Empty;
        private string _hwid = string.Empty;
        private string _reason = string.Empty;

        public WorkstationAccountBlockedOverlay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The XAML must be loaded before the lookups. FindControl returns null for a name it
        /// cannot find, which is why every later use is null-checked.
        /// </summary>
        private void InitializeComponent()
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);

            _txtEmail = this.FindControl<TextBlock>("TxtEmail");
            _txtHwid = this.FindControl<TextBlock>("TxtHwid");
            _txtReason = this.FindControl<TextBlock>("TxtReason");
            _txtTime = this.FindControl<TextBlock>("TxtTime");
            _btnCopyHwid = this.FindControl<Button>("BtnCopyHwid");
        }

        public async Task ShowAndWaitAsync(string email, string hwid, string reason)
        {
            _tcs = new TaskCompletionSource<bool>();
            _email = string.IsNullOrWhiteSpace(email) ? "Chưa xác định" : email.Trim();
            _hwid = string.IsNullOrWhiteSpace(hwid) ? "Không có dữ liệu HWID" : hwid.Trim();
            _reason = string.IsNullOrWhiteSpace(reason) ? "Tài khoản bị khóa do vi phạm chính sách sử dụng phần mềm Nexus ModMaster." : reason.Trim();

            if (_txtEmail != null) _txtEmail.Text = _email;
            if (_txtHwid != null) _txtHwid.Text = _hwid;
            if (_txtReason != null) _txtReason.Text = _reason;
            // Uses local time, written as hours:minutes:seconds followed by day/month/year.
            if (_txtTime != null) _txtTime.Text = DateTime.Now.ToString("HH:mm:ss - dd/MM/yyyy");

            IsVisible = true;
            await _tcs.Task;
        }

        private void BtnCopyHwid_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_hwid))
                {
                    ClipboardHelper.SetText(_hwid);
                }
                // The label changes even when nothing was copied. If SetText throws, this line is
                // skipped and the empty catch hides the error.
                if (_btnCopyHwid != null) _btnCopyHwid.Content = "✓ Đã Chép";
            }
            catch { }
        }

        private void BtnExit_Click(object? sender, RoutedEventArgs e)
        {
            // Ends the whole process with exit code 0 rather than just hiding the overlay.
            Environment.Exit(0);
        }
    }
}
