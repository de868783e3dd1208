using System;

namespace GTA5ModInstaller.Models;

/// <summary>
/// Thông tin một tệp gameconfig theo bản build của game
/// </summary>
public class GameconfigEntry
{
    public int BuildNumber { get; set; }

    public string DisplayVersion { get; set; } = string.Empty;

    /// <summary>Đường dẫn tương đối tới tài nguyên gameconfig</summary>
    public string RelativeResourcePath { get; set; } = string.Empty;

    /// <summary>
    /// The default label stays in place until the entry is filled from elsewhere.
    /// </summary>
    public string TrafficMultiplier { get; set; } = "1x (Stock Traffic + More Mods)";

    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// GameconfigModel: Mô hình tệp gameconfig.xml của Enhanced.
/// </summary>
public class GameconfigModel
{
    /// <summary>
    /// The numeric limits below start at fixed defaults that do not depend on RawXml. Nothing here
    /// parses RawXml into them or writes them back, so the two can disagree.
    /// </summary>
    public string ConfigName { get; set; } = "More Mods 1x Traffic";

    /// <summary>Giá trị CHandlingData (Mặc định: 4000). Ngưỡng chứa thông số Handling của mods.</summary>
    public int HandlingData { get; set; } = 4000;

    /// <summary>Giá trị CHandlingDataStore (Mặc định: 4000).</summary>
    public int CHandlingDataStore { get; set; } = 4000;

    /// <summary>Giá trị CVehicleModelInfoPtrs/VehicleStreamRenderGfx (Mặc định: 4096).</summary>
    public int VehicleStreamRenderGfx { get; set; } = 4096;

    /// <summary>Giá trị CVehicleModelInfoStore (Mặc định: 4000). Tổng số phương tiện (Xe thường + Mod).</summary>
    public int CVehicleModelInfoStore { get; set; } = 4000;

    /// <summary>Giá trị DlcFiles (Mặc định: 2000). Giới hạn quét DLC của hệ thống.</summary>
    public int DlcVehicles { get; set; } = 2000;

    /// <summary>Mức tĩnh dân số hiển thị trên đường phố (Mặc định: 240).</summary>
    public int Vehicles { get; set; } = 240;

    /// <summary>Mức tĩnh dân số nhân vật ngẫu nhiên (Mặc định: 140).</summary>
    public int Peds { get; set; } = 140;

    /// <summary>CPedVariationList pool limit (NPCs). Mặc định là 256.</summary>
    public int PedPool { get; set; } = 256;

    /// <summary>Giới hạn hiển thị bản đồ chi tiết mặt đất (Mặc định: 50000).</summary>
    public int DummyPool { get; set; } = 50000;

    /// <summary>Nội dung thô trực tiếp của tệp XML gameconfig.xml</summary>
    public string RawXml { get; set; } = string.Empty;
}

/// <summary>
/// Một biến thể tệp gameconfig tìm thấy trên ổ đĩa
/// </summary>
public class GameconfigVariant
{
    public string DisplayName { get; set; } = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    public string RelativeFolder { get; set; } = string.Empty;

    /// <summary>Nội dung XML của tệp gameconfig</summary>
    public string XmlContent { get; set; } = string.Empty;
}

/// <summary>
/// Mục gameconfig có sẵn theo phiên bản build, hiển thị trong danh sách chọn
/// </summary>
public class BuiltinGameconfigItem
{
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Not used by DisplayLabel. It is carried only for the view.
    /// </summary>
    public string Subtitle { get; set; } = string.Empty;

    /// <summary>Cờ cho biết bản build này khớp với game đang cài</summary>
    public bool IsRecommended { get; set; }

    /// <summary>Nhãn hiển thị trên danh sách</summary>
    public string DisplayLabel
    {
        // Order matters: a recommended entry always gets the star label, even when its Version is
        // "latest". The "latest" test ignores case, so "Latest" also gets the rocket label. Any
        // other version, including an empty one, shows as a plain "Build " prefix.
        get
        {
            if (IsRecommended)
                return "⭐ Build " + Version + " [Khuyên Dùng Cho Game Của Bạn]";
            if (string.Equals(Version, "latest", StringComparison.OrdinalIgnoreCase))
                return "🚀 Build latest (Bản mới nhất)";
            return "Build " + Version;
        }
    }
}
