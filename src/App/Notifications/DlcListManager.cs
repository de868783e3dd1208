using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;

namespace App.Notifications
{
    /// <summary>
    /// Edits the game's list of DLC packs, common/data/dlclist.xml inside update.rpf. The list is read
    /// from mods/update/update.rpf when that copy exists (the game then uses it) and from
    /// update/update.rpf otherwise. Every change is written to the mods copy, which is first made from
    /// update/update.rpf when missing, so the game's own archive stays as shipped. EnableDlcAsync
    /// registers a pack as AddDlcListEntryAsync does; RemoveDlcListEntriesAsync returns how many lines
    /// went; RepairDlcListAsync repairs a list that is not valid XML.
    /// Failures (no archive, an encrypted archive, no list inside) are logged and give false, zero,
    /// an empty text or an empty list.
    /// </summary>
    public class DlcListManager : IDlcListService
    {
        private const string ListFolder = "common";
        private const string ListSubFolder = "data";
        private const string ListFileName = "dlclist.xml";

        // One <Item> line with the spaces around it, so that a removal takes the whole line.
        private static readonly Regex ItemLine = new Regex(@"[ \t]*<Item>\s*([^<]*?)\s*</Item>[ \t]*(?:\r?\n)?", RegexOptions.IgnoreCase);
        // A pack path wherever it stands, used to salvage entries from a broken list.
        private static readonly Regex PackPath = new Regex(@"(?:dlcpacks|platform):/[^<>\s""']*", RegexOptions.IgnoreCase);

        private readonly ILogger _logger;

        public DlcListManager(ILogger logger)
        {
            _logger = logger;
        }

        public Task<string> ReadDlcListTextAsync(string gamePath)
        {
            return Task.Run(() => ReadDlcList(gamePath) ?? string.Empty);
        }

        public Task<List<DlcEntry>> GetDlcEntriesAsync(string gamePath)
        {
            return Task.Run(() =>
            {
                var entries = new List<DlcEntry>();
                string text = ReadDlcList(gamePath);
                if (text == null) return entries;

                var listed = ItemLine.Matches(text).Select(m => PackName(m.Groups[1].Value)).Where(n => n.Length > 0).ToList();
                var listedSet = new HashSet<string>(listed, StringComparer.OrdinalIgnoreCase);
                string modsPacks = Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks");
                string gamePacks = Path.Combine(gamePath, "update", "x64", "dlcpacks");
                var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (Directory.Exists(gamePacks))
                    folders.UnionWith(Directory.GetDirectories(gamePacks).Select(Path.GetFileName));

                // Every pack folder under the mods dlcpacks is an entry, registered or not.
                if (Directory.Exists(modsPacks))
                {
                    foreach (string dir in Directory.GetDirectories(modsPacks))
                    {
                        string name = Path.GetFileName(dir);
                        folders.Add(name);
                        bool registered = listedSet.Contains(name);
                        entries.Add(new DlcEntry
                        {
                            Name = name,
                            SpawnName = name,
                            IsEnabled = registered,
                            ExistsInFolder = true,
                            ExistsInDlclist = registered,
                            SizeBytes = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length),
                            ModifiedDate = Directory.GetLastWriteTime(dir)
                        });
                    }
                }

                // Listed packs whose folder is in neither dlcpacks are entries too (orphans).
                foreach (string name in listed.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    if (folders.Contains(name)) continue;
                    entries.Add(new DlcEntry { Name = name, SpawnName = name, ExistsInFolder = false, ExistsInDlclist = true });
                }
                return entries;
            });
        }

        /// <summary>Never called; registers the pack like AddDlcListEntryAsync.</summary>
        public Task<bool> EnableDlcAsync(string gamePath, string dlcName)
        {
            return AddDlcListEntryAsync(gamePath, dlcName);
        }

