using System.Runtime.InteropServices;

namespace App.Notifications
{
    public partial class FolderPicker
    {
        /// <summary>
        /// The shell's file-open dialog (COM class), used in folder mode. Windows only: creating
        /// it elsewhere throws, and ShowDialog falls back as its catch says.
        /// </summary>
        [ComImport]
        [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }
    }
}
