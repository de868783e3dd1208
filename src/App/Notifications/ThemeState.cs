/*
 * Holds the user's settings in memory and persists them as indented JSON. SettingsStore's static
 * constructor picks the file path and loads the file once, on first use; callers then change
 * SettingsStore.Current and call Save, as ThemeManager does, to write it back.
 */
using System;
using System.IO;
using System.Text.Json;

namespace App.Notifications;

public class AppSettings
{
    /// <summary>
    /// Dark is the default until a loaded file says otherwise.
    /// </summary>
    private bool _isDarkTheme = true;

    public bool IsDarkTheme
    {
        get => _isDarkTheme;
        set => _isDarkTheme = value;
    }

    private string _installFolder = BindingMetadata.Messages.kum();

    public string InstallFolder
    {
        get => _installFolder;
        set => _installFolder = value;
    }

    /// <summary>The UI language ("vi-VN" or "en-US"); null until one is chosen.</summary>
    public string? Language { get; set; }

    public string? GetLanguage() => Language;

    /// <summary>
    /// Only changes memory; nothing reaches disk until SettingsStore.Save runs.
    /// </summary>
    public void SaveLanguage(string language) => Language = language;
}

public static class SettingsStore
{
    private static readonly string _configPath;
    private static AppSettings _config = new AppSettings();

    public static AppSettings Current
    {
        get => _config;
        private set => _config = value;
    }

    static SettingsStore()
    {
        try
        {
            var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BindingMetadata.Messages.kun());
            Directory.CreateDirectory(appData);
            _configPath = Path.Combine(appData, BindingMetadata.Messages.kuo());
            Load();
        }
        catch
        {
            // Reached if building the path or creating the folder throws (Load swallows its own
            // errors); the path falls back beside the app and no load is tried, so the defaults
            // stay.
            _configPath = Path.Combine(AppContext.BaseDirectory, BindingMetadata.Messages.kuo());
        }
    }

    public static void Load()
    {
        try
        {
            if (File.Exists(_configPath))
            {
                var json = File.ReadAllText(_configPath);
                var cfg = JsonSerializer.Deserialize<AppSettings>(json);
                // A missing file, bad JSON or a null result all keep the current settings.
                if (cfg != null)
                {
                    Current = cfg;
                }
            }
        }
        catch { }
    }

    public static void Save()
    {
        try
        {
            var json = JsonSerializer.Serialize(Current, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_configPath, json);
        }
        catch { }
    }
}