        /// <summary>
        /// Registers the pack: inserts &lt;Item&gt;dlcpacks:/name/&lt;/Item&gt; before &lt;/Paths&gt;. A pack
        /// already listed (under any prefix, ignoring case) is left as it is and gives true.
        /// </summary>
        public Task<bool> AddDlcListEntryAsync(string gamePath, string dlcName)
        {
            return Task.Run(() =>
            {
                string name = PackName(dlcName);
                string text = ReadDlcList(gamePath);
                if (text == null || name.Length == 0) return false;
                if (ItemLine.Matches(text).Any(m => string.Equals(PackName(m.Groups[1].Value), name, StringComparison.OrdinalIgnoreCase)))
                    return true;

                int close = text.LastIndexOf("</Paths>", StringComparison.OrdinalIgnoreCase);
                if (close < 0)
                {
                    _logger.LogError("Lỗi phân tích dlclist.xml: </Paths> not found");
                    return false;
                }
                string item = new DlcEntry { Name = name }.FullXmlLine;
                string newLine = text.Contains("\r\n") ? "\r\n" : "\n";
                int lineStart = text.LastIndexOf('\n', close) + 1;
                string indent = text.Substring(lineStart, close - lineStart);
                // On its own line the item gets a line one level deeper than </Paths>.
                text = indent.Trim().Length == 0
                    ? text.Insert(lineStart, indent + "\t" + item + newLine)
                    : text.Insert(close, item);

                string archive = WriteDlcList(gamePath, text);
                if (archive == null) return false;
                _logger.LogSuccess("🎉 [CodeWalker] ĐÃ CHÈN '" + item + "' THÀNH CÔNG VÀO TRƯỚC </Paths> TRONG '" + archive + "'!");
                return true;
            });
        }

        /// <summary>
        /// Unregisters the pack: removes every item naming it. True when the list no longer holds
        /// it, including when it was not listed.
        /// </summary>
        public Task<bool> RemoveDlcListEntryAsync(string gamePath, string dlcName)
        {
            return Task.Run(() => RemoveEntries(gamePath, new[] { dlcName }) >= 0);
        }

        /// <summary>Removes the items of all the named packs and returns how many lines were removed.</summary>
        public Task<int> RemoveDlcListEntriesAsync(string gamePath, IEnumerable<string> dlcNames)
        {
            return Task.Run(() => Math.Max(0, RemoveEntries(gamePath, dlcNames)));
        }

