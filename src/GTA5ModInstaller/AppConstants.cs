/*
 * Gathers fixed text for game detection, file handling and XML editing into nested static classes
 * grouped by topic, with no behaviour of its own. Most members are const, so their values are
 * copied into callers at compile time and a change takes effect only once those callers are
 * rebuilt. The two static readonly members come from method calls and are computed when their
 * nested class is first touched. The PedContent pieces join in sequence: an entry is a start
 * piece, a value and an end piece, and its regex pieces wrap a name or hash the same way.
 */
using System.Collections.Generic;

namespace GTA5ModInstaller
{
    /// <summary>
    /// The program's own constants (file names, game folder layout, XML pieces) used by the
    /// game scanner and the ped and weapon installers.
    /// </summary>
    public static class AppConstants
    {
        public const string InstalledPedsSaveFileName = "installed_peds.json";

        public static class Defaults
        {
            public const string AuthorCommunity = "Community";
            public const string FemaleGender = "Female";
            public const string MaleGender = "Male";
        }

        public static class DefaultValues
        {
            public const string Unknown = "Unknown";
            /// <summary>
            /// Run through Regex.Build this yields no match. The optional group takes '0.0.', which
            /// leaves a one-digit '0' where three digits are needed, and without the group the
            /// leading '0' is also too short.
            /// </summary>
            public const string ZeroVersion = "0.0.0.0";
        }

        public static class Detection
        {
            // Contained in the Epic manifest's DisplayName (Json.EpicAppField).
            public const string AppNameV = "Grand Theft Auto V";
            public const string AppNameVGame = "GTA V";
            // Folder-name hint for repacked game folders (drive scan).
            public const string CrackOrCustomGame = "Repack";
        }

        /// <summary>
        /// PedPackFolder is static readonly, not const, so it is computed on first access to
        /// DlcNaming instead of being inlined. If that call throws, the type initializer fails and
        /// every later access throws TypeInitializationException. Because it is not const, it also
        /// cannot appear in a switch case or an attribute.
        /// </summary>
        public static class DlcNaming
        {
            public const string DefaultGeneric = "addonped";
            public const string FallbackFolderName = "addonped";
            // Two characters: GetCleanPedName cuts exactly two (ped prop files "<ped>_p").
            public const string GeneratedRemoveSuffix = "_p";
            public const string GenericDlcName = "dlc";
            // The shared pack that DlcPackManager.EnsureDlcPackAsync prepares: the same hidden name it uses.
            public static readonly string PedPackFolder = BindingMetadata.Messages.ktw();
        }

        public static class ExecutableDetection
        {
            // Has a space: the scanner also tries it with spaces removed ("GTAV").
            public const string GtaVersionPrefix = "GTA V";
            /// <summary>
            /// Every string starting with GtaVersionPrefix, or with its space-less 'GTAV' form,
            /// also starts with this, so as a prefix test it is the looser of the two.
            /// </summary>
            public const string VersionPrefix = "GTA";
        }

        public static class FileExtensions
        {
            // A DLC pack's archive; the game loads dlcpacks/<pack>/dlc.rpf.
            // The shared pack's archive, named as DlcPackManager names it.
            public static readonly string PlayerPedsDlcRpf = BindingMetadata.Messages.ktu();
            /// <summary>
            /// Extensions carry the leading dot, matching what Path.GetExtension returns ('ped.ydd'
            /// gives '.ydd'). Rpf, Ydd, Yft and Ytd repeat GtaFileFormat values as separate
            /// constants, and Ymt exists only here.
            /// </summary>
            public const string Rpf = ".rpf";
            public const string Ydd = ".ydd";
            public const string Yft = ".yft";
            public const string Ymt = ".ymt";
            public const string Ytd = ".ytd";
        }

        public static class FileFilters
        {
            // Directory.GetFiles patterns; ped files are narrowed by extension afterwards.
            public const string PedModFiles = "*.*";
            public const string Rpf = "*.rpf";
        }

