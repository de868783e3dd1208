using Avalonia.Headless.XUnit;
using GTA5ModInstaller.Avalonia.Converters;
using GTA5ModInstaller.Localization;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>The title bar's language toggle (job 37): L and the converter the views translate through.</summary>
// Not from the App's container: L and the converter are static; the App only hooks its resources into L.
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
}
