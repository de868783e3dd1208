/*
 * Switches the Avalonia app between light and dark and persists the choice through SettingsStore;
 * ToggleTheme flips from the variant actually shown, not from the saved flag.
 */
using Avalonia;
using Avalonia.Styling;

namespace App.Notifications;

public static class ThemeManager
{
    public static bool IsDarkThemeActive
    {
        get => Application.Current?.ActualThemeVariant == ThemeVariant.Dark;
    }

    public static void ApplySavedTheme()
    {
        ApplyTheme(SettingsStore.Current.IsDarkTheme);
    }

    public static void ApplyTheme(bool isDark)
    {
        // Without a running Application nothing happens: neither the theme nor the saved setting
        // changes.
        if (Application.Current != null)
        {
            Application.Current.RequestedThemeVariant = isDark ? ThemeVariant.Dark : ThemeVariant.Light;
            SettingsStore.Current.IsDarkTheme = isDark;
            SettingsStore.Save();
        }
    }

    public static void ToggleTheme()
    {
        ApplyTheme(!IsDarkThemeActive);
    }
}
