using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using GTA5ModInstaller.Models.Enums;

namespace GTA5ModInstaller.Models;

/// <summary>
/// Mô hình bản cài đặt Game GTA V (Hỗ trợ cả Legacy và Enhanced Edition)
/// </summary>
public partial class GameInstallInfo : ObservableObject
{
    /// <summary>
    /// When GamePath is empty, Path.Combine yields bare relative names such as "mods" or
    /// "GTA5.exe". Only IsValid and FolderName guard against emptiness.
    /// </summary>
    [ObservableProperty]
    private string _gamePath = string.Empty;

    [ObservableProperty]
    private string _productVersion = "Unknown";

    [ObservableProperty]
    private int _buildNumber = 0;

    /// <summary>
    /// Defaults to the enum's zero value until it is detected and set.
    /// </summary>
    [ObservableProperty]
    private GamePlatform _platform;

    /// <summary>
    /// Tên file thực thi đang được chọn (Ví dụ: GTA5.exe hoặc GTA5_Enhanced.exe).
    /// Nếu rỗng sẽ tự động dự đoán dựa trên IsEnhanced.
    /// </summary>
    [ObservableProperty]
    private string _selectedExeName;

    /// <summary>
    /// Trả về tên file thực thi đang được chọn.
    /// </summary>
    public string ExeName
    {
        // With no selection, the name comes from IsEnhanced. That can return GTA5_Enhanced.exe
        // when only a marker file or the folder name matched, even though that exe is absent.
        get
        {
            if (!string.IsNullOrEmpty(SelectedExeName))
                return SelectedExeName;
            return IsEnhanced ? "GTA5_Enhanced.exe" : "GTA5.exe";
        }
    }

    /// <summary>
    /// Đường dẫn file thực tế của phiên bản đang sử dụng.
    /// </summary>
    public string ExePath => Path.Combine(GamePath, ExeName);

    /// <summary>
    /// Đường dẫn file thực thi gốc của phiên bản Legacy (GTA5.exe).
    /// </summary>
    public string LegacyExePath => Path.Combine(GamePath, "GTA5.exe");

    /// <summary>
    /// Đường dẫn file thực thi phiên bản Enhanced (GTA5_Enhanced.exe).
    /// </summary>
    public string EnhancedExePath => Path.Combine(GamePath, "GTA5_Enhanced.exe");

    /// <summary>
    /// Lấy tên thư mục cài đặt game (ví dụ: "Grand Theft Auto V").
    /// </summary>
    public string FolderName => !string.IsNullOrEmpty(GamePath) ? Path.GetFileName(GamePath.TrimEnd('\\', '/')) : string.Empty;

