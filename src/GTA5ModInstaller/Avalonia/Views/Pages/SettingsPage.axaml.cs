/*
 * Lets the user switch the colour theme and the interface language, and highlights the active
 * choice. Each click applies the setting through ThemeManager or L, then restyles the four
 * buttons. A language click also resets the window's DataContext so its bindings read values
 * again. The styles are refreshed when the page loads and whenever L raises Changed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using App.Notifications;
using GTA5ModInstaller.Localization;

namespace GTA5ModInstaller.Avalonia.Views.Pages
{
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Styles are refreshed on Loaded as well as on language changes, so a change made
            // elsewhere is shown here too.
            Loaded += (_, _) => UpdateButtonStyles();
            L.Changed += UpdateButtonStyles;
        }

        private void InitializeComponent() => global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);

        private void DarkTheme_Click(object? sender, RoutedEventArgs e)
        {
            ThemeManager.ApplyTheme(true);
            UpdateButtonStyles();
        }

        private void LightTheme_Click(object? sender, RoutedEventArgs e)
        {
            ThemeManager.ApplyTheme(false);
            UpdateButtonStyles();
        }

        private void LangVi_Click(object? sender, RoutedEventArgs e)
        {
            L.Use("vi-VN");
            UpdateButtonStyles();
            TriggerWindowRebind();
        }

        private void LangEn_Click(object? sender, RoutedEventArgs e)
        {
            L.Use("en-US");
            UpdateButtonStyles();
            TriggerWindowRebind();
        }

        /// <summary>
        /// Setting null and then the same object raises two DataContext changes. Assigning the same
        /// value directly would raise none, so the window's bindings would not read values again.
        /// </summary>
        private void TriggerWindowRebind()
        {
            // VisualRoot is null while the page is detached, and it may be a non-Window root; in
            // either case nothing is reset.
            var window = this.VisualRoot as Window;
            if (window != null)
            {
                var current = window.DataContext;
                window.DataContext = null;
                window.DataContext = current;
            }
        }

        private void UpdateButtonStyles()
        {
            bool isDark = ThemeManager.IsDarkThemeActive;
            // Any language code other than "vi-VN" counts as English for the highlight.
            bool isVi = L.Current == "vi-VN";

            var btnDark = this.FindControl<Button>("BtnDarkTheme");
            var btnLight = this.FindControl<Button>("BtnLightTheme");
            var btnVi = this.FindControl<Button>("BtnLangVi");
            var btnEn = this.FindControl<Button>("BtnLangEn");

            // Tìm tài nguyên màu dynamic hiện hành
            var accentBrush = this.FindResource("AccentBrush") as global::Avalonia.Media.IBrush ?? global::Avalonia.Media.Brushes.DodgerBlue;
            // The fallback brushes are used when a key is not found or does not hold a brush.
            var cardBorderBrush = this.FindResource("CardBorderBrush") as global::Avalonia.Media.IBrush ?? global::Avalonia.Media.Brushes.DimGray;
            var accentWash = this.FindResource("AccentWashBrush") as global::Avalonia.Media.IBrush ?? global::Avalonia.Media.Brushes.Transparent;
            var cardBg = this.FindResource("CardBackgroundBrush") as global::Avalonia.Media.IBrush ?? global::Avalonia.Media.Brushes.Transparent;

            // The active choice gets the accent border at 1.5 thickness and the accent wash
            // background. The other gets the card border at 1 thickness and the card background.
            // With dark active, BtnDarkTheme gets accent/1.5 and BtnLightTheme gets card/1.
            if (btnDark != null)
            {
                btnDark.BorderBrush = isDark ? accentBrush : cardBorderBrush;
                btnDark.BorderThickness = new global::Avalonia.Thickness(isDark ? 1.5 : 1);
                btnDark.Background = isDark ? accentWash : cardBg;
            }

            if (btnLight != null)
            {
                btnLight.BorderBrush = !isDark ? accentBrush : cardBorderBrush;
                btnLight.BorderThickness = new global::Avalonia.Thickness(!isDark ? 1.5 : 1);
                btnLight.Background = !isDark ? accentWash : cardBg;
            }

            // The language pair mirrors the theme pair, so exactly one button in each pair is
            // highlighted.
            if (btnVi != null)
            {
                btnVi.BorderBrush = isVi ? accentBrush : cardBorderBrush;
                btnVi.BorderThickness = new global::Avalonia.Thickness(isVi ? 1.5 : 1);
                btnVi.Background = isVi ? accentWash : cardBg;
            }

            if (btnEn != null)
            {
                btnEn.BorderBrush = !isVi ? accentBrush : cardBorderBrush;
                btnEn.BorderThickness = new global::Avalonia.Thickness(!isVi ? 1.5 : 1);
                btnEn.Background = !isVi ? accentWash : cardBg;
            }
        }
    }
}
