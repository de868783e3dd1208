/*
 * Shows the native save-file dialog from a marshalled state struct and a zeroed unmanaged buffer
 * holding Source as the suggested name. On acceptance the path goes to SetFileName and Evaluate.
 * The buffer is then freed and the dialog's result returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Notifications;

namespace Bindings;

public partial class FileDialogSaver : EntryBase
{
    // Explorer style, path must exist, prompt before overwriting
    private const int SaveDialogFlags = 0x00080802;

    public bool? ShowSaveFileDialog()
    {
        NativeSaveDialogState state = default(NativeSaveDialogState);
        state.StructSize = Marshal.SizeOf<NativeSaveDialogState>(state);
        state.Filter = EncodeArgument(Category);
        state.Title = Name;
        state.InitialDir = string.IsNullOrEmpty(Arguments) ? null : Arguments;
        state.DefExt = IconPath;
        state.Flags = SaveDialogFlags;

        // The buffer is a fixed 2048 characters, which is 4096 bytes, with no pinned-size option
        // as in the open dialog.
        int bufferChars = 2048;
        nint buffer = Marshal.AllocHGlobal(bufferChars * 2);
        bool accepted;
        for (int i = 0; i < bufferChars * 2; i++)
        {
            Marshal.WriteByte(buffer, i, 0);
        }

        if (!string.IsNullOrEmpty(Source))
        {
            byte[] initial = Encoding.Unicode.GetBytes(Source);
            // Capping the copy at 4094 bytes leaves the final two-byte character zero, so a long
            // Source is cut short but still terminated.
            Marshal.Copy(initial, 0, buffer, Math.Min(initial.Length, bufferChars * 2 - 2));
        }

        state.File = buffer;
        state.MaxFile = bufferChars;
        accepted = GetSaveFileName(ref state);
        if (accepted)
        {
            string path = Marshal.PtrToStringAuto(buffer) ?? string.Empty;
            SetFileName(path);
            Evaluate(new string[] { path });
        }

        Marshal.FreeHGlobal(buffer);
        return accepted;
    }
}