        public static class Files
        {
            public const string EOSSDKWin64Shipping = "EOSSDK-Win64-Shipping.dll";
            public const string GDKDll = "xgameruntime.dll";
            public const string GTA5Exe = "GTA5.exe";
            public const string GameOverlayRenderer = "GameOverlayRenderer64.dll";
            public const string ManifestWildcard = "*.item";
            public const string PlayGTAV = "PlayGTAV.exe";
            // Same names MainViewModel reads and writes beside the program.
            public const string SavedExe = "last_selected_exe.txt";
            public const string SavedPath = "last_game_path.txt";
            public const string SocialClubDll = "socialclub.dll";
            public const string SteamApi64 = "steam_api64.dll";
        }

        public static class Format
        {
            /// <summary>
            /// Guid.ToString("N") gives 32 hex digits with no hyphens or braces, unlike the default
            /// hyphenated 'D' form.
            /// </summary>
            public const string GuidFormat = "N";
        }

        public static class GameFiles
        {
            public const string EnhancedMarkerFile = "GTA5_Enhanced.exe";
            public const string EnhancedMarkerFileAlt = "eboot.bin";
        }

        public static class GtaFileFormat
        {
            public const string FileExtensionRpf = ".rpf";
            public const string FileExtensionYdd = ".ydd";
            public const string FileExtensionYft = ".yft";
            public const string FileExtensionYtd = ".ytd";
            public const string FileExtensionYtyp = ".ytyp";
        }

        public static class Json
        {
            // Fields of an Epic Games Launcher .item manifest.
            public const string EpicAppField = "DisplayName";
            public const string InstallLoc = "InstallLocation";
        }

        public static class LogTags
        {
            public const string CodeWalker = "CodeWalker";
        }

        public static class Messages
        {
            /// <summary>
            /// Both scanner messages end in ': ' so an error text can follow directly.
            /// ErrorReadingVersionInfo has no trailing space or colon, so anything appended to it
            /// needs its own separator.
            /// </summary>
            public const string ErrorInBruteScanner = "Error in drive scan: ";
            public const string ErrorInScanner = "Error in Steam library scan: ";
            public const string ErrorReadingVersionInfo = "Error reading version info for";
            public const string GameNotDetectedInScan = "GTA V was not found by the scan.";
            public const string StartingFullScan = "Starting full game scan...";
        }

        public static class FileSuffixes
        {
            public const string HighDetailModelSuffix = "_hi";
            public const string TwoCharSuffix = "_l";
            public const string HighDetailTextureSuffix = "+hi";
        }

        public static class Paths
        {
            public const string DlcTemplateFolder = "Data";
            // C:\ProgramData\Epic\EpicGamesLauncher\Data\Manifests, joined with Path.Combine.
            public const string ItemManifestsSub = "Data/Manifests";
            /// <summary>
            /// Path.Combine keeps the '/' inside ItemManifestsSub as written, and Windows file APIs
            /// accept '/' as a separator, so the mixed path still opens.
            /// </summary>
            public const string EpicLauncherFolderName = "EpicGamesLauncher";
            public const string EpicFolderName = "Epic";
            public const string WeaponModsCacheFile = "weapon_mods.json";
        }

        public static class PedContent
        {
            // content.xml (root manifest of the pack): a peds.meta data file and its entry in the first changeset.
            public const string ChangeSetEntryEnd = ":/common/data/peds.meta</Item>";
            /// <summary>
            /// A changeset item is ChangeSetEntryStart, a mount name and ChangeSetEntryEnd. With
            /// DefaultDeviceName in the middle it reads '
            /// &lt;Item&gt;dlc_patchday28ng:/common/data/peds.meta&lt;/Item&gt;'.
            /// </summary>
            public const string ChangeSetEntryStart = "  <Item>";
            /// <summary>
            /// Its newline and six spaces, plus the two leading spaces of ChangeSetEntryStart, put
            /// a new &lt;Item&gt; eight spaces in.
            /// </summary>
            public const string ChangeSetSeparator = "\n      ";
            public const string ChangeSetsCloseTag = "</filesToEnable>";
            /// <summary>
            /// A data-file entry follows the same pattern of start, mount name and end, and this
            /// end sets the fileType and the overlay, disabled and persistent flags as written. It
            /// closes with '    &lt;/Item&gt;', which lines up with the four spaces formed by
            /// DataFileSeparator's two plus the two that DataFileEntryStart begins with.
            /// </summary>
            public const string DataFileEntryEnd = ":/common/data/peds.meta</filename>\n      <fileType>PEDS_METADATA_FILE</fileType>\n      <overlay value=\"false\" />\n      <disabled value=\"true\" />\n      <persistent value=\"false\" />\n    </Item>";
            public const string DataFileEntryStart = "  <Item>\n      <filename>";
            public const string DataFileSeparator = "\n  ";
            public const string DataFilesCloseTag = "</dataFiles>";
            public const string DefaultDeviceName = "dlc_patchday28ng";
            /// <summary>
            /// Group 1 is the name without surrounding whitespace. For '&lt;deviceName&gt;  dlc_foo
            /// &lt;/deviceName&gt;', the lazy '[^&lt;]+?' stops before the trailing spaces, which
            /// '\s*' takes, giving 'dlc_foo'. Because '[^&lt;]' cannot cross '&lt;', the match
            /// cannot run past the element.
            /// </summary>
            public const string DeviceNameRegex = @"<deviceName>\s*([^<]+?)\s*</deviceName>";

