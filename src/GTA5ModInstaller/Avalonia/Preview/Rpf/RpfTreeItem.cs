/*
 * Pairs an entry with its path; IsDir simply reads the wrapped entry's flag.
 */
namespace GTA5ModInstaller.Avalonia.Preview.Rpf
{
    public sealed record RpfTreeItem(string Path, RpfEntry Entry)
    {
        public bool IsDir => Entry.IsDir;
    }
}
