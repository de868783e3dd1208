/*
 * Derived from RpfFormatException, so any handler for that type also catches this one.
 */
namespace GTA5ModInstaller.Avalonia.Preview.Rpf
{
    public sealed class RpfEncryptedException : RpfFormatException
    {
        public RpfEncryptedException(string message) : base(message)
        {
        }
    }
}
