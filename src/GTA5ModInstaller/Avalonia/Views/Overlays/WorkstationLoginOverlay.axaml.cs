/*
 * Shows and hides a login overlay on the UI thread. Both methods switch visibility at once rather
 * than over the durationMs they take, then wait 50 ms before returning.
 */
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationLoginOverlay : UserControl
    {
        public WorkstationLoginOverlay()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Marshals to the UI thread, so it can be awaited from any thread.
        /// </summary>
        public async Task FadeInAsync(int durationMs = 350)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.IsVisible = true;
                // Opacity is forced to 1 so the overlay is fully shown whatever value it held
                // before.
                this.Opacity = 1.0;
            });

            await Task.Delay(50);
        }

        /// <summary>
        /// Hides the overlay on the UI thread and returns after a further 50 ms pause.
        /// </summary>
        public async Task FadeOutAsync(int durationMs = 300)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.IsVisible = false;
            });
            await Task.Delay(50);
        }
    }
}
