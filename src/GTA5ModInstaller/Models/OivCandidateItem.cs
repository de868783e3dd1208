/*
 * Holds one file's name, paths and size; FileSizeDisplay is set by the caller, not derived from
 * FileSizeBytes.
 */
namespace GTA5ModInstaller.Models
{
    public class OivCandidateItem
    {
        public string FileName { get; set; } = string.Empty;
        public string RelativePath { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public long FileSizeBytes { get; set; }
        public string FileSizeDisplay { get; set; } = string.Empty;
    }
}
