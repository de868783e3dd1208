/*
 * Sets up the Avalonia application. Initialize loads the XAML, assigns L the delegates for
 * updating resources and for saving and reading the language through SettingsStore, applies the
 * saved theme, and gives AppLogger a formatter that translates message keys.
 * OnFrameworkInitializationCompleted builds the dependency-injection container from
 * ConfigureServices and resolves the main window from it, but only under a classic desktop
 * lifetime. The provider is kept in a static field and exposed through GetServiceProvider, so
 * other code resolves the same singleton instances.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using GTA5ModInstaller.Localization;
using GTA5ModInstaller.ViewModels;
using App.Notifications;
using App.Installer;
using Bindings;
using Microsoft.Extensions.DependencyInjection;

namespace GTA5ModInstaller.Avalonia;

public partial class App : Application
{
    private static IServiceProvider? _services;
    /// <summary>
    /// The null-forgiving operator hides that this returns null until
    /// OnFrameworkInitializationCompleted has built the container. It also stays null if the
    /// lifetime is not a classic desktop one.
    /// </summary>
    public static IServiceProvider GetServiceProvider => _services!;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        L.ResourceUpdater = UpdateResources;
        // Any exception from saving or persisting the settings is swallowed, so a failed language
        // save never reaches the caller.
        L.SettingsLanguageSaver = (lang) => { try { SettingsStore.Current.SaveLanguage(lang); SettingsStore.Save(); } catch { } };
        // If reading the setting throws, null is returned in place of a language.
        L.SettingsLanguageGetter = () => { try { return SettingsStore.Current.GetLanguage(); } catch { return null; } };
        // The global:: prefix is needed because the enclosing class is named App and would
        // otherwise shadow the App namespace. The same applies to the ThemeManager registration
        // below.
        global::App.Notifications.ThemeManager.ApplySavedTheme();
        L.Initialize();

        AppLogger.MessageFormatter = (key) => GTA5ModInstaller.Avalonia.Converters.UniversalLocalizationConverter.TranslateString(key);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Outside the classic desktop lifetime, no container is built and no main window is set.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            _services = services.BuildServiceProvider();
            // Resolving MainWindow creates its constructor dependencies from the registrations
            // below. Because each of them is a singleton, the instances created here are the ones
            // GetServiceProvider returns later.
            var mainWindow = GetServiceProvider.GetRequiredService<MainWindow>();
            desktop.MainWindow = mainWindow;
        }
        base.OnFrameworkInitializationCompleted();
    }

    private void ConfigureServices(IServiceCollection services)
    {
        // Services
        services.AddSingleton<ILogger, AppLogger>();
        services.AddSingleton<IThemeService, global::App.Installer.ThemeManager>();
        services.AddSingleton<AuthService, LicenseClient>();
        services.AddSingleton<IAuthService, LicenseManager>();
        services.AddSingleton<IUpdateChecker, UpdateChecker>();
        services.AddSingleton<IGameLocator, InstallScanner>();
        services.AddSingleton<IGameDoctor, GameDoctor>();
        services.AddSingleton<IBackupStore, BackupManager>();
        services.AddSingleton<IRpfArchiveSync, RpfArchiveSync>();
        services.AddSingleton<IDlcListService, DlcListManager>();
        services.AddSingleton<CrashDiagnosisService, DelayHelper>();
        services.AddSingleton<IModHistoryStore, ModManager>();
        services.AddSingleton<ICoreModService, ModInstallService>();
        services.AddSingleton<IOivService, OivInstallService>();
        services.AddSingleton<IDlcService, ModInstaller>();
        services.AddSingleton<IVehicleModService, VehicleModInstaller>();
        services.AddSingleton<IModInstallService, DlcInstaller>();
        services.AddSingleton<IMapModService, MapModInstaller>();
        services.AddSingleton<IPedModService, PedModInstaller>();
        services.AddSingleton<IWeaponModService, WeaponModManager>();
        services.AddSingleton<IScriptModService, ScriptModInstaller>();
        services.AddSingleton<IGameLauncher, GameLauncher>();
        services.AddSingleton<IModProfileService, PresetInstaller>();
        services.AddSingleton<IGameconfigService, GameConfigService>();
        services.AddSingleton<IGen9ConversionService, Gen9ConversionService>();
        services.AddSingleton<HandlingService, HandlingFileService>();
        services.AddSingleton<IPackageDownloader, FileDownloader>();
        services.AddSingleton<IScriptHookUpdater, ScriptHookVUpdater>();
        services.AddSingleton<IFiveMConverter, FiveMConverter>();
        services.AddSingleton<IFiveMStoryConverter, FiveMStoryConverter>();
        services.AddSingleton<OverlayDialogService, DialogService>();

        // ViewModels
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<DashboardViewModel>();
        services.AddSingleton<CoreModsViewModel>();
        // This is the only transient registration, so every resolution of LoginViewModel gets a
        // new instance. All other view models are shared.
        services.AddTransient<LoginViewModel>();
        services.AddSingleton<GameconfigViewModel>();
        services.AddSingleton<HandlingEditorViewModel>();
        services.AddSingleton<AddonManagerViewModel>();
        services.AddSingleton<ReplaceModViewModel>();
        services.AddSingleton<FiveMConverterViewModel>();
        services.AddSingleton<OivInstallerViewModel>();
        services.AddSingleton<HistoryViewModel>();
        services.AddSingleton<SettingsViewModel>();

        // Windows
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// Existing keys are overwritten and new keys are added. Keys absent from newStrings keep their
    /// previous values, so nothing is ever removed.
    /// </summary>
    private void UpdateResources(System.Collections.Generic.Dictionary<string, string> newStrings)
    {
        foreach (var kvp in newStrings)
        {
            Resources[kvp.Key] = kvp.Value;
        }
    }
}
