// The save dialog takes the same OPENFILENAMEW structure as the open dialog.
global using NativeSaveDialogState = Bindings.NativeFileDialogState;
using System;
using System.Runtime.InteropServices;

namespace Bindings;

/// <summary>
/// The save-file dialog, with the same fields as FileDialogOpener: the common dialog on Windows,
/// Avalonia's storage provider elsewhere.
/// </summary>
public partial class FileDialogSaver
{
    public string Title { get => Name; set => Name = value; }
    public string Filter { get => Category; set => Category = value; }
    public string InitialFileName { get => Source; set => Source = value; }

    public void SetTitle(string title) => Name = title;
    public void SetFilter(string filter) => Category = filter;
    public void SetFileName(string fileName) => Source = fileName;
    public string GetFileName() => Source;

    public bool? ShowDialog() => Evaluate();

    public override bool? Evaluate()
    {
        if (OperatingSystem.IsWindows()) return ShowSaveFileDialog();
        var picked = StorageDialogs.Save(Name, Category, Source, IconPath);
        if (picked == null) return false;
        SetFileName(picked);
        return true;
    }

    /// <summary>The chosen path arrives through SetFileName; nothing more to record.</summary>
    public override bool? Evaluate(object parameter) => true;

    [DllImport("comdlg32.dll", EntryPoint = "GetSaveFileNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetSaveFileName(ref NativeSaveDialogState state);
}
