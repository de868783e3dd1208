using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GTA5ModInstaller.Models;

/// <summary>
/// Thông tin từng mục kiểm tra sức khỏe của hệ thống game mods
/// </summary>
public class HealthCheckItem
{
    /// <summary>Tên tiêu đề (Tiếng Việt thân thiện)</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Mô tả chi tiết trạng thái</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Trạng thái hoàn hảo (Đúng / Khỏe mạnh)
    /// </summary>
    public bool IsPassed { get; set; }

    /// <summary>
    /// Cảnh báo (Có xung đột hoặc cấu hình tùy chọn nhưng không chặn chơi game)
    /// </summary>
    public bool IsWarning { get; set; }

    /// <summary>
    /// Gợi ý / Khuyên bạn nên làm gì để khắc phục
    /// </summary>
    public string Recommendation { get; set; } = string.Empty;
}

/// <summary>
/// Báo cáo tổng hợp Bác sĩ GTA V (Game Doctor)
/// </summary>
public class GameDoctorReport
{
    /// <summary>Tổng thể chẩn đoán khỏe hay không</summary>
    public bool OverallHealthy { get; set; }

    /// <summary>Danh sách kiểm toán từng thành phần</summary>
    public List<HealthCheckItem> Checks { get; set; } = new();

    // --- Quyền ghi & Ổ đĩa ---
    public bool HasWritePermissions { get; set; }
    public double FreeDiskSpaceGb { get; set; }
    /// <summary>
    /// The threshold is inclusive: 20.0 passes and 19.99 fails. Because FreeDiskSpaceGb defaults to
    /// 0, this reads false until the space is measured.
    /// </summary>
    public bool HasSufficientDiskSpace => FreeDiskSpaceGb >= 20.0; // Khuyến nghị: Ít nhất 20GB trống

    // --- Công cụ game phát hiện được ---
    public bool IsGameRunning { get; set; }
    /// <summary>
    /// All tool flags default to false, so a check that never ran reads as "missing".
    /// OverallHealthy is set on its own and is not derived from these flags or from Checks.
    /// </summary>
    public bool HasModsFolder { get; set; }
    public bool HasScriptsFolder { get; set; }
    public bool HasScriptHookV { get; set; }
    public bool HasDinput8 { get; set; }
    public bool HasOpenIvAsi { get; set; }
    public bool HasScriptHookVDotNet { get; set; }
    public bool HasHeapAdjuster { get; set; }
    public bool HasPackfileAdjuster { get; set; }
    public bool HasModkitAdjuster { get; set; }
    public bool HasGameconfig { get; set; }
}
