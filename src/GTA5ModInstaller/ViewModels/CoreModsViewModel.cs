/*
 * Lists the core mods for the game that _gameLocator currently has selected and sends every change
 * through ICoreModService. Loading, installing and removing each read SelectedInstall afresh and
 * return early when it is null. After installs or removals, RefreshAsync has the service recompute
 * installed flags over the whole list and then saves it. The add-component modal collects a name,
 * a destination and files in its own fields and _newComponentFiles. Confirming creates the mod
 * through the service, appends it and saves the library.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using Bindings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.ViewModels;

/// <summary>
/// The Core Mods tab: the library of core components (built-ins and the user's own), their
/// install state in the selected game, installing and removing them, and adding a component.
/// </summary>
public partial class CoreModsViewModel : BaseViewModel
{
    private readonly ICoreModService _coreModService;
    private readonly IGameLocator _gameLocator;
    private readonly ILogger _logger;

    public ObservableCollection<CoreModItem> CoreMods { get; } = new();

    [ObservableProperty] private bool _isAddComponentModalOpen;
    [ObservableProperty] private string _newComponentName = string.Empty;
    [ObservableProperty] private string _newComponentDescription = string.Empty;
    /// <summary>Index into ModDestinationType: game root, scripts, a custom folder, inside an archive.</summary>
    [ObservableProperty] private int _newComponentDestTypeIndex;
    [ObservableProperty] private string _newComponentCustomFolder = string.Empty;
    [ObservableProperty] private string _newComponentRpfPath = string.Empty;
    [ObservableProperty] private string _newComponentRpfInternalPath = string.Empty;
    [ObservableProperty] private int _newComponentFileCount;

    /// <summary>
    /// Accumulates paths across several browse dialogs until the modal is reopened.
    /// NewComponentFileCount mirrors its count for the view.
    /// </summary>
    private readonly List<string> _newComponentFiles = new();

    public CoreModsViewModel(ICoreModService coreModService, IGameLocator gameLocator, ILogger logger)
    {
        _coreModService = coreModService;
        _gameLocator = gameLocator;
        _logger = logger;
    }

    public async Task InitializeAsync()
    {
        var game = _gameLocator.SelectedInstall;
        if (game == null) return;
        var mods = await _coreModService.LoadCoreModsAsync(game);
        // The list is cleared only after loading completes, so a failed load leaves the previous
        // list on screen.
        CoreMods.Clear();
        foreach (var mod in mods) CoreMods.Add(mod);
    }

    [RelayCommand]
    private async Task InstallSelectedAsync()
    {
        var game = _gameLocator.SelectedInstall;
        var selected = CoreMods.Where(m => m.IsSelected).ToList();
        if (game == null || selected.Count == 0) return;
        IsBusy = true;
        try
        {
            // Installs run one after another in list order, each awaited. The finally clears
            // IsBusy even if one install throws.
            foreach (var mod in selected)
                await _coreModService.InstallCoreModAsync(game, mod);
            await RefreshAsync(game);
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task InstallPackageAsync()
    {
        var game = _gameLocator.SelectedInstall;
        if (game == null) return;
        IsBusy = true;
        try
        {
            // Sends every mod in the library, whether selected or not.
            await _coreModService.InstallCoreModsAsync(game, CoreMods.ToList());
            await RefreshAsync(game);
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task RemoveFromGameAsync(CoreModItem mod)
    {
        var game = _gameLocator.SelectedInstall;
        if (game == null || mod == null) return;
        await _coreModService.UninstallCoreModAsync(game, mod);
        await RefreshAsync(game);
    }

    [RelayCommand]
    private async Task DeleteFromLibraryAsync(CoreModItem mod)
    {
        var game = _gameLocator.SelectedInstall;
        // Built-in components are never deleted. The library changes only when the service reports
        // success.
        if (game == null || mod == null || mod.IsBuiltIn) return;
        if (await _coreModService.DeleteCoreModAsync(mod, game))
        {
            CoreMods.Remove(mod);
            await _coreModService.SaveCoreModsAsync(CoreMods.ToList());
        }
    }

    [RelayCommand]
    private void OpenAddComponentModal()
    {
        NewComponentName = NewComponentDescription = NewComponentCustomFolder = NewComponentRpfPath = NewComponentRpfInternalPath = string.Empty;
        NewComponentDestTypeIndex = 0;
        _newComponentFiles.Clear();
        NewComponentFileCount = 0;
        IsAddComponentModalOpen = true;
    }

    [RelayCommand]
    private void CloseAddComponentModal() => IsAddComponentModalOpen = false;

    [RelayCommand]
    private void BrowseNewComponentFiles()
    {
        var dialog = new FileDialogOpener();
        dialog.SetTitle("Chọn file cho thành phần mới");
        dialog.SetFilter("Tất cả file (*.*)|*.*");
        dialog.SetMultiselect(true);
        if (dialog.ShowDialog().GetValueOrDefault())
        {
            // Except drops paths already held and repeats within the pick. With a and b held,
            // picking b and c adds only c, giving a count of 3.
            _newComponentFiles.AddRange(dialog.GetFileNames().Except(_newComponentFiles));
            NewComponentFileCount = _newComponentFiles.Count;
        }
    }

    [RelayCommand]
    private async Task ConfirmAddCustomComponentAsync()
    {
        if (string.IsNullOrWhiteSpace(NewComponentName) || _newComponentFiles.Count == 0) return;
        // Clamp maps out-of-range indices to the ends: 5 becomes 3 (InsideRpf) and -1 becomes 0
        // (GameRoot).
        var destination = (ModDestinationType)Math.Clamp(NewComponentDestTypeIndex, 0, 3);
        // A scripts destination always uses the "scripts" folder and ignores the custom folder
        // text. The files are passed as a copy of the list.
        var mod = await _coreModService.AddCoreModAsync(NewComponentName.Trim(), NewComponentDescription, "Custom", destination,
            destination == ModDestinationType.ScriptsFolder ? "scripts" : NewComponentCustomFolder, NewComponentRpfPath, NewComponentRpfInternalPath, _newComponentFiles.ToList());
        CoreMods.Add(mod);
        await _coreModService.SaveCoreModsAsync(CoreMods.ToList());
        IsAddComponentModalOpen = false;
    }

    private async Task RefreshAsync(GameInstallInfo game)
    {
        // The service gets a copy of the list holding the same items, and then the whole library
        // is saved.
        _coreModService.RefreshInstalledFlags(game, CoreMods.ToList());
        await _coreModService.SaveCoreModsAsync(CoreMods.ToList());
    }
}
