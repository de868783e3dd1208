/*
 * Shows a confirmation overlay filled from a config object and returns the user's choice
 * asynchronously. InitializeComponent looks up the named controls once, and ShowAndWaitAsync fills
 * them with translated text and makes the overlay visible. It then awaits a TaskCompletionSource
 * that the confirm and cancel click handlers complete with true or false, and hides the overlay
 * again. The _tcs field is the only state shared between the show call and the handlers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Avalonia.Converters;

namespace GTA5ModInstaller.Avalonia.Views.Overlays
{
    public partial class WorkstationConfirmOverlay : UserControl
    {
        /// <summary>
        /// Each ShowAndWaitAsync call replaces this, so a click completes only the most recent
        /// call's task.
        /// </summary>
        private TaskCompletionSource<bool>? _tcs;
        private TextBlock? _txtIcon;
        private TextBlock? _txtTitle;
        private TextBlock? _txtSubtitle;
        private TextBlock? _txtPrimaryMessage;
        private StackPanel? _panelFeatures;
        private Border? _borderNote;
        private TextBlock? _txtNoteMessage;
        private Button? _btnConfirm;
        private Button? _btnCancel;

        public WorkstationConfirmOverlay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A field stays null if no element with that name is found, and ShowAndWaitAsync skips any
        /// null control.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            _txtIcon = this.FindControl<TextBlock>("TxtIcon");
            _txtTitle = this.FindControl<TextBlock>("TxtTitle");
            _txtSubtitle = this.FindControl<TextBlock>("TxtSubtitle");
            _txtPrimaryMessage = this.FindControl<TextBlock>("TxtPrimaryMessage");
            _panelFeatures = this.FindControl<StackPanel>("PanelFeatures");
            _borderNote = this.FindControl<Border>("BorderNote");
            _txtNoteMessage = this.FindControl<TextBlock>("TxtNoteMessage");
            _btnConfirm = this.FindControl<Button>("BtnConfirm");
            _btnCancel = this.FindControl<Button>("BtnCancel");
        }

        public async Task<bool> ShowAndWaitAsync(ModernConfirmDialogConfig config)
        {
            // Created before the overlay becomes visible; clicks while _tcs is still null are
            // ignored by the handlers.
            _tcs = new TaskCompletionSource<bool>();

            // Thiết lập nội dung dựa trên Universal Localization
            _ = UniversalLocalizationConverter.Instance;

            if (_txtTitle != null)
            {
                string title = string.IsNullOrWhiteSpace(config.Title) ? "Thông Báo" : config.Title!;
                _txtTitle.Text = UniversalLocalizationConverter.TranslateString(title);
            }

            if (_txtSubtitle != null)
            {
                _txtSubtitle.Text = UniversalLocalizationConverter.TranslateString(config.Subtitle ?? "");
                // The text is set even when hidden; a whitespace-only subtitle such as "  " leaves
                // the block hidden.
                _txtSubtitle.IsVisible = !string.IsNullOrWhiteSpace(config.Subtitle);
            }

            if (_txtIcon != null)
            {
                // The icon is used as given and is not passed through translation, unlike the
                // other texts.
                _txtIcon.Text = string.IsNullOrWhiteSpace(config.Icon) ? "📦" : config.Icon!;
            }

            if (_txtPrimaryMessage != null)
            {
                _txtPrimaryMessage.Text = UniversalLocalizationConverter.TranslateString(config.PrimaryMessage ?? "");
            }

            if (_panelFeatures != null)
            {
                // Cleared on every call so bullets from an earlier config do not accumulate.
                _panelFeatures.Children.Clear();
                if (config.FeatureBulletPoints != null && config.FeatureBulletPoints.Count > 0)
                {
                    _panelFeatures.IsVisible = true;
                    foreach (var feature in config.FeatureBulletPoints)
                    {
                        // Each bullet becomes a horizontal row holding a check marker and the
                        // translated text; a null entry shows as empty text.
                        var panel = new StackPanel { Orientation = global::Avalonia.Layout.Orientation.Horizontal, Margin = new global::Avalonia.Thickness(0, 2, 0, 4) };
                        var marker = new TextBlock { Text = "✓", FontSize = 11, FontWeight = global::Avalonia.Media.FontWeight.Bold, Foreground = global::Avalonia.Media.Brushes.SkyBlue, Margin = new global::Avalonia.Thickness(0, 0, 8, 0) };
                        var txt = new TextBlock { Text = UniversalLocalizationConverter.TranslateString(feature ?? ""), FontSize = 11 };
                        panel.Children.Add(marker);
                        panel.Children.Add(txt);
                        _panelFeatures.Children.Add(panel);
                    }
                }
                else
                {
                    _panelFeatures.IsVisible = false;
                }
            }

            if (_borderNote != null && _txtNoteMessage != null)
            {
                // Without a note, the border is hidden but keeps any text from an earlier call.
                if (!string.IsNullOrWhiteSpace(config.NoteMessage))
                {
                    _borderNote.IsVisible = true;
                    _txtNoteMessage.Text = UniversalLocalizationConverter.TranslateString(config.NoteMessage!);
                }
                else
                {
                    _borderNote.IsVisible = false;
                }
            }

            if (_btnConfirm != null)
            {
                string defaultConfirmText = string.IsNullOrWhiteSpace(config.ConfirmButtonText) ? "✓ Đã Hiểu" : config.ConfirmButtonText!;
                _btnConfirm.Content = UniversalLocalizationConverter.TranslateString(defaultConfirmText);
            }

            if (_btnCancel != null)
            {
                // With no cancel text the cancel button is hidden, so confirming is the only way
                // to complete the task and the result is true.
                if (!string.IsNullOrWhiteSpace(config.CancelButtonText))
                {
                    _btnCancel.Content = UniversalLocalizationConverter.TranslateString(config.CancelButtonText!);
                    _btnCancel.IsVisible = true;
                }
                else
                {
                    _btnCancel.IsVisible = false;
                }
            }

            // Hiển thị Overlay
            this.IsVisible = true;

            // Suspends until a button handler sets the result; the overlay stays visible
            // meanwhile.
            bool result = await _tcs.Task;

            // Đóng/Ẩn Overlay
            this.IsVisible = false;

            return result;
        }

        private void BtnConfirm_Click(object? sender, RoutedEventArgs e)
        {
            // TrySetResult returns false instead of throwing on repeat clicks, so only the first
            // click decides the result.
            _tcs?.TrySetResult(true);
        }

        private void BtnCancel_Click(object? sender, RoutedEventArgs e)
        {
            _tcs?.TrySetResult(false);
        }
    }
}