            // common/data/peds.meta: one CPedModelInfo__InitData item per ped inside <InitDatas>.
            public const string DocumentEnd = "\n  </InitDatas>\n  <txdRelationships />\n  <multiTxdRelationships />\n</CPedModelInfo__InitDataList>\n";
            /// <summary>
            /// A complete file is DocumentStart, the items and DocumentEnd. DocumentStart ends with
            /// a newline and four spaces, so the first item needs no separator. DocumentEnd closes
            /// InitDatas and the root, adding empty txdRelationships and multiTxdRelationships
            /// elements.
            /// </summary>
            public const string DocumentStart = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<CPedModelInfo__InitDataList>\n  <residentTxd>comp_peds_generic</residentTxd>\n  <residentAnims />\n  <InitDatas>\n    ";
            /// <summary>
            /// A plain text search finds only this exact spelling, and '&lt;InitDatas/&gt;' without
            /// the space differs. PedList, by contrast, has two markers and a whitespace-tolerant
            /// pattern.
            /// </summary>
            public const string EmptyItemsTag = "<InitDatas />";
            /// <summary>
            /// An entry is EntryPathPrefix, the ped name, then MaleEntryPathSuffix or
            /// FemaleEntryPathSuffix. Each suffix begins with '&lt;/Name&gt;', so the name lands
            /// inside Name, and the tail closes the Item.
            /// </summary>
            public const string EntryPathPrefix = "<Item type=\"CPedModelInfo__InitData\">\n      <Name>";
            /// <summary>
            /// ExistingItemPatternStart, the names joined by ExistingItemPatternMiddle, and this
            /// end build one alternation: names a and b give
            /// '\s*&lt;Item\b[^&gt;]*&gt;\s*&lt;Name&gt;(?:a|b)&lt;/Name&gt;[\s\S]*?&lt;/Item&gt;'.
            /// The lazy '[\s\S]*?' stops at the first '&lt;/Item&gt;', so each match is one item.
            /// The leading '\s*' also takes the whitespace before that item.
            /// </summary>
            public const string ExistingItemPatternEnd = @")</Name>[\s\S]*?</Item>";
            public const string ExistingItemPatternMiddle = "|";
            public const string ExistingItemPatternStart = @"\s*<Item\b[^>]*>\s*<Name>(?:";
            /// <summary>
            /// PedInitDataTail is const, so this concatenation happens at compile time and the
            /// member stays const. The female and male suffixes differ only in their gendered
            /// values up to Personality; everything after Personality is the shared tail.
            /// </summary>
            public const string FemaleEntryPathSuffix = "</Name>\n      <PropsName>null</PropsName>\n      <ClipDictionaryName>move_f@generic</ClipDictionaryName>\n      <ExpressionSetName>expr_set_ambient_female</ExpressionSetName>\n      <Pedtype>CIVFEMALE</Pedtype>\n      <MovementClipSet>move_f@generic</MovementClipSet>\n      <DefaultGestureClipSet>ANIM_GROUP_GESTURE_F_GENERIC</DefaultGestureClipSet>\n      <FacialClipsetGroupName>facial_clipset_group_gen_female</FacialClipsetGroupName>\n      <DefaultVisemeClipSet>ANIM_GROUP_VISEMES_F_LO</DefaultVisemeClipSet>\n      <PoseMatcherName>Female</PoseMatcherName>\n      <PoseMatcherProneName>Female_prone</PoseMatcherProneName>\n      <PedCapsuleName>STANDARD_FEMALE</PedCapsuleName>\n      <RelationshipGroup>CIVFEMALE</RelationshipGroup>\n      <Personality>Streamed_Female</Personality>" + PedInitDataTail;
            /// <summary>
            /// Formatting 0x1A2B with 'X8' gives '00001A2B' (upper case, zero-padded to eight
            /// digits), and HashPrefix in front makes '0x00001A2B'.
            /// </summary>
            public const string HashFormat = "X8";
            public const string HashPrefix = "0x";
            public const string ItemPrefix = "<Name>";
            public const string ItemSeparator = "\n  ";
            public const string ItemSuffix = "</Name>";
            public const string ItemsCloseTag = "</InitDatas>";
            // Only used when the document has no InitDatas element at all.
            public const string ItemsOpenReplacement = "<CPedModelInfo__InitDataList>\n  <InitDatas>\n  </InitDatas>";
            /// <summary>
            /// With no closing '&gt;', this matches '&lt;InitDatas&gt;', '&lt;InitDatas /&gt;' and
            /// an opening tag with attributes alike.
            /// </summary>
            public const string ItemsOpenTag = "<InitDatas";
            /// <summary>
            /// ItemsOpenReplacement starts with this same tag, so swapping this tag for it adds an
            /// empty InitDatas right after the root's opening tag. A root tag that carries
            /// attributes is not equal to this text.
            /// </summary>
            public const string ItemsTag = "<CPedModelInfo__InitDataList>";
            public const string ItemsWrapEnd = "\n  </InitDatas>";
            public const string ItemsWrapStart = "<InitDatas>\n    ";
            public const string MaleEntryPathSuffix = "</Name>\n      <PropsName>null</PropsName>\n      <ClipDictionaryName>move_m@generic</ClipDictionaryName>\n      <ExpressionSetName>expr_set_ambient_male</ExpressionSetName>\n      <Pedtype>CIVMALE</Pedtype>\n      <MovementClipSet>move_m@generic</MovementClipSet>\n      <DefaultGestureClipSet>ANIM_GROUP_GESTURE_M_GENERIC</DefaultGestureClipSet>\n      <FacialClipsetGroupName>facial_clipset_group_gen_male</FacialClipsetGroupName>\n      <DefaultVisemeClipSet>ANIM_GROUP_VISEMES_M_LO</DefaultVisemeClipSet>\n      <PoseMatcherName>Male</PoseMatcherName>\n      <PoseMatcherProneName>Male_prone</PoseMatcherProneName>\n      <PedCapsuleName>STANDARD_MALE</PedCapsuleName>\n      <RelationshipGroup>CIVMALE</RelationshipGroup>\n      <Personality>Streamed_Male</Personality>" + PedInitDataTail;
            /// <summary>
            /// Start, one name and this end match a single named item together with its leading
            /// whitespace: the Existing pattern's shape, without the alternation.
            /// </summary>
            public const string RemoveItemPatternEnd = @"</Name>[\s\S]*?</Item>";
            public const string RemoveItemPatternStart = @"\s*<Item\b[^>]*>\s*<Name>";
            public const string RequiredTag = "</InitDatas>";
            public const string RequiredTagReplacement = "<InitDatas>\n  </InitDatas>";
            /// <summary>
            /// Private, so only PedContent's members can use it. A const may be referenced by the
            /// suffixes above even though it is declared after them.
            /// </summary>
            private const string PedInitDataTail = "\n      <BlendShapeFileName>null</BlendShapeFileName>\n      <ExpressionDictionaryName>default</ExpressionDictionaryName>\n      <ExpressionName>default</ExpressionName>\n      <StrafeClipSet>move_ped_strafing</StrafeClipSet>\n      <MovementToStrafeClipSet>move_ped_to_strafe</MovementToStrafeClipSet>\n      <InjuredStrafeClipSet>move_strafe_injured</InjuredStrafeClipSet>\n      <FullBodyDamageClipSet>dam_ko</FullBodyDamageClipSet>\n      <AdditiveDamageClipSet>dam_ad</AdditiveDamageClipSet>\n      <GetupSetHash>NMBS_SLOW_GETUPS</GetupSetHash>\n      <CreatureMetadataName>null</CreatureMetadataName>\n      <DecisionMakerName>DEFAULT</DecisionMakerName>\n      <MotionTaskDataSetName>STANDARD_PED</MotionTaskDataSetName>\n      <DefaultTaskDataSetName>STANDARD_PED</DefaultTaskDataSetName>\n      <NavCapabilitiesName>STANDARD_PED</NavCapabilitiesName>\n      <PerceptionInfo>DEFAULT_PERCEPTION</PerceptionInfo>\n      <DefaultBrawlingStyle>BS_AI</DefaultBrawlingStyle>\n      <DefaultUnarmedWeapon>WEAPON_UNARMED</DefaultUnarmedWeapon>\n      <CombatInfo>DEFAULT</CombatInfo>\n      <VfxInfoName>VFXPEDINFO_HUMAN_GENERIC</VfxInfoName>\n      <AmbientClipsForFlee>FLEE</AmbientClipsForFlee>\n      <HDDist value=\"3.000000\" />\n      <TargetingThreatModifier value=\"1.000000\" />\n      <KilledPerceptionRangeModifer value=\"-1.000000\" />\n      <AbilityType>SAT_NONE</AbilityType>\n      <ThermalBehaviour>TB_WARM</ThermalBehaviour>\n      <SuperlodType>SLOD_HUMAN</SuperlodType>\n      <ScenarioPopStreamingSlot>SCENARIO_POP_STREAMING_NORMAL</ScenarioPopStreamingSlot>\n      <DefaultSpawningPreference>DSP_NORMAL</DefaultSpawningPreference>\n      <DefaultRemoveRangeMultiplier value=\"1.000000\" />\n      <AllowCloseSpawning value=\"false\" />\n    </Item>";

