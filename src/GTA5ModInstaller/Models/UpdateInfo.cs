/*
 * Carries six string fields about one release, each starting empty rather than null. There are no
 * attributes or logic here.
 */
namespace GTA5ModInstaller.Models
{
    public class UpdateInfo
    {
        public string TagName { get; set; } = string.Empty;
        public string ReleaseNotes { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string HtmlUrl { get; set; } = string.Empty;
        public string PublishedAt { get; set; } = string.Empty;
    }
}
