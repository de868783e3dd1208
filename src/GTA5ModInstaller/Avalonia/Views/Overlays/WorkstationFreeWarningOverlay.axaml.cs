/*
 * Shows a warning overlay whose continue button stays disabled for a five-second reading
 * countdown. ShowAndWaitAsync resets the counter, sets the labels, shows the overlay, starts a
 * one-second DispatcherTimer and waits on a TaskCompletionSource. OnCountdownTick updates the
 * labels each second and enables the button at zero. Only BtnConfirm_Click completes the wait,
 * with true. The other buttons copy a fixed STK string to the clipboard or open a web page.
 */
using App.Notifications;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationFreeWarningOverlay : UserControl
    {
        private DispatcherTimer? _countdownTimer;
        /// <summary>
        /// Counts down from 5; BtnConfirm_Click accepts a click only once this reaches 0.
        /// </summary>
        private int _secondsRemaining = 5;
        private TaskCompletionSource<bool>? _confirmationTcs;
        private Button? _btnConfirm;
        private Button? _btnCopySTK;
        private TextBlock? _txtFooterHint;

        public WorkstationFreeWarningOverlay()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _btnConfirm = this.FindControl<Button>("BtnConfirm");
            _btnCopySTK = this.FindControl<Button>("BtnCopySTK");
            _txtFooterHint = this.FindControl<TextBlock>("TxtFooterHint");
        }

        /// <summary>
        /// Each call starts over at 5 seconds with a new completion source and a new timer.
        /// </summary>
        public async Task<bool> ShowAndWaitAsync()
        {
            _confirmationTcs = new TaskCompletionSource<bool>();
            _secondsRemaining = 5;

            if (_btnConfirm != null)
            {
                _btnConfirm.Content = GTA5ModInstaller.Localization.L.Tr("FreeWarning.BtnContinue", "Tôi Đã Hiểu & Tiếp Tục") + " (5s) ➔";
                _btnConfirm.IsEnabled = false;
            }
            if (_txtFooterHint != null)
            {
                _txtFooterHint.Text = "⏱ " + string.Format(GTA5ModInstaller.Localization.L.Tr("FreeWarning.HintReadWait", "Vui lòng đọc kỹ thông tin ({0}s) trước khi bắt đầu."), 5);
            }

            this.IsVisible = true;

            // The first tick fires one second after the overlay appears, so the button stays
            // disabled for about five seconds in total.
            _countdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _countdownTimer.Tick += OnCountdownTick;
            _countdownTimer.Start();

            bool result = await _confirmationTcs.Task;
            _countdownTimer.Stop();
            this.IsVisible = false;
            return result;
        }

        /// <summary>
        /// Worked sequence: starting from 5, ticks take the counter to 4, 3, 2 and 1, and each of
        /// these refreshes the labels; the fifth tick reaches 0, stops the timer and enables the
        /// button.
        /// </summary>
        private void OnCountdownTick(object? sender, EventArgs e)
        {
            _secondsRemaining--;
            if (_secondsRemaining > 0)
            {
                if (_btnConfirm != null)
                {
                    _btnConfirm.Content = $"{GTA5ModInstaller.Localization.L.Tr("FreeWarning.BtnContinue", "Tôi Đã Hiểu & Tiếp Tục")} ({_secondsRemaining}s) ➔";
                    _btnConfirm.IsEnabled = false;
                }
                if (_txtFooterHint != null)
                {
                    _txtFooterHint.Text = "⏱ " + string.Format(GTA5ModInstaller.Localization.L.Tr("FreeWarning.HintReadWait", "Vui lòng đọc kỹ thông tin ({0}s) trước khi bắt đầu."), _secondsRemaining);
                }
            }
            else
            {
                _countdownTimer?.Stop();
                if (_btnConfirm != null)
                {
                    _btnConfirm.Content = GTA5ModInstaller.Localization.L.Tr("FreeWarning.BtnContinue", "Tôi Đã Hiểu & Tiếp Tục") + " ➔";
                    _btnConfirm.IsEnabled = true;
                }
                if (_txtFooterHint != null)
                {
                    _txtFooterHint.Text = "ⓘ " + GTA5ModInstaller.Localization.L.Tr("FreeWarning.HintCompleted", "Bạn đã hoàn thành đọc điều khoản trải nghiệm.");
                }
            }
        }

        private void BtnConfirm_Click(object? sender, RoutedEventArgs e)
        {
            // Ignores the click until the countdown has finished, even if the button was already
            // enabled.
            if (_secondsRemaining <= 0)
            {
                _confirmationTcs?.TrySetResult(true);
            }
        }

        private void BtnCopySTK_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // If the copy throws, the exception is swallowed and the button label stays
                // unchanged.
                ClipboardHelper.SetText("1234567890");
                if (_btnCopySTK != null)
                {
                    _btnCopySTK.Content = "✓ " + GTA5ModInstaller.Localization.L.Tr("FreeWarning.CopiedStk", "Đã Chép STK");
                }
            }
            catch { }
        }

        private void BtnRegister_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the address to the system's default handler; any launch
                // failure is ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://shop.example/p/checkout.html",
                    UseShellExecute = true
                });
            }
            catch { }
        }
    }
}
