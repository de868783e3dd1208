using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace GTA5ModInstaller.Models;

/// <summary>
/// A staged or installed ped (player model) mod: loose model files or a standalone DLC pack.
/// </summary>
public partial class PedModItem : ObservableObject
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _sourcePath = string.Empty;

    [ObservableProperty]
    private List<string> _filePaths = new();

    [ObservableProperty]
    private string _formattedSize = "0 MB";

    [ObservableProperty]
    private bool _isFemale;

    [ObservableProperty]
    private bool _isValid = true;

    [ObservableProperty]
    private bool _isStandaloneDlc;

    [ObservableProperty]
    private string _dlcRpfPath = string.Empty;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>The gender decides which player slot the ped is registered under.</summary>
    [RelayCommand]
    private void ToggleGender() => IsFemale = !IsFemale;
}
