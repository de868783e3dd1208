using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;

namespace GTA5ModInstaller.Models;

/// <summary>
/// DownloadModItem: Mô hình dữ liệu của một mod được lưu trữ trong Thư viện Tải về
/// Hỗ trợ đếm phần trăm, kích thước file, nhãn phân loại và trạng thái tải.
/// </summary>
public partial class DownloadModItem : ObservableObject
{
    /// <summary>Mã định danh mod (GUID).</summary>
    [ObservableProperty]
    private string _id = Guid.NewGuid().ToString();

    /// <summary>Tên Mod hiển thị.</summary>
    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>Đường dẫn tải mod gốc từ web (Direct Download Link).</summary>
    [ObservableProperty]
    private string _downloadUrl = string.Empty;

    /// <summary>Phân loại Mod (Xe Cộ, Nhân Vật, Bản Đồ, Script, Đồ Họa, Khác).</summary>
    [ObservableProperty]
    private string _category = "Xe Cộ";

    /// <summary>Ghi chú chi tiết của mod.</summary>
    [ObservableProperty]
    private string _note = string.Empty;

    /// <summary>Thời gian nhập/tạo.</summary>
    [ObservableProperty]
    private DateTime _createdAt = DateTime.Now;

    /// <summary>Trạng thái Tải về.</summary>
    [ObservableProperty]
    private string _status = "Chưa Tải";

    /// <summary>Đường dẫn tuyệt đối đến file tải về (.zip/.rar).</summary>
    [ObservableProperty]
    private string _downloadedFilePath = string.Empty;

    /// <summary>Kích thước dung lượng thực tế của file (Bytes).</summary>
    [ObservableProperty]
    private long _fileSizeBytes;

    /// <summary>Kích thước dung lượng thân thiện (VD: 12.4 MB, 1.2 GB).</summary>
    [ObservableProperty]
    private string _fileSizeDisplay = string.Empty;

    /// <summary>Phần trăm tải về hiện tại (0 - 100%).</summary>
    [ObservableProperty]
    private double _progressPercentage;

    /// <summary>Cờ cho biết mod đang trong quá trình tải về.</summary>
    [ObservableProperty]
    private bool _isDownloading;

    /// <summary>Cờ cho biết mod đã tải về hoàn tất.</summary>
    [ObservableProperty]
    private bool _isDownloaded;

    // Các thuộc tính trả về giao diện ListBox hiển thị
    public string CreatedAtDisplay => CreatedAt.ToString("dd/MM/yyyy HH:mm");

    /// <summary>
    /// Matches the exact, case-sensitive Vietnamese category text, the same text as the "Xe Cộ"
    /// default. Any other value, including an empty string or a different letter case, falls
    /// through to the package icon. This property and CreatedAtDisplay are computed on each read
    /// and raise no change notification of their own.
    /// </summary>
    public string CategoryIcon => Category switch
    {
        "Xe Cộ" => "🚗",
        "Nhân Vật" => "👤",
        "Bản Đồ" => "🗺️",
        "Script" => "📜",
        "Đồ Họa" => "🎨",
        _ => "📦"
    };

    /// <summary>Kiểm tra file gốc có còn tồn tại trên ổ đĩa hay không</summary>
    public bool FileExistsOnDisk => !string.IsNullOrEmpty(DownloadedFilePath) && File.Exists(DownloadedFilePath);
}
