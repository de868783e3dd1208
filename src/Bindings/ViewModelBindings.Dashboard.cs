/*
 * Supplies property descriptors that let Avalonia's binding engine read and write members of
 * CoreModsViewModel and DashboardViewModel. Each public method builds an IPropertyInfo once
 * through ClrPropertyInfo from the property's name, a getter delegate, a setter delegate or null,
 * and the declared property type. It then keeps that descriptor in a static field with ??=, so
 * later calls return the same instance. The getters and setters take the target as object and cast
 * it to the concrete view model, so they must only be given an instance of that type. Command
 * properties get a null setter and are read-only, while data properties get a setter that unboxes
 * or casts the incoming value. Two private helpers at the end expose IsDiagnosing as a bare getter
 * and setter instead of a cached descriptor.
 */
#nullable enable
using System;
using Avalonia.Data.Core;

namespace Bindings;

internal partial class ViewModelBindings
{
    /// <summary>
    /// The cached field is assigned only while it is still null, so the first call builds the
    /// descriptor and every later call returns it unchanged. Here the getter is the method group
    /// GetBrowseNewComponentFilesCommand rather than an inline lambda. The name string
    /// BrowseNewComponentFilesCommand is what the binding engine sees, whatever this accessor
    /// method is called. The null setter, cast so that the null literal has a delegate type, makes
    /// the property read-only to bindings.
    /// </summary>
    public static IPropertyInfo CoreModsRelayCommandInfo() => CachedPropertyInfo281 ??= new ClrPropertyInfo("BrowseNewComponentFilesCommand",GetBrowseNewComponentFilesCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    /// <summary>
    /// The ! in (int)value! only silences the nullable warning, so a null value still fails at
    /// runtime with NullReferenceException. Unboxing also needs an exact type match: a boxed 2 sets
    /// the index to 2, but a boxed 2L or 2.0 throws InvalidCastException. Values must therefore
    /// already be int when they reach this setter.
    /// </summary>
    public static IPropertyInfo NewComponentDestTypeIndexInfo() => CachedPropertyInfo282 ??= new ClrPropertyInfo("NewComponentDestTypeIndex",target => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentDestTypeIndex,(target, value) => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentDestTypeIndex = (int)value!,typeof(int));
    /// <summary>
    /// For string properties, (string)value! passes null through unchanged, so a binding that
    /// pushes null stores null in NewComponentCustomFolder instead of failing. Only a value that is
    /// not a string throws.
    /// </summary>
    public static IPropertyInfo NewComponentCustomFolderInfo() => CachedPropertyInfo283 ??= new ClrPropertyInfo("NewComponentCustomFolder",target => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentCustomFolder,(target, value) => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentCustomFolder = (string)value!,typeof(string));
    /// <summary>
    /// NewComponentRpfPath and NewComponentRpfInternalPath on the next line are independent string
    /// descriptors, so setting one through a binding never touches the other.
    /// </summary>
    public static IPropertyInfo NewComponentRpfPathInfo() => CachedPropertyInfo284 ??= new ClrPropertyInfo("NewComponentRpfPath",target => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentRpfPath,(target, value) => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentRpfPath = (string)value!,typeof(string));
    public static IPropertyInfo NewComponentRpfInternalPathInfo() => CachedPropertyInfo285 ??= new ClrPropertyInfo("NewComponentRpfInternalPath",target => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentRpfInternalPath,(target, value) => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).NewComponentRpfInternalPath = (string)value!,typeof(string));
    /// <summary>
    /// ConfirmAddCustomComponentCommand is declared as IAsyncRelayCommand, unlike the IRelayCommand
    /// used for the browse command above. The type recorded here is the one binding consumers see
    /// for the property.
    /// </summary>
    public static IPropertyInfo ConfirmAddCustomComponentCommandInfo() => CachedPropertyInfo286 ??= new ClrPropertyInfo("ConfirmAddCustomComponentCommand",target => ((global::GTA5ModInstaller.ViewModels.CoreModsViewModel)target).ConfirmAddCustomComponentCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    /// <summary>
    /// From here on, every descriptor targets DashboardViewModel. Passing a CoreModsViewModel or
    /// any other object to these getters or setters throws InvalidCastException at the first cast.
    /// </summary>
    public static IPropertyInfo ShopHotlineInfo() => CachedPropertyInfo287 ??= new ClrPropertyInfo("ShopHotline",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ShopHotline,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ShopHotline = (string)value!,typeof(string));
    /// <summary>
    /// ShopName sits between ShopHotline and ShopSlogan, but the order of descriptors has no
    /// effect, because each method runs on its own and builds only its own entry.
    /// </summary>
    public static IPropertyInfo ShopNameInfo() => CachedPropertyInfo288 ??= new ClrPropertyInfo("ShopName",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ShopName,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ShopName = (string)value!,typeof(string));
    public static IPropertyInfo ShopSloganInfo() => CachedPropertyInfo289 ??= new ClrPropertyInfo("ShopSlogan",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ShopSlogan,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ShopSlogan = (string)value!,typeof(string));
    /// <summary>
    /// CurrentGame is declared with the model type GameInstallInfo, and its setter casts the
    /// incoming object to that type, so the value written must already be a GameInstallInfo.
    /// </summary>
    public static IPropertyInfo CurrentGameInfo() => CachedPropertyInfo290 ??= new ClrPropertyInfo("CurrentGame",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).CurrentGame,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).CurrentGame = (global::GTA5ModInstaller.Models.GameInstallInfo)value!,typeof(global::GTA5ModInstaller.Models.GameInstallInfo));
    /// <summary>
    /// Each accessor writes its own numbered cache field. If two methods shared a field number,
    /// whichever ran first would answer for both, because ??= never replaces a value that is not
    /// null.
    /// </summary>
    public static IPropertyInfo OpenGameDirectoryCommandInfo() => CachedPropertyInfo291 ??= new ClrPropertyInfo("OpenGameDirectoryCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).OpenGameDirectoryCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    public static IPropertyInfo OpenModsDirectoryCommandInfo() => CachedPropertyInfo292 ??= new ClrPropertyInfo("OpenModsDirectoryCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).OpenModsDirectoryCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    /// <summary>
    /// Only the descriptor is cached, not the command object. DiagnoseCrashCommand is read from the
    /// view model again each time a binding calls the getter.
    /// </summary>
    public static IPropertyInfo DiagnoseCrashCommandInfo() => CachedPropertyInfo293 ??= new ClrPropertyInfo("DiagnoseCrashCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DiagnoseCrashCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    public static IPropertyInfo KillGameProcessesCommandInfo() => CachedPropertyInfo294 ??= new ClrPropertyInfo("KillGameProcessesCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).KillGameProcessesCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    /// <summary>
    /// PassedChecksCount and TotalChecksCount are separate int descriptors that never read each
    /// other, so a display such as 3 of 5 needs both values bound on their own.
    /// </summary>
    public static IPropertyInfo PassedChecksCountInfo() => CachedPropertyInfo295 ??= new ClrPropertyInfo("PassedChecksCount",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).PassedChecksCount,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).PassedChecksCount = (int)value!,typeof(int));
    public static IPropertyInfo TotalChecksCountInfo() => CachedPropertyInfo296 ??= new ClrPropertyInfo("TotalChecksCount",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalChecksCount,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalChecksCount = (int)value!,typeof(int));
    /// <summary>
    /// The DoctorSafety title, status and description strings are written through separate setters,
    /// so updating one through a binding leaves the other two as they were.
    /// </summary>
    public static IPropertyInfo DoctorSafetyTitleInfo() => CachedPropertyInfo297 ??= new ClrPropertyInfo("DoctorSafetyTitle",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DoctorSafetyTitle,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DoctorSafetyTitle = (string)value!,typeof(string));
    public static IPropertyInfo DoctorSafetyStatusInfo() => CachedPropertyInfo298 ??= new ClrPropertyInfo("DoctorSafetyStatus",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DoctorSafetyStatus,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DoctorSafetyStatus = (string)value!,typeof(string));
    public static IPropertyInfo DoctorSafetyDescInfo() => CachedPropertyInfo299 ??= new ClrPropertyInfo("DoctorSafetyDesc",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DoctorSafetyDesc,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DoctorSafetyDesc = (string)value!,typeof(string));
    /// <summary>
    /// FreeDiskSpaceGb is unboxed as double. A boxed 12.5 is stored as 12.5, but a boxed int 12 or
    /// float 12.5f throws InvalidCastException, so the value must already be a double.
    /// </summary>
    public static IPropertyInfo FreeDiskSpaceGbInfo() => CachedPropertyInfo300 ??= new ClrPropertyInfo("FreeDiskSpaceGb",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).FreeDiskSpaceGb,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).FreeDiskSpaceGb = (double)value!,typeof(double));
    /// <summary>
    /// DriveLetter is held as a string rather than a char, so the setter accepts any string the
    /// binding sends, including null.
    /// </summary>
    public static IPropertyInfo DriveLetterInfo() => CachedPropertyInfo301 ??= new ClrPropertyInfo("DriveLetter",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DriveLetter,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).DriveLetter = (string)value!,typeof(string));
    /// <summary>
    /// The GtaProcess icon, title and badge background, border, text and foreground values are all
    /// plain strings. These descriptors do no parsing and pass each value through exactly as
    /// written.
    /// </summary>
    public static IPropertyInfo GtaProcessIconInfo() => CachedPropertyInfo302 ??= new ClrPropertyInfo("GtaProcessIcon",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessIcon,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessIcon = (string)value!,typeof(string));
    public static IPropertyInfo GtaProcessStatusTitleInfo() => CachedPropertyInfo303 ??= new ClrPropertyInfo("GtaProcessStatusTitle",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessStatusTitle,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessStatusTitle = (string)value!,typeof(string));
    public static IPropertyInfo GtaProcessBadgeBgInfo() => CachedPropertyInfo304 ??= new ClrPropertyInfo("GtaProcessBadgeBg",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeBg,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeBg = (string)value!,typeof(string));
    public static IPropertyInfo GtaProcessBadgeBorderInfo() => CachedPropertyInfo305 ??= new ClrPropertyInfo("GtaProcessBadgeBorder",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeBorder,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeBorder = (string)value!,typeof(string));
    public static IPropertyInfo GtaProcessBadgeTextInfo() => CachedPropertyInfo306 ??= new ClrPropertyInfo("GtaProcessBadgeText",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeText,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeText = (string)value!,typeof(string));
    public static IPropertyInfo GtaProcessBadgeFgInfo() => CachedPropertyInfo307 ??= new ClrPropertyInfo("GtaProcessBadgeFg",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeFg,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GtaProcessBadgeFg = (string)value!,typeof(string));
    /// <summary>
    /// Like every command descriptor here, ViewCrashHistoryCommand has no setter delegate, so a
    /// binding that tries to write the property has nothing to call.
    /// </summary>
    public static IPropertyInfo ViewCrashHistoryCommandInfo() => CachedPropertyInfo308 ??= new ClrPropertyInfo("ViewCrashHistoryCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ViewCrashHistoryCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    /// <summary>
    /// LastCrashTimeText is a string, not a date type, so the property holds ready-made text and
    /// the descriptor applies no formatting.
    /// </summary>
    public static IPropertyInfo LastCrashTimeTextInfo() => CachedPropertyInfo309 ??= new ClrPropertyInfo("LastCrashTimeText",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).LastCrashTimeText,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).LastCrashTimeText = (string)value!,typeof(string));
    public static IPropertyInfo LastCrashStatusTextInfo() => CachedPropertyInfo310 ??= new ClrPropertyInfo("LastCrashStatusText",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).LastCrashStatusText,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).LastCrashStatusText = (string)value!,typeof(string));
    /// <summary>
    /// The count properties from here through InstalledModsHistoryCount share the int unboxing
    /// rule, so each must receive a boxed int. A null or a boxed long throws instead of being
    /// turned into 0.
    /// </summary>
    public static IPropertyInfo TotalDlcPacksInfo() => CachedPropertyInfo311 ??= new ClrPropertyInfo("TotalDlcPacks",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalDlcPacks,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalDlcPacks = (int)value!,typeof(int));
    public static IPropertyInfo TotalVehiclesInstalledInfo() => CachedPropertyInfo312 ??= new ClrPropertyInfo("TotalVehiclesInstalled",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalVehiclesInstalled,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalVehiclesInstalled = (int)value!,typeof(int));
    public static IPropertyInfo AddonVehiclesCountInfo() => CachedPropertyInfo313 ??= new ClrPropertyInfo("AddonVehiclesCount",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).AddonVehiclesCount,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).AddonVehiclesCount = (int)value!,typeof(int));
    public static IPropertyInfo ReplaceVehiclesCountInfo() => CachedPropertyInfo314 ??= new ClrPropertyInfo("ReplaceVehiclesCount",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ReplaceVehiclesCount,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ReplaceVehiclesCount = (int)value!,typeof(int));
    public static IPropertyInfo TotalScriptsInstalledInfo() => CachedPropertyInfo315 ??= new ClrPropertyInfo("TotalScriptsInstalled",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalScriptsInstalled,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).TotalScriptsInstalled = (int)value!,typeof(int));
    public static IPropertyInfo ActivePatchesCountInfo() => CachedPropertyInfo316 ??= new ClrPropertyInfo("ActivePatchesCount",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ActivePatchesCount,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ActivePatchesCount = (int)value!,typeof(int));
    public static IPropertyInfo InstalledModsHistoryCountInfo() => CachedPropertyInfo317 ??= new ClrPropertyInfo("InstalledModsHistoryCount",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).InstalledModsHistoryCount,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).InstalledModsHistoryCount = (int)value!,typeof(int));
    /// <summary>
    /// GoToCoreModsCommand is typed IRelayCommand, while LaunchGameCommand below is
    /// IAsyncRelayCommand. The type in each descriptor follows its property, not a common base
    /// type.
    /// </summary>
    public static IPropertyInfo GoToCoreModsCommandInfo() => CachedPropertyInfo318 ??= new ClrPropertyInfo("GoToCoreModsCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).GoToCoreModsCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    /// <summary>
    /// The launch, select and reset commands come in two parallel sets, one for the game and one
    /// for LSPDFR, each with its own descriptor and cache field. Changing one set's entries leaves
    /// the other set untouched.
    /// </summary>
    public static IPropertyInfo LaunchGameCommandInfo() => CachedPropertyInfo319 ??= new ClrPropertyInfo("LaunchGameCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).LaunchGameCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    public static IPropertyInfo SelectLaunchExeCommandInfo() => CachedPropertyInfo320 ??= new ClrPropertyInfo("SelectLaunchExeCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).SelectLaunchExeCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    public static IPropertyInfo ResetLaunchExeCommandInfo() => CachedPropertyInfo321 ??= new ClrPropertyInfo("ResetLaunchExeCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ResetLaunchExeCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    public static IPropertyInfo LaunchLspdfrCommandInfo() => CachedPropertyInfo322 ??= new ClrPropertyInfo("LaunchLspdfrCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).LaunchLspdfrCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    public static IPropertyInfo SelectLspdfrExeCommandInfo() => CachedPropertyInfo323 ??= new ClrPropertyInfo("SelectLspdfrExeCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).SelectLspdfrExeCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    public static IPropertyInfo ResetLspdfrExeCommandInfo() => CachedPropertyInfo324 ??= new ClrPropertyInfo("ResetLspdfrExeCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ResetLspdfrExeCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
    /// <summary>
    /// ToggleModIsolationCommand is asynchronous. Each ModIsolation string property that follows is
    /// a separate descriptor, so each one a view binds is built and cached on its own first use.
    /// </summary>
    public static IPropertyInfo ToggleModIsolationCommandInfo() => CachedPropertyInfo325 ??= new ClrPropertyInfo("ToggleModIsolationCommand",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ToggleModIsolationCommand,(Action<object, object?>?)null,typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
    /// <summary>
    /// ModIsolationBgColor and the other ModIsolation colour values are recorded as typeof(string),
    /// so the binding engine treats them as text, not as a colour type.
    /// </summary>
    public static IPropertyInfo ModIsolationBgColorInfo() => CachedPropertyInfo326 ??= new ClrPropertyInfo("ModIsolationBgColor",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationBgColor,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationBgColor = (string)value!,typeof(string));
    public static IPropertyInfo ModIsolationBorderColorInfo() => CachedPropertyInfo327 ??= new ClrPropertyInfo("ModIsolationBorderColor",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationBorderColor,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationBorderColor = (string)value!,typeof(string));
    public static IPropertyInfo ModIsolationIconInfo() => CachedPropertyInfo328 ??= new ClrPropertyInfo("ModIsolationIcon",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationIcon,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationIcon = (string)value!,typeof(string));
    public static IPropertyInfo ModIsolationTitleInfo() => CachedPropertyInfo329 ??= new ClrPropertyInfo("ModIsolationTitle",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationTitle,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationTitle = (string)value!,typeof(string));
    public static IPropertyInfo ModIsolationAccentColorInfo() => CachedPropertyInfo330 ??= new ClrPropertyInfo("ModIsolationAccentColor",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationAccentColor,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationAccentColor = (string)value!,typeof(string));
    public static IPropertyInfo ModIsolationBadgeInfo() => CachedPropertyInfo331 ??= new ClrPropertyInfo("ModIsolationBadge",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationBadge,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationBadge = (string)value!,typeof(string));
    /// <summary>
    /// ModIsolationSubtitle is the last cached descriptor. The IsDiagnosing members below have a
    /// different shape and none of the methods above calls them.
    /// </summary>
    public static IPropertyInfo ModIsolationSubtitleInfo() => CachedPropertyInfo332 ??= new ClrPropertyInfo("ModIsolationSubtitle",target => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationSubtitle,(target, value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).ModIsolationSubtitle = (string)value!,typeof(string));
    /// <summary>
    /// Unlike the public accessors, this getter and the setter below are bare functions with no
    /// ClrPropertyInfo or cache field around them. Returning the bool as object boxes it on every
    /// read.
    /// </summary>
    private static object IsDiagnosingInfo(object target) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).IsDiagnosing;
    /// <summary>
    /// The setter unboxes with (bool)value!, so a null value throws NullReferenceException. A value
    /// that is not a bool, such as the string "true" or an int 1, throws InvalidCastException, so
    /// callers must pass a boxed bool.
    /// </summary>
    private static void WriteIsDiagnosing(object target, object? value) => ((global::GTA5ModInstaller.ViewModels.DashboardViewModel)target).IsDiagnosing = (bool)value!;
}
