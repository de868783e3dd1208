/*
 * Lets the user pick script or plugin files, stage one, install it into the detected game's
 * "scripts" folder and remove installed ones again. The picker hands the chosen paths to
 * ProcessScriptDropAsync without awaiting it. Install copies either the staged archive or the
 * loose file, logs the result, adds a history entry and then clears the staged script. Uninstall
 * turns a history item's stored path into a full path under the same folder and clears it once the
 * service reports success. IsInstallingScript stays true while either operation runs, and the
 * fields below hold preview, scan, install and staging state for the other mod categories.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;
using GTA5ModInstaller.Avalonia.Preview.ViewModels;
using GTA5ModInstaller.Helpers;
using Bindings;

namespace GTA5ModInstaller.ViewModels;

#nullable enable

public partial class AddonManagerViewModel : BaseViewModel
{
    [RelayCommand]
    public void BrowseScriptFiles()
    {
        // Multiselect allows several files in one pick, and the filter's last entry lets the user
        // choose any file type.
        var dialog = new FileDialogOpener
        {
            Title = "Chọn tệp Script / Plugin (.dll, .asi, .cs, .xml, .zip, .rar, .7z)",
            Filter = "Tệp Script & Plugin (*.dll;*.asi;*.cs;*.xml;*.zip;*.rar;*.7z)|*.dll;*.asi;*.cs;*.xml;*.zip;*.rar;*.7z|Tất cả tệp (*.*)|*.*",
            Multiselect = true
        };

        // ShowDialog returns a nullable bool, and GetValueOrDefault turns null into false, so
        // processing starts only when the dialog returns true.
        if (dialog.ShowDialog().GetValueOrDefault())
        {
            // The task is discarded, so the command returns at once and this method never observes
            // an exception from the drop handler.
            _ = ProcessScriptDropAsync(dialog.FileNames);
        }
    }

    [RelayCommand]
    public void CancelStagedScript()
    {
        // Both values are reset together because the install command checks HasStagedScript and
        // StagedScript before doing anything.
        StagedScript = null;
        HasStagedScript = false;
    }

    [RelayCommand]
    public async Task InstallStagedScriptAsync()
    {
        // IsInstallingScript blocks a second install while one is still running, for example after
        // a double click.
        if (!HasStagedScript || StagedScript == null || IsInstallingScript) return;

        var gameInfo = _gameDetectionService.DetectGTA5();
        if (gameInfo == null)
        {
            _logger.Log("Lỗi: Không tìm thấy thư mục game GTA V!", LogLevel.Error);
            return;
        }

        var scriptsDir = Path.Combine(gameInfo.GamePath, "scripts");
        // The folder is created if it is missing, so the script service always receives an
        // existing target directory.
        if (!Directory.Exists(scriptsDir)) Directory.CreateDirectory(scriptsDir);

        IsInstallingScript = true;
        try
        {
            // If the staged script has an archive path, that path is used and the source file path
            // is ignored.
            if (!string.IsNullOrEmpty(StagedScript.FullArchivePath))
            {
                await _scriptService.InstallScriptArchiveAsync(StagedScript.FullArchivePath, scriptsDir);
            }
            else if (!string.IsNullOrEmpty(StagedScript.SourceFilePath))
            {
                await _scriptService.InstallLooseScriptAsync(StagedScript.SourceFilePath, scriptsDir);
            }

            _logger.Log($"Đã cài đặt script '{StagedScript.Name}' thành công vào Kho Script.", LogLevel.Success);
            // The ?? operator falls back only on null, so an empty archive path would still be
            // used as the history id.
            var pid = StagedScript.FullArchivePath ?? StagedScript.SourceFilePath ?? StagedScript.Name;
            HistoryService.Add("Script", StagedScript.Name, "Kho Mod", pid);

            // Staging is cleared only after the install succeeds; if an exception is thrown, the
            // script stays staged so the user can try again.
            StagedScript = null;
            HasStagedScript = false;
        }
        catch (Exception ex)
        {
            _logger.Log($"Lỗi cài đặt Script: {ex.Message}", LogLevel.Error);
        }
        finally
        {
            IsInstallingScript = false;
        }
    }

    [RelayCommand]
    public async Task UninstallScriptItemAsync(ModHistoryItem item)
    {
        // PreviewImage holds the installed file's path here, and an item without one is skipped.
        if (string.IsNullOrEmpty(item.PreviewImage)) return;

        var gameInfo = _gameDetectionService.DetectGTA5();
        if (gameInfo == null)
        {
            _logger.Log("Lỗi: Không tìm thấy thư mục game GTA V!", LogLevel.Error);
            return;
        }

        var scriptsDir = Path.Combine(gameInfo.GamePath, "scripts");
        // Chuyển đổi từ PreviewImage legacy thành đường dẫn tuyệt đối nếu cần
        var absolutePath = item.PreviewImage;
        // A relative value such as "Foo.dll" becomes <game>/scripts/Foo.dll, while a rooted path
        // is used as it is.
        if (!Path.IsPathRooted(absolutePath))
        {
            absolutePath = Path.Combine(scriptsDir, absolutePath);
        }

        IsInstallingScript = true;
        try
        {
            var success = await _scriptService.UninstallScriptAsync(absolutePath);
            if (success)
            {
                _logger.Log($"Đã gỡ cài đặt script/plugin: {item.Name}", LogLevel.Success);
                // Clearing the path means the early return at the top skips this item on any later
                // uninstall, and Save writes that change to disk.
                item.PreviewImage = null;
                HistoryService.Save();
            }
            else
            {
                // When the service reports failure, the item's path and the history file are both
                // left unchanged.
                _logger.Log($"Không thể xóa tệp vật lý của: {item.Name}. Tệp vật lý có thể không tồn tại.", LogLevel.Warning);
            }
        }
        catch (Exception ex)
        {
            _logger.Log($"Lỗi gỡ cài đặt Script: {ex.Message}", LogLevel.Error);
        }
        finally
        {
            IsInstallingScript = false;
        }
    }

    [RelayCommand]
    public void OpenScriptsFolder()
    {
        var gameInfo = _gameDetectionService.DetectGTA5();
        if (gameInfo == null) return;

        var scriptsDir = Path.Combine(gameInfo.GamePath, "scripts");
        if (!Directory.Exists(scriptsDir))
        {
            Directory.CreateDirectory(scriptsDir);
        }

        try
        {
            // With UseShellExecute set to true, the operating system opens the folder with its
            // default handler instead of trying to start it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = scriptsDir,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.Log($"Không thể mở thư mục scripts: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Each field marked ObservableProperty gets a generated public property that raises change
    /// notifications for bindings.
    /// </summary>
    [ObservableProperty]
    private ModelPreview _preview = new();

    [ObservableProperty]
    private ModelPreview _pedPreview = new();

    [ObservableProperty]
    private ModelPreview _weaponPreview = new();

    [ObservableProperty]
    private string _currentSubView = "Menu";

    /// <summary>
    /// The selected tab starts at index 0.
    /// </summary>
    [ObservableProperty]
    private int _selectedTabIndex = 0;

    [ObservableProperty]
    private bool _isScanning;

    [ObservableProperty]
    private string _scanningStatus = "Đang quét dữ liệu...";

    [ObservableProperty]
    private bool _isScanningAddon;

    [ObservableProperty]
    private bool _isScanningReplace;

    [ObservableProperty]
    private bool _isScanningPed;

    [ObservableProperty]
    private bool _isScanningAddonMap;
    [ObservableProperty]
    private bool _isScanningMenyooMap;
    [ObservableProperty]
    private bool _isScanningYmapMap;

    [ObservableProperty]
    private bool _isInstallingAddon;

    [ObservableProperty]
    private bool _isInstallingReplace;

    [ObservableProperty]
    private bool _isInstallingPed;

    [ObservableProperty]
    private bool _isInstallingAddonMap;
    [ObservableProperty]
    private bool _isInstallingMenyooMap;
    [ObservableProperty]
    private bool _isInstallingYmapMap;

    /// <summary>
    /// Each mod category follows the same pattern: a single staged item, a collection for batch
    /// staging, a flag saying something is staged, a flag for multiple items and a flag for the
    /// batch modal.
    /// </summary>
    [ObservableProperty]
    private VehicleModItem? _stagedAddon;

    [ObservableProperty]
    private ObservableCollection<VehicleModItem> _stagedAddons = new();

    [ObservableProperty]
    private bool _hasStagedAddon;

    [ObservableProperty]
    private bool _isMultipleStagedAddons;

    [ObservableProperty]
    private bool _isBatchAddonModalOpen;

    [ObservableProperty]
    private VehicleModItem? _stagedReplace;

    [ObservableProperty]
    private ObservableCollection<VehicleModItem> _stagedReplaces = new();

    [ObservableProperty]
    private bool _hasStagedReplace;

    [ObservableProperty]
    private bool _isMultipleStagedReplaces;

    [ObservableProperty]
    private bool _isBatchReplaceModalOpen;

    [ObservableProperty]
    private PedModItem? _stagedPed;

    [ObservableProperty]
    private ObservableCollection<PedModItem> _stagedPeds = new();

    [ObservableProperty]
    private bool _hasStagedPed;

    [ObservableProperty]
    private bool _isMultipleStagedPeds;

    [ObservableProperty]
    private bool _isBatchPedModalOpen;

    [ObservableProperty]
    private MapModItem? _stagedAddonMap;

    [ObservableProperty]
    private ObservableCollection<MapModItem> _stagedAddonMaps = new();

    [ObservableProperty]
    private bool _hasStagedAddonMap;

    [ObservableProperty]
    private bool _isMultipleStagedAddonMaps;

    [ObservableProperty]
    private bool _isBatchAddonMapModalOpen;
    [ObservableProperty]
    private MapModItem? _stagedMenyooMap;
    [ObservableProperty]
    private ObservableCollection<MapModItem> _stagedMenyooMaps = new();
}
