/*
 * Represents one DLC pack in a list, with its category, enabled state, whether it exists on disk
 * and in the DLC list, and its size. Only IsEnabled raises change notifications, so changes to the
 * other properties after binding are not seen by the UI.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GTA5ModInstaller.Models
{
    public partial class DlcEntry : ObservableObject
    {
        public string Name { get; set; } = string.Empty;

        [ObservableProperty]
        private bool _isEnabled = true;

        public string Category { get; set; } = "Vehicle";
        public string SpawnName { get; set; } = string.Empty;

        /// <summary>
        /// Both lines wrap Name unchanged: for example, the name car gives dlcpacks:/car/ and
        /// &lt;Item&gt;dlcpacks:/car/&lt;/Item&gt;.
        /// </summary>
        public string DlcLine => "dlcpacks:/" + Name + "/";
        public string FullXmlLine => "<Item>dlcpacks:/" + Name + "/</Item>";

        public bool ExistsInFolder { get; set; }
        public bool ExistsInDlclist { get; set; }
        public long SizeBytes { get; set; }
        public DateTime? ModifiedDate { get; set; }

        public string CategoryIcon => Category switch
        {
            "Vehicle" => "🚗",
            "Ped" => "🚶",
            "Map" => "🗺\uFE0F",
            "Script" => "📜",
            _ => "📦"
        };

        public string CategoryDisplay => Category switch
        {
            "Vehicle" => "Xe Add-on",
            "Ped" => "Ped Nhân Vật",
            "Map" => "Bản Đồ Ymap",
            "Script" => "Script Mod",
            _ => "Gói DLC"
        };

        /// <summary>
        /// Divides by 1048576 (1024 squared) to get MB and switches to GB only above 1024 MB. For
        /// example, 1610612736 bytes gives 1.50 GB, 5242880 gives 5.0 MB, and zero or negative
        /// sizes give 0 MB.
        /// </summary>
        public string FormattedSize
        {
            get
            {
                if (SizeBytes <= 0) return "0 MB";
                double megabytes = SizeBytes / 1048576.0;
                if (megabytes > 1024) return $"{megabytes / 1024:F2} GB";
                return $"{megabytes:F1} MB";
            }
        }
    }
}
