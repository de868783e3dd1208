/*
 * Shows startup progress on a splash overlay. Each UpdateProgressAsync call sets the status text,
 * icon, percentage label and bar value on the UI thread, then pauses so the step stays readable
 * before the next one. FadeOutAsync hides the control. The controls are looked up once at load,
 * and any that are not found are skipped.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationSplashOverlay : UserControl
    {
        private TextBlock? _txtStatus;
        private TextBlock? _txtStatusIcon;
        private TextBlock? _txtProgressPercent;
        private ProgressBar? _progressBar;

        public WorkstationSplashOverlay()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            _txtStatus = this.FindControl<TextBlock>("TxtStatus");
            _txtStatusIcon = this.FindControl<TextBlock>("TxtStatusIcon");
            _txtProgressPercent = this.FindControl<TextBlock>("TxtPercentage");
            _progressBar = this.FindControl<ProgressBar>("ProgressBar");
        }

        /// <summary>
        /// Updates the splash text and progress bar, then waits for the given step delay.
        /// </summary>
        public async Task UpdateProgressAsync(double percentage, string status, string icon = "⚡", int stepDelayMs = 450)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (_txtStatus != null) _txtStatus.Text = status;
                if (_txtStatusIcon != null) _txtStatusIcon.Text = icon;
                // The label truncates rather than rounds, so 67.9 shows "67%" while the bar
                // receives 67.9.
                if (_txtProgressPercent != null) _txtProgressPercent.Text = $"{(int)percentage}%";
                if (_progressBar != null) _progressBar.Value = percentage;
            });

            // With a zero or negative delay the call returns as soon as the UI update has run.
            if (stepDelayMs > 0)
            {
                await Task.Delay(stepDelayMs);
            }
        }

        /// <summary>
        /// Hides the splash overlay.
        /// </summary>
        public async Task FadeOutAsync(int durationMs = 400)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.IsVisible = false;
            });
            await Task.Delay(50);
        }
    }
}