            // menyooStuff/FavouritePeds.xml in the game folder: <Ped hash="0x…" customName="…" /> items (read the same way by the crash overlay).
            public const string EmptyListMarker = "<PedList />";
            public const string EmptyListMarkerAlt = "<PedList/>";
            public const string EmptyListPattern = @"<PedList\s*/>";
            public const string ListAppendStart = "<PedList>\n";
            public const string ListCloseTag = "</PedList>";
            public const string ListDocumentEnd = "\n</PedList>\n";
            /// <summary>
            /// A new list file is ListDocumentStart, the items and ListDocumentEnd.
            /// ListReplacementStart and ListReplacementEnd hold the same text without the XML
            /// declaration and the final newline.
            /// </summary>
            public const string ListDocumentStart = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<PedList>\n";
            public const string ListFileName = "FavouritePeds.xml";
            public const string ListFolder = "menyooStuff";
            public const string ListHashPrefix = "hash=\"";
            public const string ListItemEnd = "\" />";
            public const string ListItemMiddle = "\" customName=\"";
            public const string ListItemPatternEnd = @"""\s*/>";
            public const string ListItemPatternMiddle = @"""\s+customName=""";
            /// <summary>
            /// ListItemPatternStart, a hash, ListItemPatternMiddle, a name and ListItemPatternEnd
            /// match one Ped line. The '\s+' and '\s*' parts let spacing vary, but hash must come
            /// before customName, so a line with the attributes swapped does not match.
            /// </summary>
            public const string ListItemPatternStart = @"\s*<Ped\s+hash=""";
            public const string ListItemSeparator = "\n";
            /// <summary>
            /// An item is ListItemStart, the hash text, ListItemMiddle, the name and ListItemEnd.
            /// Hash '0x00001A2B' and name 'myped' give a tab followed by '&lt;Ped hash="0x00001A2B"
            /// customName="myped" /&gt;'.
            /// </summary>
            public const string ListItemStart = "\t<Ped hash=\"";
            public const string ListNamePrefix = "customName=\"";
            public const string ListReplacementEnd = "\n</PedList>";
            public const string ListReplacementStart = "<PedList>\n";
            public const string ListValueSuffix = "\"";
        }

