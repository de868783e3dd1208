/*
 * Turns a dropped or browsed path into a loaded OIV manifest, then installs that manifest into the
 * selected game while reporting progress and logs. Package extensions go straight to
 * LoadPackageAsync. Other archives are extracted to a new temp folder and searched for packages: a
 * single package is loaded, and several are listed in Candidates for SelectCandidateAsync.
 * LoadPackageAsync sets CurrentManifest and HasLoadedPackage together, and ClearPackage resets
 * them. InstallAsync needs both a manifest and a selected game.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels;

/// <summary>
/// The OIV Installer tab: takes an .oiv/.oivs/.nexus package (or an archive holding packages),
/// shows its manifest, installs it into the selected game and logs each step.
/// </summary>
public partial class OivInstallerViewModel : BaseViewModel
{
    /// <summary>
    /// Compared against lowercased extensions, so ".OIV" matches too.
    /// </summary>
    private static readonly string[] PackageExtensions = { ".oiv", ".oivs", ".nexus" };

    private readonly IOivService _oivService;
    private readonly IGameLocator _gameLocator;
    private readonly ILogger _logger;

    [ObservableProperty] private OivManifest? _currentManifest;
    [ObservableProperty] private bool _hasLoadedPackage;
    [ObservableProperty] private double _installProgress;
    [ObservableProperty] private bool _createBackups = true;

    public ObservableCollection<string> InstallLogs { get; } = new();

    /// <summary>The packages found in a dropped archive, when it holds more than one.</summary>
    public ObservableCollection<OivCandidateItem> Candidates { get; } = new();

    public OivInstallerViewModel(IOivService oivService, IGameLocator gameLocator, ILogger logger)
    {
        _oivService = oivService;
        _gameLocator = gameLocator;
        _logger = logger;
    }

    public async Task ProcessIncomingOivFileOrArchiveAsync(string path)
    {
        IsBusy = true;
        Candidates.Clear();
        try
        {
            // A path that is neither a package nor a known archive falls through and is loaded as
            // a package.
            if (!PackageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()) && ArchiveExtractor.IsArchive(path))
            {
                // Ticks make each extraction folder new; for example, mods.zip gives oiv_mods_
                // followed by the tick count, under the temp folder.
                var folder = Path.Combine(Path.GetTempPath(), "oiv_" + Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.Ticks);
                await Task.Run(() => ArchiveExtractor.ExtractArchive(path, folder));
                var packages = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Where(f => PackageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList();
                // Only a single package is loaded directly. None or several leave the manifest
                // untouched and list candidates instead; two packages, for example, give a "found
                // 2" status.
                if (packages.Count != 1)
                {
                    foreach (var package in packages)
                    {
                        var size = new FileInfo(package).Length;
                        Candidates.Add(new OivCandidateItem { FileName = Path.GetFileName(package), RelativePath = Path.GetRelativePath(folder, package), FullPath = package, FileSizeBytes = size, FileSizeDisplay = $"{size / (1024.0 * 1024.0):0.0} MB" });
                    }
                    StatusMessage = packages.Count == 0 ? "Không tìm thấy gói .oiv trong file nén." : $"Tìm thấy {packages.Count} gói, hãy chọn một gói.";
                    return;
                }
                path = packages[0];
            }
            await LoadPackageAsync(path);
        }
        catch (Exception ex)
        {
            // Any failure, whether in extraction or manifest reading, ends as the status text and
            // a log entry rather than as an exception to the caller.
            StatusMessage = ex.Message;
            _logger.LogError("Không nạp được gói OIV: " + ex.Message, ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SelectCandidateAsync(OivCandidateItem candidate)
    {
        if (candidate == null) return;
        // Candidates are cleared first, so the choice list closes before loading starts.
        Candidates.Clear();
        IsBusy = true;
        try { await LoadPackageAsync(candidate.FullPath); }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void BrowsePackage()
    {
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn gói mod OIV");
        dialog.SetFilter("Gói OIV (*.oiv;*.oivs;*.nexus;*.zip;*.rar;*.7z)|*.oiv;*.oivs;*.nexus;*.zip;*.rar;*.7z|Tất cả file (*.*)|*.*");
        // The call is not awaited. ProcessIncomingOivFileOrArchiveAsync catches its own errors and
        // manages IsBusy itself.
        if (dialog.ShowDialog().GetValueOrDefault())
            _ = ProcessIncomingOivFileOrArchiveAsync(dialog.GetFileName());
    }

    [RelayCommand]
    private async Task InstallAsync()
    {
        var game = _gameLocator.SelectedInstall;
        if (CurrentManifest == null || game == null) return;
        IsBusy = true;
        InstallLogs.Clear();
        try
        {
            // Progress<T> runs this callback on the synchronization context it was created on, so
            // log and progress updates come back there.
            var progress = new Progress<OivProgressReport>(report =>
            {
                InstallProgress = report.Percentage;
                // DetailLog takes priority over CurrentStep. A report with neither only moves the
                // progress value.
                if (!string.IsNullOrEmpty(report.DetailLog)) InstallLogs.Add(report.DetailLog);
                else if (!string.IsNullOrEmpty(report.CurrentStep)) InstallLogs.Add(report.CurrentStep);
            });
            // Null is passed as the selection argument. The returned flag picks the status text
            // that is also logged.
            bool ok = await _oivService.InstallOivSelectionAsync(game, CurrentManifest, null, CreateBackups, progress);
            StatusMessage = ok ? $"Đã cài đặt gói '{CurrentManifest.Name}'." : $"Cài đặt gói '{CurrentManifest.Name}' thất bại.";
            InstallLogs.Add(StatusMessage);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ClearPackage()
    {
        CurrentManifest = null;
        HasLoadedPackage = false;
        InstallProgress = 0;
        InstallLogs.Clear();
        Candidates.Clear();
        StatusMessage = string.Empty;
    }

    private async Task LoadPackageAsync(string path)
    {
        var manifest = await _oivService.LoadOivManifestAsync(path);
        CurrentManifest = manifest;
        // A null manifest still replaces the previous one and clears HasLoadedPackage.
        HasLoadedPackage = manifest != null;
        StatusMessage = manifest != null ? $"Đã nạp gói '{manifest.Name}'." : $"Không đọc được gói '{Path.GetFileName(path)}'.";
    }
}
