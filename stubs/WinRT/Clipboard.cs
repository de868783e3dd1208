// Stand-in for the Windows Runtime clipboard API (Windows.ApplicationModel.DataTransfer), which
// exists only on Windows with the Windows SDK projection. Clearing the system clipboard history is
// not possible here: the call says so with PlatformNotSupportedException, and the program's
// try/catch around it goes on.
using System;

namespace Windows.ApplicationModel.DataTransfer
{
    public static class Clipboard
    {
        public static bool ClearHistory() => throw new PlatformNotSupportedException("The Windows clipboard history is not available on this platform.");
    }
}
