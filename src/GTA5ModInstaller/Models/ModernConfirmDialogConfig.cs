/*
 * Carries the texts, icon and bullet points for a confirm dialog, with defaults so a caller only
 * sets what differs.
 */
using System.Collections.Generic;

namespace GTA5ModInstaller.Models;

public class ModernConfirmDialogConfig
{
    public string Title { get; set; } = "Thông Báo";
    public string Subtitle { get; set; } = string.Empty;
    public string Icon { get; set; } = "📦";
    public string PrimaryMessage { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<string> FeatureBulletPoints { get; set; } = new();
    public string NoteMessage { get; set; } = string.Empty;
    public string ConfirmButtonText { get; set; } = "⚡ Cài Đặt Ngay";
    public string CancelButtonText { get; set; } = "✕ Để Sau";
}
