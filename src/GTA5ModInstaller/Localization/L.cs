using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GTA5ModInstaller.Localization;

/// <summary>
/// The UI language: "vi-VN" (default) or "en-US". Strings come from the language tables shipped
/// as embedded resources (Localization/&lt;culture&gt;.json); a key missing from the table gives the
/// caller's fallback, or the key itself.
/// </summary>
public static class L
{
    private static readonly Dictionary<string, Dictionary<string, string>> Tables = new();

    public static string Current { get; private set; } = "vi-VN";

    public static event Action? Changed;

    /// <summary>Receives every string of the language in effect, to be put into the app's resources.</summary>
    public static Action<Dictionary<string, string>>? ResourceUpdater { private get; set; }

    public static Action<string>? SettingsLanguageSaver { private get; set; }

    public static Func<string?>? SettingsLanguageGetter { private get; set; }

    public static void Initialize()
    {
        var saved = SettingsLanguageGetter?.Invoke();
        Apply(saved == "en-US" ? "en-US" : "vi-VN");
    }

    public static void Use(string culture)
    {
        Apply(culture == "en-US" ? "en-US" : "vi-VN");
        SettingsLanguageSaver?.Invoke(Current);
    }

    public static void ToggleLanguage() => Use(Current == "vi-VN" ? "en-US" : "vi-VN");

    public static string T(string key, params object[] args)
    {
        var text = Table(Current).TryGetValue(key, out var value) ? value : key;
        return args.Length > 0 ? string.Format(text, args) : text;
    }

    public static string Tr(string key, string fallback) =>
        Table(Current).TryGetValue(key, out var value) ? value : fallback;

    private static void Apply(string culture)
    {
        Current = culture;
        ResourceUpdater?.Invoke(new Dictionary<string, string>(Table(culture)));
        Changed?.Invoke();
    }

    private static Dictionary<string, string> Table(string culture)
    {
        lock (Tables)
        {
            if (Tables.TryGetValue(culture, out var table)) return table;
            table = new Dictionary<string, string>();
            using var stream = typeof(L).Assembly.GetManifestResourceStream($"GTA5ModInstaller.Localization.{culture}.json");
            if (stream != null)
                table = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? table;
            return Tables[culture] = table;
        }
    }
}
