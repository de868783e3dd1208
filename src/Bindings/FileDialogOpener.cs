/*
 * Shows the native open-file dialog from a marshalled state struct and a zeroed unmanaged buffer
 * seeded with Source. On acceptance the path is read back, stored with SetFileName and passed to
 * Evaluate. The buffer is then freed and the result returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Notifications;

namespace Bindings;

public partial class FileDialogOpener : EntryBase
{
    // Explorer style, file must exist, path must exist
    private const int OpenDialogFlags = 0x00081800;

    public bool? ShowOpenFileDialog()
    {
        NativeFileDialogState state = default(NativeFileDialogState);
        state.StructSize = Marshal.SizeOf<NativeFileDialogState>(state);
        state.Filter = EncodeArgument(Category);
        state.Title = Name;
        state.InitialDir = string.IsNullOrEmpty(Arguments) ? null : Arguments;
        state.DefExt = IconPath;
        state.Flags = OpenDialogFlags;

        // IsPinned picks 65536 characters instead of 2048. MaxFile counts characters, so the
        // allocation doubles it for two-byte UTF-16 units: 2048 characters take 4096 bytes.
        int bufferChars = IsPinned ? 65536 : 2048;
        nint buffer = Marshal.AllocHGlobal(bufferChars * 2);
        bool accepted;
        for (int i = 0; i < bufferChars * 2; i++)
        {
            Marshal.WriteByte(buffer, i, 0);
        }

        if (!string.IsNullOrEmpty(Source))
        {
            byte[] initial = Encoding.Unicode.GetBytes(Source);
            // The copy stops two bytes short of the end, for example at most 4094 of 4096 bytes,
            // so the last character stays zero and the seed text stays terminated.
            Marshal.Copy(initial, 0, buffer, Math.Min(initial.Length, bufferChars * 2 - 2));
        }

        state.File = buffer;
        state.MaxFile = bufferChars;
        accepted = GetOpenFileName(ref state);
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