        /// <summary>
        /// Inside AppConstants this class hides System.Text.RegularExpressions.Regex, so code here
        /// must qualify the system type. For Build on '3095.0.0.0', the optional group takes
        /// '3095.0.' and finds only '0' where three digits are needed, so it backtracks, skips the
        /// group and captures '3095'. SteamLib captures the path exactly as written in the file, so
        /// 'D:\\SteamLibrary' keeps both backslashes.
        /// </summary>
        public static class Regex
        {
            // "1.0.3095.0" or "3095.0.0.0" -> 3095.
            public const string Build = @"^(?:\d+\.\d+\.)?(\d{3,})";
            // libraryfolders.vdf line:  "path"		"D:\\SteamLibrary"
            public const string SteamLib = @"""path""\s+""([^""]+)""";
        }

        public static class Registry
        {
            public const string InstallFolderGTAV = "InstallFolder";
            public const string InstallPathValue = "InstallLocation";
            /// <summary>
            /// On 64-bit Windows, keys written through the 32-bit registry view sit under
            /// WOW6432Node, so the paired paths cover both views. The paths are relative, so the
            /// hive is chosen where they are opened.
            /// </summary>
            public const string RockstarLmHosx32 = @"SOFTWARE\Rockstar Games\Grand Theft Auto V";
            public const string RockstarLmHosx64 = @"SOFTWARE\WOW6432Node\Rockstar Games\Grand Theft Auto V";
            public const string RockstarUserHosx32 = @"SOFTWARE\Rockstar Games\GTAV";
            public const string SteamHostx64 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Steam App 271590";
            public const string SteamHosx32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App 271590";
        }

