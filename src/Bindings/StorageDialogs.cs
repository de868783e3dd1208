/*
 * Shows Avalonia open and save file pickers through the main window's storage provider and hands
 * back local paths synchronously. Open and Save each pass Run an async picker delegate; Run moves
 * onto the UI thread, starts the delegate and pumps a nested dispatcher frame until it finishes.
 * Filters turns a pipe-separated filter string into picker file types. A cancelled or empty pick,
 * or no main window, gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace Bindings;

/// <summary>
/// The file dialogs where the Windows common dialogs are not available: Avalonia's storage
/// provider of the main window, waited for in a nested dispatcher frame so that the callers'
/// synchronous ShowDialog() keeps its shape.
/// </summary>
internal static class StorageDialogs
{
    /// <summary>
    /// Files without a local path are dropped by OfType; if none remain, Run turns the empty array
    /// into null.
    /// </summary>
    public static string[]? Open(string title, string filter, bool multiple, string? initialDirectory) =>
        Run(async provider => (await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = multiple,
            FileTypeFilter = Filters(filter),
            SuggestedStartLocation = string.IsNullOrEmpty(initialDirectory) ? null : await provider.TryGetFolderFromPathAsync(initialDirectory),
        })).Select(f => f.TryGetLocalPath()).OfType<string>().ToArray());

    public static string? Save(string title, string filter, string? fileName, string? defaultExtension) =>
        Run(async provider =>
        {
            var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                FileTypeChoices = Filters(filter),
                SuggestedFileName = fileName,
                DefaultExtension = defaultExtension,
            });
            // The single path is wrapped in an array to fit Run's signature, and Save then takes
            // its first element.
            return file?.TryGetLocalPath() is string path ? new[] { path } : Array.Empty<string>();
        })?.FirstOrDefault();

    /// <summary>"Text (*.txt)|*.txt|All (*.*)|*.*" → one file type per pair.</summary>
    private static List<FilePickerFileType>? Filters(string filter)
    {
        var parts = (filter ?? string.Empty).Split('|');
        var types = new List<FilePickerFileType>();
        // Example: "Text|*.txt;*.md|All" gives one type "Text" with patterns *.txt and *.md; the
        // unpaired trailing "All" is skipped.
        for (int i = 0; i + 1 < parts.Length; i += 2)
            types.Add(new FilePickerFileType(parts[i]) { Patterns = parts[i + 1].Split(';', StringSplitOptions.RemoveEmptyEntries) });
        return types.Count > 0 ? types : null;
    }

    private static string[]? Run(Func<IStorageProvider, Task<string[]>> pick)
    {
        // Off the UI thread, this re-enters synchronously on it, because the storage provider and
        // PushFrame need that thread.
        if (!Dispatcher.UIThread.CheckAccess())
            return Dispatcher.UIThread.Invoke(() => Run(pick));
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (window == null) return null;
        var task = pick(window.StorageProvider);
        var frame = new DispatcherFrame();
        // The continuation runs on the UI context and ends the nested frame, so PushFrame returns
        // only after the task completes and Result does not block.
        task.ContinueWith(_ => frame.Continue = false, TaskScheduler.FromCurrentSynchronizationContext());
        Dispatcher.UIThread.PushFrame(frame);
        return task.Result is { Length: > 0 } result ? result : null;
    }
}
