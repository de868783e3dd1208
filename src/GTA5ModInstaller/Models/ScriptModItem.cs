/*
 * Holds one script or plugin mod as observable properties, so changes to its name, paths, file
 * lists or status notify bound views. ScriptFileDetail rows describe where each single file goes.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GTA5ModInstaller.Models;

/// <summary>
/// A staged or installed script/plugin mod; DetailedFiles holds the destination of each file.
/// </summary>
public partial class ScriptModItem : ObservableObject
{
    /// <summary>
    /// Each instance gets a fresh 32-hex-digit GUID without hyphens, unless a setter replaces it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _scriptType = string.Empty;

    [ObservableProperty]
    private string _categoryBadge = string.Empty;

    [ObservableProperty]
    private string _targetSubfolder = string.Empty;

    [ObservableProperty]
    private string _sourcePath = string.Empty;

    [ObservableProperty]
    private string _destinationPath = string.Empty;

    [ObservableProperty]
    private List<string> _filePaths = new();

    [ObservableProperty]
    private List<ScriptFileDetail> _detailedFiles = new();

    [ObservableProperty]
    private string _formattedSize = "0 MB";

    [ObservableProperty]
    private DateTime _installedDate = DateTime.Now;

    [ObservableProperty]
    private bool _isValid = true;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Computed on each read. A null list shows 0, and three paths show "3 file".
    /// </summary>
    public string FileCountDisplay => $"{FilePaths?.Count ?? 0} file";
}

/// <summary>
/// One row per file: its name, its path relative to the source, its destination folder and a
/// display size.
/// </summary>
public class ScriptFileDetail
{
    public string FileName { get; set; } = string.Empty;
    public string RelativePath { get; set; } = string.Empty;
    public string DestinationFolder { get; set; } = string.Empty;
    public string SizeDisplay { get; set; } = string.Empty;
}
