using System;
using System.Runtime.InteropServices;

namespace App.Notifications
{
    public static class MessageDialog
    {
		/// <summary>
		/// Button values fill the low bits and icon values 0x10–0x40, so OR-ing combines them; e.g.
		/// YesNo with Warning gives 4 | 0x30 = 0x34.
		/// </summary>
		public static MessageResult Show(string message, string title = "Nexus ModMaster", MessageButtons buttons = MessageButtons.Ok, MessageIcon icon = MessageIcon.None)
		{
			uint num = 0u;
			switch (buttons)
			{
			case MessageButtons.OkCancel:
				num |= 1u;
				break;
			case MessageButtons.YesNo:
				num |= 4u;
				break;
			case MessageButtons.YesNoCancel:
				num |= 3u;
				break;
			default:
				num |= 0u;
				break;
			}
			switch (icon)
			{
			case MessageIcon.Error:
				num |= 0x10u;
				break;
			case MessageIcon.Question:
				num |= 0x20u;
				break;
			case MessageIcon.Warning:
				num |= 0x30u;
				break;
			case MessageIcon.Information:
				num |= 0x40u;
				break;
			}
			int num2 = MessageBoxW(IntPtr.Zero, message, title, num);
			// Any other return value maps to Ok, so callers cannot tell it from a press of OK.
			return num2 switch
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
