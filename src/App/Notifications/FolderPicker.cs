/*
 * Lets the user pick a folder, first through the shell's COM file-open dialog in folder mode and,
 * if anything on that path throws, through the older SHBrowseForFolder dialog. A chosen path is
 * stored in SelectedPath and ShowDialog returns true. A cancelled COM dialog returns false, as
 * does any path that yields no name. Title is applied to both dialogs, but InitialDirectory only
 * to the COM one. The private COM interfaces list their methods in native slot order, which the
 * runtime relies on when calling them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Notifications
{
	public partial class FolderPicker
	{
		/// <summary>
		/// Sequential layout with an Auto charset lets the marshaller match the native browse
		/// structure, so the field order must not change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct BrowseInfo
		{
			public IntPtr OwnerHandle;

			public IntPtr RootItemList;

			public string? DisplayName;

			public string? Title;

			public uint Flags;

			public IntPtr Callback;

			public IntPtr CallbackData;

			public int ImageIndex;
		}

		/// <summary>
		/// COM calls go by slot position, not by name, so these members must stay in exactly this
		/// order; the Guid identifies the interface being requested.
		/// </summary>
		[ComImport]
		[Guid("d57c52be-014d-44fc-8c84-25c7e6696b30")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IFileDialog
		{
			/// <summary>
			/// PreserveSig returns the HRESULT instead of throwing, so a cancel comes back as a
			/// nonzero value that ShowDialog turns into false rather than an exception that would
			/// open the fallback dialog.
			/// </summary>
			[PreserveSig]
			int Show([In] IntPtr parent);

			void SetFileTypes([In] uint count, [In] IntPtr filterSpec);

			void SetFileTypeIndex([In] uint index);

			void GetFileTypeIndex(out uint index);

			void Advise([In][MarshalAs(UnmanagedType.Interface)] IntPtr events, out uint cookie);

			void Unadvise([In] uint cookie);

			void SetOptions([In] uint options);

			void GetOptions(out uint options);

			void SetDefaultFolder([In][MarshalAs(UnmanagedType.Interface)] IShellItem item);

			void SetFolder([In][MarshalAs(UnmanagedType.Interface)] IShellItem item);

			void GetFolder([MarshalAs(UnmanagedType.Interface)] out IShellItem item);

			void GetCurrentSelection([MarshalAs(UnmanagedType.Interface)] out IShellItem item);

			void SetFileName([In][MarshalAs(UnmanagedType.LPWStr)] string name);

			void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);

			void SetTitle([In][MarshalAs(UnmanagedType.LPWStr)] string title);

			void SetOkButtonLabel([In][MarshalAs(UnmanagedType.LPWStr)] string text);

			void SetFileNameLabel([In][MarshalAs(UnmanagedType.LPWStr)] string label);

			void GetResult([MarshalAs(UnmanagedType.Interface)] out IShellItem item);

			void AddPlace([In][MarshalAs(UnmanagedType.Interface)] IShellItem item, int place);

			void SetDefaultExtension([In][MarshalAs(UnmanagedType.LPWStr)] string extension);

			void Close([MarshalAs(UnmanagedType.Error)] int result);

			void SetClientGuid([In] ref Guid guid);

			void ClearClientData();

			void SetFilter([MarshalAs(UnmanagedType.Interface)] IntPtr filter);

			void GetFilter([MarshalAs(UnmanagedType.Interface)] out IntPtr filter);

			void GetPlaces([MarshalAs(UnmanagedType.Interface)] out IntPtr places);
		}

		[ComImport]
		[Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IShellItem
		{
			void BindToHandler([In] IntPtr bindContext, [In] ref Guid handlerId, [In] ref Guid interfaceId, out IntPtr result);

			void GetParent([MarshalAs(UnmanagedType.Interface)] out IShellItem parent);

			void GetDisplayName([In] uint displayNameType, [MarshalAs(UnmanagedType.LPWStr)] out string name);

			void GetAttributes([In] uint mask, out uint attributes);

			void Compare([In][MarshalAs(UnmanagedType.Interface)] IShellItem other, [In] uint hint, out int order);
		}

		[DllImport("shell32.dll", EntryPoint = "SHBrowseForFolder", CharSet = CharSet.Auto)]
		private static extern IntPtr SHBrowseForFolder(ref BrowseInfo bi);

		[DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDList", CharSet = CharSet.Auto)]
		private static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

		[DllImport("ole32.dll", EntryPoint = "CoTaskMemFree")]
		private static extern void CoTaskMemFree(IntPtr pv);

		public string Title { get; set; } = string.Empty;

		public string InitialDirectory { get; set; } = string.Empty;

		public string SelectedPath { get; set; } = string.Empty;

		public bool? ShowDialog()
		{
			try
			{
				// If creating the dialog object or the cast throws, control moves to the
				// SHBrowseForFolder fallback in the catch.
				IFileDialog dialog = (IFileDialog)new FileOpenDialog();
				// 96 is 0x20 | 0x40, the shell options for picking folders and for allowing only
				// file-system items.
				dialog.SetOptions(96u);
				if (!string.IsNullOrEmpty(Title))
				{
					dialog.SetTitle(Title);
				}
				// Applied only when the folder exists; a failure creating its shell item is
				// ignored and the dialog opens at its default location.
				if (!string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory))
				{
					try
					{
						Guid riid = new("43826D1E-E718-42EE-BC55-A1E261C37BFE");
						SHCreateItemFromParsingName(InitialDirectory, IntPtr.Zero, riid, out var ppv);
						if (ppv != null)
						{
							dialog.SetFolder(ppv);
						}
					}
					catch
					{
					}
				}
				// A zero HRESULT means the user confirmed; if no result or name comes back,
				// execution falls through to the final return false.
				if (dialog.Show(IntPtr.Zero) == 0)
				{
					dialog.GetResult(out var ppsi);
					if (ppsi != null)
					{
						// 2147844096 is 0x80058000, which asks for the item's full file-system
						// path rather than a display label.
						ppsi.GetDisplayName(2147844096u, out var ppszName);
						if (!string.IsNullOrEmpty(ppszName))
						{
							SelectedPath = ppszName;
							return true;
						}
					}
				}
				else
				{
					return false;
				}
			}
			catch
			{
				// Reached only through an exception, including one from creating FileOpenDialog.
				// InitialDirectory is not applied on this path.
				BrowseInfo bi = new()
				{
					Title = Title,
					Flags = 0x41u
				};
				// Flags 0x41 combine 0x1, returning only file-system folders, with 0x40, the newer
				// dialog style.
				IntPtr pidl = SHBrowseForFolder(ref bi);
				if (pidl != IntPtr.Zero)
				{
					// 520 bytes hold 260 UTF-16 characters, the classic maximum path that
					// SHGetPathFromIDList writes into this buffer.
					IntPtr pathBuffer = Marshal.AllocHGlobal(520);
					if (SHGetPathFromIDList(pidl, pathBuffer))
					{
						SelectedPath = Marshal.PtrToStringAuto(pathBuffer) ?? string.Empty;
						Marshal.FreeHGlobal(pathBuffer);
						// The path buffer and the item id list are both freed on each exit from
						// this block.
						CoTaskMemFree(pidl);
						return true;
					}
					Marshal.FreeHGlobal(pathBuffer);
					CoTaskMemFree(pidl);
				}
			}
			return false;
		}

		public bool? ShowDialog(object owner)
		{
			return ShowDialog();
		}

		/// <summary>
		/// With PreserveSig false, a failing HRESULT becomes an exception, which the inner try
		/// around the call catches.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "SHCreateItemFromParsingName", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void SHCreateItemFromParsingName([In][MarshalAs(UnmanagedType.LPWStr)] string pszPath, [In] IntPtr pbc, [In][MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItem? ppv);
	}
}
