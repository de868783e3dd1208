using System;
using System.Runtime.InteropServices;

namespace Bindings;

/// <summary>
/// The open-file dialog: Title is Name, the filter Category, the start folder Arguments, the
/// default extension IconPath, multi-select IsPinned and the file name Source (EntryBase). On
/// Windows it is the common dialog; elsewhere Avalonia's storage provider.
/// </summary>
public partial class FileDialogOpener
{
    private string[] _fileNames = Array.Empty<string>();

    public string Title { get => Name; set => Name = value; }
    public string Filter { get => Category; set => Category = value; }
    public bool Multiselect { get => IsPinned; set => IsPinned = value; }
    public string InitialDirectory { get => Arguments; set => Arguments = value; }
    /// <summary>Only existing files are returned (the common dialog always requires it).</summary>
    public bool CheckFileExists { get; set; } = true;

    public void SetTitle(string title) => Name = title;
    public void SetFilter(string filter) => Category = filter;
    public void SetMultiselect(bool multiselect) => IsPinned = multiselect;
    public void SetInitialDirectory(string directory) => Arguments = directory;
    public void SetFileName(string fileName) => Source = fileName;
    public string GetFileName() => Source;
    public string[] GetFileNames() => _fileNames;

    public bool? ShowDialog() => Evaluate();

    public override bool? Evaluate()
    {
        if (OperatingSystem.IsWindows()) return ShowOpenFileDialog();
        var picked = StorageDialogs.Open(Name, Category, IsPinned, Arguments);
        if (picked != null && CheckFileExists) picked = Array.FindAll(picked, System.IO.File.Exists);
        if (picked == null || picked.Length == 0) return false;
        SetFileName(picked[0]);
        return Evaluate(picked);
    }

    /// <summary>Receives the chosen paths.</summary>
    public override bool? Evaluate(object parameter)
    {
        if (parameter is string[] files) _fileNames = files;
        return true;
    }

    [DllImport("comdlg32.dll", EntryPoint = "GetOpenFileNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetOpenFileName(ref NativeFileDialogState state);
}

/// <summary>The Win32 OPENFILENAMEW structure.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NativeFileDialogState
{
    public int StructSize;
    public nint Owner;
    public nint Instance;
    public string? Filter;
    public nint CustomFilter;
    public int MaxCustomFilter;
    public int FilterIndex;
    public nint File;
    public int MaxFile;
    public nint FileTitle;
    public int MaxFileTitle;
    public string? InitialDir;
    public string? Title;
    public int Flags;
    public short FileOffset;
    public short FileExtension;
    public string? DefExt;
    public nint CustomData;
    public nint Hook;
    public nint TemplateName;
    public nint Reserved;
    public int ReservedFlags;
    public int FlagsEx;
}
