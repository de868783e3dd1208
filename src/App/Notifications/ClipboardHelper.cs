using System;
using System.Runtime.InteropServices;

namespace App.Notifications
{
    /// <summary>
    /// Windows clipboard helper using Win32 API via P/Invoke.
    /// Uses CF_UNICODETEXT.
    /// </summary>
	public static class ClipboardHelper
	{
		/// <summary>
		/// Format id shared by GetClipboardData and SetClipboardData, so reads and writes always
		/// use the same UTF-16 text format.
		/// </summary>
		private const uint UnicodeText = 13;

		/// <summary>
		/// Opens the clipboard for examination and prevents other applications 
		/// from modifying the clipboard content.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool OpenClipboard(IntPtr hWndNewOwner);

		/// <summary>
		/// Closes the clipboard.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool CloseClipboard();

		/// <summary>
		/// Creates a window; used here as a message-only clipboard owner.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		/// <summary>
		/// Destroys a window.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(IntPtr hWnd);

		/// <summary>
		/// Retrieves data from the clipboard in a specified format.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetClipboardData(uint uFormat);

		/// <summary>
		/// Empties the clipboard and frees handles to data in the clipboard.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool EmptyClipboard();

		/// <summary>
		/// Places data on the clipboard in a specified format.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

		/// <summary>
		/// Locks a global memory object and returns a pointer to its memory block.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalLock(IntPtr hMem);

		/// <summary>
		/// Unlocks a global memory object.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool GlobalUnlock(IntPtr hMem);

		/// <summary>
		/// Gets the text content from the clipboard.
		/// Returns an empty string if clipboard is empty or doesn't contain text.
		/// </summary>
		public static string GetText()
		{
			try
			{
				// No owner window is passed. If another process holds the clipboard, the open
				// fails and an empty string comes back at once instead of waiting.
				if (!OpenClipboard(IntPtr.Zero))
				{
					return string.Empty;
				}

				try
				{
					IntPtr handle = GetClipboardData(UnicodeText);
					if (handle == IntPtr.Zero)
					{
						return string.Empty;
					}

					// The handle stays owned by the clipboard. It is only locked for reading here
					// and never freed.
					IntPtr pointer = GlobalLock(handle);
					if (pointer == IntPtr.Zero)
					{
						return string.Empty;
					}

					try
					{
						string? text = Marshal.PtrToStringUni(pointer);
						return text ?? string.Empty;
					}
					finally
					{
						// Unlocks before the outer finally closes the clipboard, keeping lock and
						// unlock paired on every return path.
						GlobalUnlock(handle);
					}
				}
				finally
				{
					CloseClipboard();
				}
			}
			catch
			{
				// Any exception, including one from marshalling, ends as an empty string, so
				// callers cannot tell a failure from an empty clipboard.
				return string.Empty;
			}
		}

		/// <summary>
		/// Sets text content to the clipboard.
		/// Does nothing when null is passed.
		/// </summary>
		public static void SetText(string? text)
		{
			if (text is null)
			{
				return;
			}

			try
			{
				IntPtr owner = CreateWindowEx(0, "STATIC", string.Empty, 0, 0, 0, 0, 0, new IntPtr(-3), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				if (!OpenClipboard(owner))
				{
					DestroyWindow(owner);
					return;
				}

				try
				{
					// Must run after the open succeeds and before new data is set, or the old
					// contents would stay alongside.
					EmptyClipboard();

					// Allocate global memory for the string
					IntPtr pointer = Marshal.StringToHGlobalUni(text);
					// The memory is freed here only when placing it fails. Once it is placed on the
					// clipboard, it belongs to the system.
					if (SetClipboardData(UnicodeText, pointer) == IntPtr.Zero)
					{
						Marshal.FreeHGlobal(pointer);
					}
				}
				finally
				{
					CloseClipboard();
					DestroyWindow(owner);
				}
			}
			catch
			{
				// Silently fail - clipboard operations can fail for various reasons
			}
		}

		/// <summary>
		/// Clears the clipboard content.
		/// </summary>
		public static void Clear()
		{
			try
			{
				if (!OpenClipboard(IntPtr.Zero))
				{
					return;
				}

				try
				{
					EmptyClipboard();
				}
				finally
				{
					CloseClipboard();
				}
			}
			catch
			{
				// Silently fail
			}
		}

		/// <summary>
		/// Checks if the clipboard contains text data.
		/// </summary>
		public static bool HasText()
		{
			// Reads the whole text. Text that is empty, and any read failure, both report false.
			return !string.IsNullOrEmpty(GetText());
		}
	}
}