        public static class RpfPaths
        {
            // Single entry names inside a dlc.rpf (compared with NameLower or created as one entry).
            public const string FilesDirectory = "x64";
            /// <summary>
            /// With MetaSubDirectory and PedMetaFile, this spells common/data/peds.meta, the path
            /// that PedContent's content.xml entries name after the mount. FilesDirectory and
            /// StreamDirectory are both 'x64'.
            /// </summary>
            public const string MetaRootDirectory = "common";
            public const string MetaSubDirectory = "data";
            public const string PedMetaFile = "peds.meta";
            public const string PedStreamRpf = "peds.rpf";
            public const string RootManifestFile = "content.xml";
            public const string StreamDirectory = "x64";
            public const string UpdateRpf = "update.rpf";
        }

        public static class Suffix
        {
            public const string Pistol = "_pistol";
            public const string Rifle = "_rifle";
            public const string SMG = "_smg";
            public const string Shotgun = "_shotgun";
            public const string Sniper = "_sniper";
            public const string Wep = "_wep";
        }

        public static class TempDirs
        {
            public const string AppTempPrefix = "gta5mm_weapon_";
        }

        public static class VanillaPeds
        {
            // Ped component drawables, skipped when a pack is named after its first .ydd.
            public static readonly IEnumerable<string> ComponentPrefixes = new[] { "head_", "berd_", "hair_", "uppr_", "lowr_", "hand_", "feet_", "teef_", "accs_", "task_", "decl_", "jbib_", "p_" };
            /// <summary>
            /// Uses the same lazy, trimming capture as PedContent.DeviceNameRegex:
            /// '&lt;nameHash&gt; mypack &lt;/nameHash&gt;' gives 'mypack'.
            /// </summary>
            public const string DlcNameRegex = @"<nameHash>\s*([^<]+?)\s*</nameHash>";
            public const string PlayersDlcPathPrefix = "dlcpacks:/";
            public const string PlayersDlcPathSuffix = "/";
            // The pack's setup2.xml: its presence marks a DLC archive; it holds nameHash and deviceName.
            public const string SetupXmlFileName = "setup2.xml";
        }

        public static class WeaponModIds
        {
            // Appended to two log lines after "(N files)"; nothing to add.
            public const string Unknown = "";
        }
    }
}
