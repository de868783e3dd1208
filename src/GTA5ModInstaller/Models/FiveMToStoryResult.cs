using System;
using System.Collections.Generic;

namespace GTA5ModInstaller.Models;

/// <summary>
/// Kết quả chi tiết trả về từ Converter FiveM sang Story Mode
/// </summary>
public class FiveMToStoryResult
{
    /// <summary>Danh sách các file đã tách ra trong thư mục stream</summary>
    public List<FiveMConvertedFile> StreamFiles { get; } = new List<FiveMConvertedFile>();

    /// <summary>Danh sách các file nằm trong thư mục gốc VehicleBase ("vehicles.meta", "carvariations.meta", "handling.meta", "carcols.meta")</summary>
    public List<FiveMConvertedFile> VehicleBaseFiles { get; } = new List<FiveMConvertedFile>();

    /// <summary>Danh sách các file nằm trong thư mục con VehicleMods ("handling_v2.meta", "vehiclelayouts.meta", "vehiclelayouts_v2.meta", "vehicleweaponsanimations.meta")</summary>
    public List<FiveMConvertedFile> VehicleModFiles { get; } = new List<FiveMConvertedFile>();

    /// <summary>Danh sách các file thư mục data</summary>
    public List<FiveMConvertedFile> DataFiles { get; } = new List<FiveMConvertedFile>();

    /// <summary>Tên DLC của mod</summary>
    public string DlcName { get; set; } = "custom_addon";

    /// <summary>Tên Model Spawn</summary>
    public string SpawnName { get; set; } = string.Empty;

    /// <summary>
    /// The counters are set independently of the lists. Nothing here derives them from or checks
    /// them against StreamFiles, VehicleBaseFiles, VehicleModFiles or DataFiles.
    /// </summary>
    public int ModelsCount { get; set; }
    public int VehicleModsCount { get; set; }
    public int TexturesCount { get; set; }
    public int MapsCount { get; set; }
    public int MetasCount { get; set; }

    /// <summary>Tổng số file stream và data</summary>
    public int TotalFilesCount => StreamFiles.Count + DataFiles.Count;

    /// <summary>Loại mod xác định tự động (Vehicle, Map, Resource)</summary>
    public string ModType { get; set; } = "Vehicle";

    /// <summary>Đường dẫn gốc trên máy user</summary>
    public string OriginalSourcePath { get; set; } = string.Empty;

    /// <summary>Thư mục tạm để chứa file trong khi chuyển đổi</summary>
    public string TempWorkingDir { get; set; } = string.Empty;

    /// <summary>Đường dẫn file DLC RPF đã xuất thành công (nếu có)</summary>
    public string? ExportedDlcRpfPath { get; set; }

    /// <summary>Tổng dung lượng các file stream và data (dùng hiển thị dung lượng)</summary>
    public string TotalSizeFormatted
    {
        get
        {
            // Only StreamFiles and DataFiles are summed, the same scope as TotalFilesCount, so
            // VehicleBaseFiles and VehicleModFiles are excluded. For example, 716,800 + 409,600
            // bytes = 1,126,400 bytes, which shows as "1.07 MB". There is no GB tier.
            long total = 0;
            foreach (var f in StreamFiles) total += f.FileSizeBytes;
            foreach (var f in DataFiles) total += f.FileSizeBytes;
            if (total < 1024) return $"{total} B";
            if (total < 1024 * 1024) return $"{total / 1024.0:F1} KB";
            return $"{total / (1024.0 * 1024.0):F2} MB";
        }
    }

    /// <summary>Thông báo cảnh báo khi mod bị khóa cfx-escrow</summary>
    public string EscrowWarningMessage { get; set; } = string.Empty;

    /// <summary>Cấu hình xml để nạp vào Game (dlc.xml / content.xml)</summary>
    public string ContentXmlPreview { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty like ContentXmlPreview, so a bound view shows nothing until it is set.
    /// </summary>
    public string Setup2XmlPreview { get; set; } = string.Empty;

    /// <summary>Cờ cho biết mod bị khóa cfx-escrow</summary>
    public bool HasEscrowProtection { get; set; }
}
