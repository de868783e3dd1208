using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using GTA5ModInstaller.Avalonia;
using GTA5ModInstaller.Avalonia.Converters;
using GTA5ModInstaller.Localization;
using GTA5ModInstaller.ViewModels;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>The title bar's language toggle: L and the converter the views translate through.</summary>
// The first test is not from the App's container: L and the converter are static; the App only hooks its resources into L.
// The second goes through the App's main window, whose bindings put the view models' texts through the converter.
[Collection(nameof(PageViewsTests))]
public class LanguageTests
{
    [AvaloniaFact]
    public void ToggleSwitchesBetweenVietnameseAndEnglishText()
    {
        int changes = 0;
        void Count() => changes++;
        L.Changed += Count;
        try
        {
            L.Use("vi-VN");
            L.ToggleLanguage();

            Assert.Equal("en-US", L.Current);
            Assert.Equal("DISABLE MODS (PLAY ONLINE)", L.Tr("Dashboard.DisableModsTitle", "TẮT MOD (CHƠI ONLINE)"));
            Assert.Equal("Checking...", UniversalLocalizationConverter.TranslateString("Đang kiểm tra..."));

            L.ToggleLanguage();

            Assert.Equal("vi-VN", L.Current);
            Assert.Equal("TẮT MOD (CHƠI ONLINE)", L.Tr("Dashboard.DisableModsTitle", "TẮT MOD (CHƠI ONLINE)"));
            Assert.Equal("Bản gốc (Vanilla)", UniversalLocalizationConverter.TranslateString("Vanilla (Original)"));
            Assert.Equal(3, changes);
        }
        finally
        {
            L.Changed -= Count;
            L.Use("vi-VN");
        }
    }

    [AvaloniaFact]
    public void TitleBarToggleShowsTheViewModelsStatusBadgeInEnglishAndBack()
    {
        var window = AppServices.Get<MainWindow>();
        var main = (MainViewModel)window.DataContext!;
        window.Show();
        L.Use("vi-VN");
        main.GameStatusBadge = "Bản gốc (Vanilla)";
        bool Shows(string text) { Dispatcher.UIThread.RunJobs(); return window.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == text); }
        var toggle = window.FindControl<Button>("LanguageToggleButton")!;
        try
        {
            toggle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.True(Shows("Vanilla Stock Game"));

            toggle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.True(Shows("Bản gốc (Vanilla)"));
        }
        finally
        {
            L.Use("vi-VN");
        }
    }
}
