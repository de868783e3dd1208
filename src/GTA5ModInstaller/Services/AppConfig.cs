namespace GTA5ModInstaller.Services
{
    /// <summary>
    /// Names used by the map installer: game folder layout, DLC archive names and file patterns.
    /// </summary>
    public static class AppConfig
    {
        public const string AddonDlcPlaceholderName = "Addon Map";
        // Folder above dlcpacks in mods/update/x64/dlcpacks, and the data folder inside a dlc.rpf.
        public const string X64FolderName = "x64";
        public const string ModsFolderName = "mods";
        // YMAP maps go into the shared pack that DlcPackManager.EnsureDlcPackAsync prepares (same hidden name).
        public static readonly string CustomMapsFolderName = BindingMetadata.Messages.ktw();
        public const string UpdateFolderName = "update";
        public const string DlcListFileName = "dlclist.xml";
        public const string DlcPackPlatformPrefix = "dlcpacks:/";
        public const string DlcPacksFolderName = "dlcpacks";
        public const string EnhancedAltExecutableName = "GTA5Enhanced.exe";
        public const string EnhancedExecutableName = "GTA5_Enhanced.exe";
        // Streaming/LOD ymaps do not name a map pack.
        public const string ExcludedYmapMarker = "_lod";
        // Beside the program; holds the template dlc.rpf for the shared map pack.
        public const string ExtractedFolderName = "Data";
        // setup2.xml of a DLC pack: <nameHash>name</nameHash>, <deviceName>dlc_name</deviceName>.
        public const string ItemSetsAltNamePattern = @"<deviceName>\s*dlc_([^<]+?)\s*</deviceName>";
        public const string SetupXmlFileName = "setup2.xml";
        public const string ItemSetsNamePattern = @"<nameHash>\s*([^<]+?)\s*</nameHash>";
        public const string LibraryFolderName = "Library";
        public const string MapFileSearchPattern = "*.*";
        public const string MapMetaExt = ".ymap.xml";
        // Empty: MapModLibrary.json sits beside the program (Path.Combine skips it), like installed_peds.json; nothing creates a sub-folder.
        public const string MapModFolderName = "";
        public const string MapRpfAltFileName = "map.rpf";
        public const string MapRpfFileName = "maps.rpf";
        // Menyoo reads Spooner maps from menyooStuff/Spooner in the game folder.
        public const string MenyooFolderName = "Spooner";
        public const string MenyooStuffFolderName = "menyooStuff";
        public const string PluginsFolderName = "plugins";
        // File name (without extension) of every pack archive: too generic to name a mod.
        public const string ReplaceRootName = "dlc";
        public const string RpfExtension = ".rpf";
        public const string ScriptsFolderName = "scripts";
        // A pack's archive name; also used as a Directory.GetFiles pattern.
        // A DLC pack's archive, named as DlcPackManager names it.
        public static readonly string DlcRpfFileName = BindingMetadata.Messages.ktu();
        // content.xml of a DLC pack: <filename>dlc_name:/…</filename>.
        public const string UpdateXmlAltNamePattern = @"<filename>\s*([^:<]+):/";
        public const string UpdateXmlNamePattern = @"<filename>\s*dlc_([^:<]+):/";
        public const string ContentXmlFileName = "content.xml";
        // A Directory.GetFiles pattern.
        public const string XmlExt = "*.xml";
        public const string DlcListItemTag = "Item";
        public const string YbnExt = ".ybn";
        public const string YdrExt = ".ydr";
        public const string YftExt = ".yft";
        public const string YmapExt = ".ymap";
        public const string YtdExt = ".ytd";
    }
}