        /// <summary>
        /// Never called; copies a pack folder into mods/update/x64/dlcpacks under its own name and
        /// registers it. An existing folder is only written over when overwrite is set.
        /// </summary>
        public async Task<bool> ImportDlcAsync(string gamePath, string sourcePath, bool overwrite)
        {
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    _logger.LogWarning("DLC folder not found: " + sourcePath);
                    return false;
                }
                string name = Path.GetFileName(sourcePath.TrimEnd('\\', '/'));
                string target = Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks", name);
                if (Directory.Exists(target) && !overwrite)
                {
                    _logger.LogWarning("DLC folder already exists: " + target);
                    return false;
                }
                await Task.Run(() => DlcPackManager.CopyDirectoryTree(sourcePath, target, overwrite));
                return await AddDlcListEntryAsync(gamePath, name);
            }
            catch (Exception ex)
            {
                _logger.LogError("DLC import failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Repairs a list that is not valid XML or has no &lt;Paths&gt;: every pack path found in the
        /// text is kept once, in order, and the list is written again in the game's layout. A valid
        /// list is left as it is and gives true; a text with no pack path at all is not written.
        /// </summary>
        public Task<bool> RepairDlcListAsync(string gamePath)
        {
            return Task.Run(() =>
            {
                string text = ReadDlcList(gamePath);
                if (text == null) return false;
                try
                {
                    if (XDocument.Parse(text.TrimStart('\uFEFF')).Root?.Element("Paths") != null) return true;
                    _logger.LogWarning("Lỗi phân tích dlclist.xml: <Paths> not found");
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Lỗi phân tích dlclist.xml: " + ex.Message);
                }

                var paths = PackPath.Matches(text)
                    .Select(m => m.Value.TrimEnd('/') + "/")
                    .Where(p => PackName(p).Length > 0)
                    .GroupBy(PackName, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .ToList();
                if (paths.Count == 0)
                {
                    _logger.LogError("dlclist.xml holds no DLC pack path to keep; it was not rewritten.");
                    return false;
                }

                var repaired = new StringBuilder();
                repaired.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n\r\n<SMandatoryPacksData>\r\n\t<Paths>\r\n");
                foreach (string path in paths) repaired.Append("\t\t<Item>").Append(path).Append("</Item>\r\n");
                repaired.Append("\t</Paths>\r\n</SMandatoryPacksData>\r\n");
                return WriteDlcList(gamePath, repaired.ToString()) != null;
            });
        }

        /// <summary>Removes the items naming any of the packs; the count removed, or -1 when the list could not be read or written.</summary>
        private int RemoveEntries(string gamePath, IEnumerable<string> dlcNames)
        {
            var names = new HashSet<string>(dlcNames.Select(PackName).Where(n => n.Length > 0), StringComparer.OrdinalIgnoreCase);
            try
            {
                string text = ReadDlcList(gamePath);
                if (text == null) return -1;
                int removed = 0;
                string edited = ItemLine.Replace(text, m =>
                {
                    if (!names.Contains(PackName(m.Groups[1].Value))) return m.Value;
                    removed++;
                    return string.Empty;
                });
                if (removed == 0) return 0;
                string archive = WriteDlcList(gamePath, edited);
                if (archive == null) return -1;
                _logger.LogInfo("Removed " + removed + " dlclist.xml line(s) for " + string.Join(", ", names) + " in '" + archive + "'");
                return removed;
            }
            catch (Exception ex)
            {
                _logger.LogError("Lỗi khi gỡ " + string.Join(", ", names) + " khỏi dlclist.xml: " + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>
        /// The pack name of an item or of a caller's name: "dlcpacks:/mycar/",
        /// "platform:/dlcPacks/mpBeach/" and "mycar" give "mycar", "mpBeach" and "mycar".
        /// </summary>
        private static string PackName(string value)
        {
            string trimmed = (value ?? string.Empty).Trim().TrimEnd('/', '\\');
            int cut = Math.Max(trimmed.LastIndexOf('/'), trimmed.LastIndexOf(':'));
            return trimmed.Substring(cut + 1).Trim();
        }

        private static string ModsArchivePath(string gamePath) => Path.Combine(gamePath, "mods", "update", "update.rpf");

        private static string GameArchivePath(string gamePath) => Path.Combine(gamePath, "update", "update.rpf");

        /// <summary>The list text from the archive the game uses, or null (logged) when it cannot be read.</summary>
        private string ReadDlcList(string gamePath)
        {
            if (string.IsNullOrWhiteSpace(gamePath)) return null;
            try
            {
                string archivePath = File.Exists(ModsArchivePath(gamePath)) ? ModsArchivePath(gamePath) : GameArchivePath(gamePath);
                RpfFile rpf = OpenArchive(gamePath, archivePath);
                if (rpf == null) return null;
                RpfFileEntry entry = rpf.Root.Directories.FirstOrDefault(d => d.NameLower == ListFolder)?
                    .Directories.FirstOrDefault(d => d.NameLower == ListSubFolder)?
                    .Files.FirstOrDefault(f => f.NameLower == ListFileName);
                if (entry == null)
                {
                    _logger.LogError(ListFolder + "/" + ListSubFolder + "/" + ListFileName + " not found in " + archivePath);
                    return null;
                }
                byte[] data = rpf.ExtractFile(entry);
                if (data == null)
                {
                    _logger.LogError("Cannot extract " + ListFileName + " from " + archivePath);
                    return null;
                }
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex)
            {
                _logger.LogError("Lỗi phân tích dlclist.xml: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the list into the mods copy, making that copy from the game's archive first when it
        /// is missing. Returns the archive written, or null (logged).
        /// </summary>
        private string WriteDlcList(string gamePath, string text)
        {
            string archivePath = ModsArchivePath(gamePath);
            try
            {
                if (!File.Exists(archivePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(archivePath));
                    File.Copy(GameArchivePath(gamePath), archivePath);
                    _logger.LogInfo("Created the mods copy of update.rpf: " + archivePath);
                }
                RpfFile rpf = OpenArchive(gamePath, archivePath);
                if (rpf == null) return null;
                RpfDirectoryEntry dataDir = RpfFile.CreateDirectory(RpfFile.CreateDirectory(rpf.Root, ListFolder), ListSubFolder);
                RpfFile.CreateFile(dataDir, ListFileName, Encoding.UTF8.GetBytes(text), true);
                _logger.LogSuccess("🎉 [CodeWalker] Đã lưu thành công dlclist.xml vào bên trong '" + archivePath + "'!");
                return archivePath;
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot write " + ListFileName + " into " + archivePath + ": " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>Opens and scans an archive; null (logged) when it is missing or cannot be read, e.g. encrypted.</summary>
        private RpfFile OpenArchive(string gamePath, string archivePath)
        {
            if (!File.Exists(archivePath))
            {
                _logger.LogError("Không tìm thấy file RPF gốc tại: " + archivePath);
                return null;
            }
            GTA5Keys.EnsureLoaded(gamePath, new GameInstallInfo { GamePath = gamePath }.IsEnhanced, null, _ => { }, message => _logger.LogWarning(message));
            var rpf = new RpfFile(archivePath, Path.GetFileName(archivePath));
            string error = null;
            rpf.ScanStructure(null, message => error ??= message);
            if (rpf.Root == null)
            {
                _logger.LogError("Cannot read " + archivePath + ": " + (error ?? "unknown error"));
                return null;
            }
            return rpf;
        }
    }
}