    /// <summary>
    /// Tên hiển thị song ngữ của phiên bản cài đặt (Legacy / Enhanced).
    /// </summary>
    public string EditionDisplayName => $"[{FolderName}] {(Localization.L.Current == "vi-VN" 
        ? (IsEnhanced ? "Bản Enhanced" : "Bản Legacy") 
        : (IsEnhanced ? "Enhanced Edition" : "Legacy Edition"))}";

    /// <summary>
    /// Nhãn ngắn gọn hiển thị ngay cạnh hoặc trên thẻ phiên bản.
    /// </summary>
    public string EditionBadge => IsEnhanced ? "⚡ Enhanced" : "🎮 Legacy";

    /// <summary>
    /// Phân tích bản cài đặt là phiên bản Enhanced hay Legacy
    /// </summary>
    public bool IsEnhanced
    {
        // An explicit SelectedExeName overrides every file and path check. Any name other than
        // GTA5_Enhanced.exe (case-insensitive) counts as Legacy, even when the enhanced exe
        // exists.
        get
        {
            if (!string.IsNullOrEmpty(SelectedExeName))
                return SelectedExeName.Equals("GTA5_Enhanced.exe", StringComparison.OrdinalIgnoreCase);

            // One marker is enough. Each read may call File.Exists up to four times, and ExeName,
            // DisplayName, ShortDisplay, EditionBadge and EditionDisplayName all read this
            // property.
            if (!string.IsNullOrEmpty(GamePath))
            {
                bool hasEnhancedExe = File.Exists(EnhancedExePath);
                bool hasGen9Marker = File.Exists(Path.Combine(GamePath, "eboot.bin")) || 
                                     File.Exists(Path.Combine(GamePath, "OpenRPF.asi")) || 
                                     File.Exists(Path.Combine(GamePath, "RageOpenV.asi"));
                // Guarded against null because ProductVersion is settable to null even though it
                // defaults to "Unknown".
                bool hasEnhancedVersion = ProductVersion != null && ProductVersion.IndexOf("Enhanced", StringComparison.OrdinalIgnoreCase) >= 0;
                // These are substring tests on the whole path, so any ancestor folder counts. For
                // example, "D:\Games\Gen9Backup\GTA V" reads as Enhanced without any exe present.
                bool hasEnhancedFolder = GamePath.IndexOf("Enhanced", StringComparison.OrdinalIgnoreCase) >= 0;
                bool hasGen9Folder = GamePath.IndexOf("Gen9", StringComparison.OrdinalIgnoreCase) >= 0;
                
                return hasEnhancedExe || hasGen9Marker || hasEnhancedVersion || hasEnhancedFolder || hasGen9Folder;
            }
            // An empty or null GamePath with no selected exe is treated as Legacy.
            return false;
        }
    }

    /// <summary>
    /// Kiểm tra bản cài đặt có hợp lệ (phải có Game Exe)
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(GamePath) && (File.Exists(LegacyExePath) || File.Exists(EnhancedExePath));

    /// <summary>
    /// Thư mục mặc định chứa Mod
    /// </summary>
    public string ModsPath => Path.Combine(GamePath, "mods");

    /// <summary>
    /// Thư mục mặc định chứa Script (ScriptHookVDotNet)
    /// </summary>
    public string ScriptsPath => Path.Combine(GamePath, "scripts");

    /// <summary>
    /// Thư mục sao lưu dự phòng
    /// </summary>
    public string BackupPath => Path.Combine(GamePath, "_Backup");

    /// <summary>
    /// Tệp Lịch sử thay đổi mod
    /// </summary>
    public string HistoryFilePath => Path.Combine(GamePath, "mod_history.json");

    /// <summary>
    /// Thư mục dlcpacks trong mods (mods/update/x64/dlcpacks)
    /// </summary>
    public string DlcPacksPath => Path.Combine(GamePath, "mods", "update", "x64", "dlcpacks");

    /// <summary>
    /// File update.rpf trong mods (mods/update/update.rpf)
    /// </summary>
    public string UpdateRpfPath => Path.Combine(GamePath, "mods", "update", "update.rpf");

    /// <summary>
    /// Vị trí file update.rpf gốc của trò chơi (update/update.rpf)
    /// </summary>
    public string OriginalUpdateRpfPath => Path.Combine(GamePath, "update", "update.rpf");

    /// <summary>
    /// Đường dẫn khởi động trực tiếp file exe đã tùy biến (Custom Exe Launching)
    /// </summary>
    [ObservableProperty]
    private string _customLaunchExePath;

    /// <summary>
    /// Đường dẫn trình chạy LSPDFR đã tùy biến
    /// </summary>
    [ObservableProperty]
    private string _customLspdfrExePath;

    /// <summary>
    /// Cờ báo phiên cài đặt này đang được chọn
    /// </summary>
    [ObservableProperty]
    private bool _isCurrentlySelected;

    /// <summary>
    /// Chuỗi mô tả hiển thị trên ComboBox
    /// </summary>
    public string DisplayName => $"{(IsEnhanced ? "[Enhanced] " : "")}{Platform} - v{ProductVersion} (Build {BuildNumber}) - {GamePath}";

    /// <summary>
    /// Chuỗi mô tả hiển thị rút gọn gọn gàng (cho Header & Nav Rail)
    /// </summary>
    public string ShortDisplay => $"[{(IsEnhanced ? "Enhanced" : Platform.ToString())}] v{ProductVersion} (Build {BuildNumber})";

    /// <summary>
    /// Controls that show this object without a template display DisplayName, which evaluates
    /// IsEnhanced and may touch the disk.
    /// </summary>
    public override string ToString() => DisplayName;
}
