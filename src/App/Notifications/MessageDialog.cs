/*
 * Shows a native Win32 message box by OR-ing a button code and an icon code into one flags value,
 * then maps the returned button id to a MessageResult. Any unmatched id is reported as Ok.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Notifications
{
    public static class MessageDialog
    {
		public static MessageResult Show(string message, string title = "Nexus ModMaster", MessageButtons buttons = MessageButtons.Ok, MessageIcon icon = MessageIcon.None)
		{
			uint flags = 0u;
			switch (buttons)
			{
			case MessageButtons.OkCancel:
				flags |= 1u;
				break;
			case MessageButtons.YesNo:
				flags |= 4u;
				break;
			case MessageButtons.YesNoCancel:
				// YesNoCancel uses 3 and YesNo uses 4; for example, YesNoCancel with Warning gives
				// 3 | 0x30 = 0x33.
				flags |= 3u;
				break;
			default:
				flags |= 0u;
				break;
			}
			switch (icon)
			{
			case MessageIcon.Error:
				flags |= 0x10u;
				break;
			case MessageIcon.Question:
				flags |= 0x20u;
				break;
			case MessageIcon.Warning:
				flags |= 0x30u;
				break;
			case MessageIcon.Information:
				flags |= 0x40u;
				break;
			}
			// A zero window handle gives the box no owner window.
			int result = MessageBoxW(IntPtr.Zero, message, title, flags);
			return result switch
			{
				1 => MessageResult.Ok,
				2 => MessageResult.Cancel,
				6 => MessageResult.Yes,
				7 => MessageResult.No,
				_ => MessageResult.Ok,
			};
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);
	}
}
