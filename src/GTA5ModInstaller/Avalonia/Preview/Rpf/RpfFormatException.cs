/*
 * Derives from IOException, so existing IOException handlers also catch these archive errors.
 */
using System.IO;

namespace GTA5ModInstaller.Avalonia.Preview.Rpf
{
    public class RpfFormatException : IOException
    {
        public RpfFormatException(string message) : base(message)
        {
        }
    }
}
