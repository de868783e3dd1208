/*
 * Shows a game folder's crash history as an overlay and blocks the caller until the user closes
 * it. ShowAndWaitAsync stores the game path and a fresh TaskCompletionSource, loads the history,
 * then waits on that source, which only the close button completes. LoadDataAsync reads entries
 * from CrashDiagnosisService through the app service provider and toggles between the empty panel
 * and the list. Per-item buttons take their CrashHistoryEntry from the button's Tag to open a
 * diagnosis report or an Explorer window. Clearing asks for confirmation first and then reloads.
 * All handlers read the _gamePath that the last ShowAndWaitAsync call set.
 */
using App.Notifications;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Bindings;
using GTA5ModInstaller.Localization;
using GTA5ModInstaller.Models;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationCrashHistoryOverlay : UserControl
    {
        /// <summary>
        /// Game folder set by ShowAndWaitAsync and used for loading, clearing, reporting and the
        /// last Explorer fallback; it stays null until the overlay is first shown.
        /// </summary>
        private string? _gamePath;
        /// <summary>
        /// Completed only by the close button to end the current ShowAndWaitAsync wait; each show
        /// replaces it with a new one.
        /// </summary>
        private TaskCompletionSource<bool>? _tcs;
        private TextBlock? _txtHistoryCountBadge;
        private StackPanel? _panelEmptyHistory;
        private ScrollViewer? _panelHistoryList;
        private ItemsControl? _listCrashHistory;
        private Button? _btnClearHistory;

        public WorkstationCrashHistoryOverlay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A control name that is not found leaves its field null, which is why every later use of
        /// these fields is null-checked.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _txtHistoryCountBadge = this.FindControl<TextBlock>("TxtHistoryCountBadge");
            _panelEmptyHistory = this.FindControl<StackPanel>("PanelEmptyHistory");
            _panelHistoryList = this.FindControl<ScrollViewer>("PanelHistoryList");
            _listCrashHistory = this.FindControl<ItemsControl>("ListCrashHistory");
            _btnClearHistory = this.FindControl<Button>("BtnClearHistory");
        }

        /// <summary>
        /// Data loads before the overlay becomes visible, so the first visible frame already shows
        /// the right panel; the method returns only after the close button completes _tcs, and then
        /// hides the overlay.
        /// </summary>
        public async Task ShowAndWaitAsync(string gamePath)
        {
            _gamePath = gamePath;
            _tcs = new TaskCompletionSource<bool>();

            await LoadDataAsync();

            this.IsVisible = true;
            await _tcs.Task;
            this.IsVisible = false;
        }

        /// <summary>
        /// Any failure is swallowed and leaves the panels as they were. If CrashDiagnosisService cannot be
        /// resolved, nothing is updated.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                var historyService = App.GetServiceProvider?.GetService<CrashDiagnosisService>();
                if (historyService == null) return;

                var history = await historyService.GetCrashHistoryAsync(_gamePath);
                
                string badgeLabel = global::GTA5ModInstaller.Localization.L.Tr("CrashHistory.RecordsBadge", "BẢN GHI");
                if (this._txtHistoryCountBadge != null)
                {
                    // With 3 entries, for example, the badge reads "3" followed by the localized
                    // records label.
                    this._txtHistoryCountBadge.Text = $"{history.Count} {badgeLabel}";
                }

                // An empty history shows the placeholder panel and disables the clear button,
                // since there is nothing to clear.
                if (history == null || history.Count == 0)
                {
                    if (this._panelEmptyHistory != null) this._panelEmptyHistory.IsVisible = true;
                    if (this._panelHistoryList != null) this._panelHistoryList.IsVisible = false;
                    if (this._btnClearHistory != null) this._btnClearHistory.IsEnabled = false;
                }
                else
                {
                    if (this._panelEmptyHistory != null) this._panelEmptyHistory.IsVisible = false;
                    if (this._panelHistoryList != null) this._panelHistoryList.IsVisible = true;
                    if (this._listCrashHistory != null)
                    {
                        // The returned list becomes the item source as is; the per-item handlers
                        // expect each item button's Tag to hold its CrashHistoryEntry.
                        this._listCrashHistory.ItemsSource = history;
                    }
                    if (this._btnClearHistory != null) this._btnClearHistory.IsEnabled = true;
                }
            }
            catch { }
        }


        private async void BtnItemViewDiagnosis_Click(object? sender, RoutedEventArgs e)
        {
            // Anything other than a button whose Tag is a CrashHistoryEntry is ignored; if
            // OverlayDialogService is not registered, no report is shown.
            if (sender is Button btn && btn.Tag is CrashHistoryEntry entry)
            {
                var result = entry.ToDiagnosticResult();
                var previewService = App.GetServiceProvider?.GetService<OverlayDialogService>();
                if (previewService != null)
                {
                    await previewService.ReportCrash(result, _gamePath);
                }
            }
        }

        private void BtnItemOpenFolder_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is CrashHistoryEntry entry)
            {
                // Explorer opens on the first target that exists: it selects the fault file,
                // otherwise it opens the DLC folder, otherwise the game folder. If none exists
                // nothing opens, and a failed process start is swallowed.
                try
                {
                    if (!string.IsNullOrEmpty(entry.FaultFilePath) && File.Exists(entry.FaultFilePath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = $"/select,\"{entry.FaultFilePath}\"",
                            UseShellExecute = true
                        });
                    }
                    else if (!string.IsNullOrEmpty(entry.DlcFolderPath) && Directory.Exists(entry.DlcFolderPath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = $"\"{entry.DlcFolderPath}\"",
                            UseShellExecute = true
                        });
                    }
                    else if (!string.IsNullOrWhiteSpace(_gamePath) && Directory.Exists(_gamePath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = $"\"{_gamePath}\"",
                            UseShellExecute = true
                        });
                    }
                }
                catch { }
            }
        }


        private async void BtnClearHistory_Click(object? sender, RoutedEventArgs e)
        {
            var dialogService = App.GetServiceProvider?.GetService<OverlayDialogService>();
            var config = new ModernConfirmDialogConfig
            {
                Title = L.Tr("CrashHistory.ConfirmClearTitle", "Xác Nhận Xóa Lịch Sử"),
                Icon = "🗑️",
                PrimaryMessage = L.Tr("CrashHistory.ConfirmClearMessage", "Bạn có chắc chắn muốn xóa toàn bộ lịch sử các lần bị sự cố văng game không?"),
                ConfirmButtonText = L.Tr("Common.Confirm", "Xóa Lịch Sử"),
                CancelButtonText = L.Tr("Common.Cancel", "Hủy bỏ")
            };

            // With no dialog service registered, the history is cleared without asking; otherwise
            // it is cleared only when the user confirms.
            if (dialogService == null || await dialogService.Confirm(config))
            {
                var historyService = App.GetServiceProvider?.GetService<CrashDiagnosisService>();
                if (historyService != null)
                {
                    await historyService.ClearCrashHistoryAsync(_gamePath);
                    // Reloads so the badge, the panels and the clear button match whatever the
                    // service now returns.
                    await LoadDataAsync();
                }
            }
        }


        /// <summary>
        /// Rereads the history from the service for the current game path without changing it.
        /// </summary>
        private async void BtnRefresh_Click(object? sender, RoutedEventArgs e)
        {
            await LoadDataAsync();
        }

        private void BtnClose_Click(object? sender, RoutedEventArgs e)
        {
            // TrySetResult and the null check make a repeated click, or a click before any show,
            // do nothing.
            _tcs?.TrySetResult(true);
        }
    }
}
