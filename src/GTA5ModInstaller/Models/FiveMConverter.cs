using System.IO.Compression;
using System.Collections.Generic;

namespace GTA5ModInstaller.Models;

/// <summary>
/// Cấu trúc chứa thông tin của 1 file đã chuyển đổi
/// </summary>
public class FiveMConvertedFile
{
    /// <summary>Đường dẫn tương đối tương đương trong RPF (VD: "zentorno.yft", "carcols.meta")</summary>
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>Thư mục chứa tệp trên Story Mode ("stream" hoặc "data")</summary>
    public string TargetFolder { get; set; } = "stream";

    /// <summary>Kích thước vật lý của file nguồn gốc trên máy user (bytes)</summary>
    public long FileSizeBytes { get; set; }

    /// <summary>Kích thước định dạng hiển thị chuẩn MB / KB</summary>
    public string SizeFormatted
    {
        get
        {
            // Binary thresholds: 1536 bytes shows as "1.5 KB" and 3,145,728 as "3.00 MB". There is
            // no GB tier, so large files stay in MB. Decimals follow the current culture's
            // separator.
            if (FileSizeBytes < 1024) return $"{FileSizeBytes} B";
            if (FileSizeBytes < 1024 * 1024) return $"{FileSizeBytes / 1024.0:F1} KB";
            return $"{FileSizeBytes / (1024.0 * 1024.0):F2} MB";
        }
    }

    /// <summary>Loại file (YFT, YTD, META, DAT, YMT, Mở rộng khác)</summary>
    public string FileType { get; set; } = string.Empty;

    /// <summary>Nội dung file dạng byte array trực tiếp (nếu nằm trong RPF)</summary>
    public byte[]? ContentBytes { get; set; }

    /// <summary>Đường dẫn nguồn gốc trên ổ đĩa (nếu là file thường lẻ)</summary>
    public string? SourceFilePath { get; set; }
}

/// <summary>
/// Báo cáo phân tích chuyển đổi cho 1 Folder
/// </summary>
public class FiveMConversionResult
{
    public string ResourceName { get; set; } = "custom_mod";
    public string ModType { get; set; } = "Vehicle";
    public string OriginalSourcePath { get; set; } = string.Empty;
    public string TempWorkingDir { get; set; } = string.Empty;

    /// <summary>Danh mục thư mục STREAM: Model RPF, vehicle textures...</summary>
    public List<FiveMConvertedFile> StreamFiles { get; } = new();
    
    /// <summary>Định nghĩa hệ thống VehicleMods (carcols.meta, carvariations.meta, vehicles.meta)</summary>
    public List<FiveMConvertedFile> VehicleModFiles { get; } = new();

    /// <summary>Thư mục DATA: Metadata, cấu hình custom_mod.dat...</summary>
    public List<FiveMConvertedFile> DataFiles { get; } = new();

    /// <summary>
    /// These counters are plain settable values. Nothing here keeps them in step with the file
    /// lists.
    /// </summary>
    public int ModelsCount { get; set; }
    public int VehicleModsCount { get; set; }
    public int TexturesCount { get; set; }
    public int MapsCount { get; set; }
    public int MetasCount { get; set; }

    /// <summary>Tổng dung lượng các file stream và data</summary>
    public string TotalSizeFormatted
    {
        get
        {
            // Only StreamFiles and DataFiles are summed, so VehicleModFiles never adds to the
            // total shown. Thresholds match SizeFormatted.
            long total = 0;
            foreach (var f in StreamFiles) total += f.FileSizeBytes;
            foreach (var f in DataFiles) total += f.FileSizeBytes;
            if (total < 1024) return $"{total} B";
            if (total < 1024 * 1024) return $"{total / 1024.0:F1} KB";
            return $"{total / (1024.0 * 1024.0):F2} MB";
        }
    }

    /// <summary>
    /// Like the size total, this leaves out VehicleModFiles.
    /// </summary>
    public int TotalFilesCount => StreamFiles.Count + DataFiles.Count;

    /// <summary>
    /// Văn bản nội dung khai báo fxmanifest.lua
    /// </summary>
    public string FxManifestLuaContent { get; set; } = string.Empty;
}
