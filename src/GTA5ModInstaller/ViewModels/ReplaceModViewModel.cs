/*
 * Keeps a list of download entries that is loaded from download_library.json once and rewritten
 * whole after each change. Adding and editing share one modal whose fields are copied into the
 * entry only on save. Downloads go through IPackageDownloader into the Downloads folder beside the
 * program, with percent progress written to the entry. MarkDownloaded fills the same file fields
 * whether the file came from a download or from AttachFile. Installing hands the file path to
 * RequestInstallModAction and does nothing until a caller sets that action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels;

/// <summary>
/// The Replace Mod tab: the user's download library of mods (link, category, note), kept in a JSON
/// file beside the program; each mod can be downloaded, given a local file, edited, deleted, and
/// handed to the installer through RequestInstallModAction.
/// </summary>
public partial class ReplaceModViewModel : BaseViewModel
{
    private readonly IPackageDownloader _downloader;
    private readonly ILogger _logger;
    private readonly string _libraryFile = Path.Combine(AppContext.BaseDirectory, "download_library.json");
    private readonly string _downloadFolder = Path.Combine(AppContext.BaseDirectory, "Downloads");
    /// <summary>
    /// Set before reading, so a failed load is not retried.
    /// </summary>
    private bool _loaded;

    public ObservableCollection<DownloadModItem> Mods { get; } = new();

    public List<string> Categories { get; } = new() { "Xe Cộ", "Nhân Vật", "Bản Đồ", "Script", "Đồ Họa", "Khác" };

    /// <summary>Set by MainViewModel: takes a downloaded file to the tab that installs it.</summary>
    public Func<string, Task>? RequestInstallModAction { get; set; }

    [ObservableProperty] private bool _isEditModalOpen;
    [ObservableProperty] private DownloadModItem? _editingMod;
    [ObservableProperty] private string _editName = string.Empty;
    [ObservableProperty] private string _editUrl = string.Empty;
    [ObservableProperty] private string _editCategory = "Xe Cộ";
    [ObservableProperty] private string _editNote = string.Empty;

    public ReplaceModViewModel(IPackageDownloader downloader, ILogger logger)
    {
        _downloader = downloader;
        _logger = logger;
    }

    public Task InitializeAsync()
    {
        if (_loaded) return Task.CompletedTask;
        _loaded = true;
        try
        {
            // A missing file leaves the list empty. A read or parse error is logged as a warning
            // and the list stays as it was.
            if (File.Exists(_libraryFile))
                foreach (var mod in JsonSerializer.Deserialize<List<DownloadModItem>>(File.ReadAllText(_libraryFile)) ?? new())
                    Mods.Add(mod);
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Không đọc được thư viện tải về: " + ex.Message);
        }
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void OpenAddModal() => OpenEditModal(null);

    public void OpenEditModal(DownloadModItem? mod)
    {
        EditingMod = mod;
        EditName = mod?.Name ?? string.Empty;
        EditUrl = mod?.DownloadUrl ?? string.Empty;
        // A new entry defaults to the first category.
        EditCategory = mod?.Category ?? Categories[0];
        EditNote = mod?.Note ?? string.Empty;
        IsEditModalOpen = true;
    }

    [RelayCommand]
    private void CloseEditModal() => IsEditModalOpen = false;

    [RelayCommand]
    private void SaveEdit()
    {
        // A blank name does nothing and leaves the modal open.
        if (string.IsNullOrWhiteSpace(EditName)) return;
        // Editing changes the existing item itself. Only a new item is inserted, and it goes at
        // the top.
        var mod = EditingMod ?? new DownloadModItem();
        mod.Name = EditName.Trim();
        mod.DownloadUrl = EditUrl.Trim();
        mod.Category = EditCategory;
        mod.Note = EditNote;
        if (EditingMod == null) Mods.Insert(0, mod);
        IsEditModalOpen = false;
        Save();
    }

    /// <summary>Takes a file already on disk as the mod's download.</summary>
    public void AttachFile(DownloadModItem mod)
    {
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn file mod đã tải");
        dialog.SetFilter("Gói mod (*.zip;*.rar;*.7z;*.oiv;*.rpf)|*.zip;*.rar;*.7z;*.oiv;*.rpf|Tất cả file (*.*)|*.*");
        if (dialog.ShowDialog().GetValueOrDefault())
        {
            MarkDownloaded(mod, dialog.GetFileName());
            Save();
        }
    }

    public void DeleteMod(DownloadModItem mod)
    {
        Mods.Remove(mod);
        Save();
    }

    [RelayCommand]
    private async Task DownloadAsync(DownloadModItem mod)
    {
        // Skipped while already downloading or when there is no URL, so a second click does not
        // start another download of the same entry.
        if (mod == null || mod.IsDownloading || string.IsNullOrWhiteSpace(mod.DownloadUrl)) return;
        mod.IsDownloading = true;
        mod.Status = "Đang Tải";
        try
        {
            var progress = new Progress<DownloadProgress>(p => mod.ProgressPercentage = p.Percent);
            var result = await _downloader.DownloadPackageAsync(mod.DownloadUrl, _downloadFolder, mod.Name, progress);
            // Success also needs an output path. Otherwise the entry is marked as failed, and the
            // log adds the page URL when the downloader asks for user action.
            if (result.Success && result.OutputPath != null)
            {
                MarkDownloaded(mod, result.OutputPath);
                _logger.LogSuccess("Đã tải về: " + result.OutputPath);
            }
            else
            {
                mod.Status = "Lỗi Tải";
                _logger.LogWarning("Tải về thất bại: " + result.Error + (result.NeedsUserIntervention ? " " + result.PageUrl : string.Empty));
            }
        }
        finally
        {
            // Runs even if the downloader throws, so the flag is cleared and the library is saved.
            mod.IsDownloading = false;
            Save();
        }
    }

    [RelayCommand]
    private async Task InstallAsync(DownloadModItem mod)
    {
        // Needs the file still on disk and an installer action set; otherwise nothing happens.
        if (mod?.FileExistsOnDisk == true && RequestInstallModAction != null)
            await RequestInstallModAction(mod.DownloadedFilePath);
    }

    private static void MarkDownloaded(DownloadModItem mod, string path)
    {
        mod.DownloadedFilePath = path;
        // FileInfo.Length throws if the path no longer exists. A 5,242,880-byte file shows "5.0
        // MB".
        mod.FileSizeBytes = new FileInfo(path).Length;
        mod.FileSizeDisplay = $"{mod.FileSizeBytes / (1024.0 * 1024.0):0.0} MB";
        mod.ProgressPercentage = 100;
        mod.IsDownloaded = true;
        mod.Status = "Đã Tải";
    }

    private void Save()
    {
        try
        {
            // The whole list is rewritten as indented JSON. Write errors are only logged, so the
            // list in memory can differ from the file.
            File.WriteAllText(_libraryFile, JsonSerializer.Serialize(Mods.ToList(), new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Không lưu được thư viện tải về: " + ex.Message);
        }
    }
}
