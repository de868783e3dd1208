/*
 * Reads vehicle handling data from a handling file, a folder, a mod archive or an RPF archive,
 * edits values in the XML text and writes it back or exports it. A load walks
 * LoadHandlingFromPathAsync → FindInFolder/LoadFromArchive/LoadFromRpf/LoadFromFile and yields a
 * HandlingContainerResult whose ContainerType, SourceFilePath, InternalHandlingPathInRpf and
 * InnerRpfPath decide how a later save or export writes. ApplyChangesToXml then patches the loaded
 * RawXmlContent for one vehicle, and SaveHandlingAsync or an export writes the result. The Fields
 * table is the single list of values that parsing and editing both use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// HandlingService over files: a handling.meta/.xml, a folder or mod archive (.zip, .rar, .7z, .oiv)
/// that holds one, or an RPF archive (nested archives too) read and written through the archive
/// library. Every <c>&lt;Item type="CHandlingData"&gt;</c> becomes one HandlingItemModel.
/// </summary>
public class HandlingFileService : HandlingService
{
    /// <summary>
    /// Only Item elements whose type attribute equals this, ignoring case, are treated as vehicles.
    /// </summary>
    private const string HandlingItemType = "CHandlingData";
    /// <summary>
    /// Every write in this class uses this encoding, so written files carry no byte order mark.
    /// </summary>
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

    /// <summary>An edited model value and its element in the item, written as value="…" (invariant).</summary>
    private sealed record Field(string Element, Func<HandlingItemModel, string> Read, Action<HandlingItemModel, string> Write);

    /// <summary>
    /// Parsing (ParseItem) and patching (ApplyChangesToXml) both loop over this table, so a value
    /// added here is read and written with no other change; nInitialDriveGears is the one integer
    /// field and is built by hand instead of through Float.
    /// </summary>
    private static readonly Field[] Fields =
    {
        Float("fMass", m => m.Mass, (m, v) => m.Mass = v),
        Float("fInitialDriveForce", m => m.InitialDriveForce, (m, v) => m.InitialDriveForce = v),
        Float("fInitialDriveMaxFlatVel", m => m.InitialDriveMaxFlatVel, (m, v) => m.InitialDriveMaxFlatVel = v),
        Float("fDriveBiasFront", m => m.DriveBiasFront, (m, v) => m.DriveBiasFront = v),
        new Field("nInitialDriveGears", m => m.InitialDriveGears.ToString(CultureInfo.InvariantCulture),
            (m, s) => { if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) m.InitialDriveGears = n; }),
        Float("fBrakeForce", m => m.BrakeForce, (m, v) => m.BrakeForce = v),
        Float("fBrakeBiasFront", m => m.BrakeBiasFront, (m, v) => m.BrakeBiasFront = v),
        Float("fTractionCurveMax", m => m.TractionCurveMax, (m, v) => m.TractionCurveMax = v),
        Float("fTractionCurveMin", m => m.TractionCurveMin, (m, v) => m.TractionCurveMin = v),
        Float("fTractionBiasFront", m => m.TractionBiasFront, (m, v) => m.TractionBiasFront = v),
        Float("fSteeringLock", m => m.SteeringLock, (m, v) => m.SteeringLock = v),
        Float("fSuspensionForce", m => m.SuspensionForce, (m, v) => m.SuspensionForce = v),
        Float("fCollisionDamageMult", m => m.CollisionDamageMult, (m, v) => m.CollisionDamageMult = v),
        Float("fDeformationDamageMult", m => m.DeformationDamageMult, (m, v) => m.DeformationDamageMult = v),
    };

    private readonly ILogger _logger;

    public HandlingFileService(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Builds a float Field: the model value is formatted with the invariant culture, and text that
    /// fails to parse leaves the model untouched, e.g. value="abc" keeps the default.
    /// </summary>
    private static Field Float(string element, Func<HandlingItemModel, float> get, Action<HandlingItemModel, float> set) =>
        new Field(element, m => get(m).ToString(CultureInfo.InvariantCulture),
            (m, s) => { if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) set(m, v); });

    // ---------------------------------------------------------------- installed packs

    public override Task<IEnumerable<SupportInfo>> GetInstalledAddonsAsync(string gamePath)
    {
        return Task.Run<IEnumerable<SupportInfo>>(() =>
        {
            var addons = new List<SupportInfo>();
            // Only packs under the mods folder are searched.
            string packsDir = Path.Combine(gamePath, "mods", "update", "x64", "dlcpacks");
            if (!Directory.Exists(packsDir))
                return addons;

            // Sorted ignoring case so the list order does not depend on the file system.
            foreach (string packDir in Directory.GetDirectories(packsDir).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                string rpfPath = Path.Combine(packDir, "dlc.rpf");
                if (!File.Exists(rpfPath))
                    continue;
                // Packs that cannot be read (encrypted ones) are left out of the list.
                var rpf = OpenRpf(rpfPath, out _);
                // HandlingEntries is lazy, so Any stops at the first handling file found instead
                // of walking every nested archive.
                if (rpf != null && HandlingEntries(rpf).Any())
                    addons.Add(new SupportInfo { Headline = Path.GetFileName(packDir), Phone = rpfPath });
            }
            return addons;
        });
    }

    // ---------------------------------------------------------------- loading

    public override Task<HandlingContainerResult> LoadHandlingFromPathAsync(string filePath)
    {
        return Task.Run(() =>
        {
            // A directory is checked first because its path may also end in an extension such as
            // .rpf.
            if (Directory.Exists(filePath))
                return FindInFolder(filePath) ?? new HandlingContainerResult { SourceFilePath = filePath };

            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            if (ext == ".rpf")
                return LoadFromRpf(filePath);
            if (ext == ".oiv" || ArchiveExtractor.IsArchive(filePath))
                return LoadFromArchive(filePath);
            return LoadFromFile(filePath);
        });
    }

    /// <summary>
    /// The archive is unpacked into a working folder. An .rpf found there stays on disk as
    /// InnerRpfPath (export to a new dlc.rpf starts from it); otherwise the folder is removed.
    /// </summary>
    private HandlingContainerResult LoadFromArchive(string archivePath)
    {
        // A fresh GUID-named folder per call keeps two loads from unpacking into the same place.
        string workDir = Path.Combine(Path.GetTempPath(), $"gta5mm_handling_{Guid.NewGuid():N}");
        ArchiveExtractor.ExtractArchive(archivePath, workDir);
        var found = FindInFolder(workDir);
        if (found == null)
        {
            TryDeleteDirectory(workDir);
            return new HandlingContainerResult { SourceFilePath = archivePath, ContainerType = "archive" };
        }

        // An RPF result keeps its work folder: InternalHandlingPathInRpf is relative to the
        // extracted .rpf, and ExportToNewRpfAsync later copies that file.
        if (found.ContainerType == "rpf")
        {
            found.InnerRpfPath = found.SourceFilePath;
        }
        else
        {
            // For a loose file the work folder can go, so only the file's path inside the archive
            // is kept, with '/' separators, e.g. "mod/data/handling.meta".
            found.InternalHandlingPathInRpf = Path.GetRelativePath(workDir, found.SourceFilePath).Replace('\\', '/');
            TryDeleteDirectory(workDir);
        }
        // The caller sees the archive itself as the source, which makes SaveHandlingAsync refuse
        // to write over it.
        found.SourceFilePath = archivePath;
        found.ContainerType = "archive";
        return found;
    }

    /// <summary>First .rpf holding handling data, else the first handling .meta/.xml file; null when none.</summary>
    private HandlingContainerResult? FindInFolder(string folder)
    {
        // Sorting makes the choice deterministic when several candidates exist; RPFs are tried
        // before loose files.
        var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        foreach (string rpfPath in files.Where(f => f.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase)))
        {
            var result = LoadFromRpf(rpfPath);
            if (result.Vehicles.Count > 0)
                return result;
        }
        foreach (string metaPath in files.Where(f => IsHandlingFileName(Path.GetFileName(f))))
        {
            // A broken XML file is logged and skipped so the search goes on to the next candidate.
            try
            {
                var result = LoadFromFile(metaPath);
                if (result.Vehicles.Count > 0)
                    return result;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Bỏ qua '{Path.GetFileName(metaPath)}': {ex.Message}");
            }
        }
        return null;
    }

    private static HandlingContainerResult LoadFromFile(string path)
    {
        string xml = File.ReadAllText(path);
        return new HandlingContainerResult
        {
            SourceFilePath = path,
            ContainerType = Path.GetExtension(path).Equals(".xml", StringComparison.OrdinalIgnoreCase) ? "xml" : "meta",
            InternalHandlingPathInRpf = Path.GetFileName(path),
            RawXmlContent = xml,
            Vehicles = ParseVehicles(xml),
        };
    }

    private HandlingContainerResult LoadFromRpf(string rpfPath)
    {
        // Returned with no vehicles whenever the archive cannot be read or holds no usable
        // handling entry.
        var empty = new HandlingContainerResult { SourceFilePath = rpfPath, ContainerType = "rpf" };
        var rpf = OpenRpf(rpfPath, out string? error);
        if (rpf == null)
        {
            _logger.LogWarning($"Không đọc được RPF '{Path.GetFileName(rpfPath)}': {error}");
            return empty;
        }

        foreach (var entry in HandlingEntries(rpf))
        {
            // Entries that cannot be extracted are skipped rather than failing the load.
            byte[]? data = entry.File.ExtractFile(entry);
            if (data == null)
                continue;
            string xml;
            // The reader detects a byte order mark, so UTF-8 and UTF-16 entries both decode;
            // ParseDocument also strips a leftover BOM character.
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                xml = reader.ReadToEnd();
            try
            {
                var vehicles = ParseVehicles(xml);
                // A handling file with no CHandlingData item does not count; the next entry is
                // tried.
                if (vehicles.Count == 0)
                    continue;
                return new HandlingContainerResult
                {
                    SourceFilePath = rpfPath,
                    ContainerType = "rpf",
                    InternalHandlingPathInRpf = InternalPath(entry),
                    RawXmlContent = xml,
                    Vehicles = vehicles,
                };
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Bỏ qua '{entry.Name}' trong '{Path.GetFileName(rpfPath)}': {ex.Message}");
            }
        }
        return empty;
    }

    /// <summary>
    /// Throws when the XML does not parse; callers that search several candidates catch it.
    /// </summary>
    private static List<HandlingItemModel> ParseVehicles(string xml) =>
        HandlingItems(ParseDocument(xml)).Select(ParseItem).ToList();

    private static XDocument ParseDocument(string xml) => XmlHelpers.ParseXml(xml.TrimStart('\uFEFF'));

    private static IEnumerable<XElement> HandlingItems(XDocument doc) =>
        doc.Descendants("Item").Where(e => string.Equals((string?)e.Attribute("type"), HandlingItemType, StringComparison.OrdinalIgnoreCase));

    /// <summary>Values missing from the item keep the model's defaults.</summary>
    private static HandlingItemModel ParseItem(XElement item)
    {
        var model = new HandlingItemModel();
        // A missing or blank handlingName keeps the model's default name.
        string? name = item.Element("handlingName")?.Value.Trim();
        if (!string.IsNullOrEmpty(name))
            model.HandlingName = name;
        foreach (var field in Fields)
        {
            string? value = (string?)item.Element(field.Element)?.Attribute("value");
            if (value != null)
                field.Write(model, value.Trim());
        }
        // The compact form is stored so ApplyChangesToXml can find the item again by exact text
        // when the name was changed.
        model.RawXmlBlock = item.ToString(SaveOptions.DisableFormatting);
        return model;
    }

    // ---------------------------------------------------------------- editing

    /// <summary>
    /// The vehicle's item is found by handlingName, else by its RawXmlBlock. Only the values that
    /// differ from what the item holds are written (a missing element is added), so untouched
    /// values keep their text; with nothing to change the XML comes back as it was.
    /// </summary>
    public override string ApplyChangesToXml(string rawXml, HandlingItemModel vehicle)
    {
        var doc = ParseDocument(rawXml);
        var items = HandlingItems(doc).ToList();
        // Name match is tried first, trimmed and ignoring case; the RawXmlBlock match catches a
        // vehicle whose HandlingName was edited in the model, since the stored block still holds
        // the old name.
        var item = items.FirstOrDefault(i => string.Equals(i.Element("handlingName")?.Value.Trim(), vehicle.HandlingName, StringComparison.OrdinalIgnoreCase))
                   ?? items.FirstOrDefault(i => i.ToString(SaveOptions.DisableFormatting) == vehicle.RawXmlBlock);
        if (item == null)
        {
            _logger.LogWarning($"Không tìm thấy xe '{vehicle.HandlingName}' trong handling.meta, không có gì được thay đổi.");
            return rawXml;
        }

        // Comparing against the item reparsed with the same Fields means both sides are formatted
        // alike: an XML value "1500.0" parses to 1500 and reads back "1500", so a model mass of
        // 1500 compares equal and the original text stays.
        var current = ParseItem(item);
        bool changed = false;
        var nameElement = item.Element("handlingName");
        // The name is written only into an existing handlingName element; none is created.
        if (nameElement != null && current.HandlingName != vehicle.HandlingName)
        {
            nameElement.Value = vehicle.HandlingName;
            changed = true;
        }
        foreach (var field in Fields)
        {
            string value = field.Read(vehicle);
            if (value == field.Read(current))
                continue;
            var element = item.Element(field.Element);
            if (element == null)
            {
                element = new XElement(field.Element);
                // Placed after the last element with the same indentation.
                var last = item.Elements().LastOrDefault();
                if (last == null)
                    item.Add(element);
                else
                    last.AddAfterSelf(new XText((last.PreviousNode as XText)?.Value ?? string.Empty), element);
            }
            element.SetAttributeValue("value", value);
            changed = true;
        }
        if (!changed)
            return rawXml;

        // The whitespace after the declaration is kept as a node of the document when there was any.
        string declaration = doc.Declaration == null ? string.Empty : doc.Declaration + (doc.FirstNode is XText ? string.Empty : "\n");
        return declaration + doc.ToString(SaveOptions.DisableFormatting);
    }

    // ---------------------------------------------------------------- writing

    /// <summary>
    /// Writes over the source: the .meta/.xml file, or the handling entry inside the .rpf. The file
    /// on disk is first copied to "&lt;name&gt;.bak". A mod archive (.zip/.rar/.7z) is not rewritten.
    /// </summary>
    public override Task<bool> SaveHandlingAsync(HandlingContainerResult container, string updatedXml)
    {
        return Task.Run(() =>
        {
            // An unpacked .zip, .rar, .7z or .oiv cannot be repacked here, so the user is pointed
            // to the export actions.
            if (container.ContainerType == "archive")
            {
                _logger.LogWarning($"Không thể lưu đè vào gói nén '{Path.GetFileName(container.SourceFilePath)}'. Hãy xuất ra handling.meta hoặc dlc.rpf mới.");
                return false;
            }

            // The backup is overwritten on each save, so it holds the state before the latest save
            // only; it is made before the write, so it exists even when the RPF write fails.
            File.Copy(container.SourceFilePath, container.SourceFilePath + ".bak", true);
            if (container.ContainerType == "rpf")
            {
                if (!WriteIntoRpf(container.SourceFilePath, container.InternalHandlingPathInRpf, updatedXml))
                    return false;
            }
            else
            {
                // Any other container type is written as plain text at SourceFilePath.
                File.WriteAllText(container.SourceFilePath, updatedXml, Utf8NoBom);
            }
            _logger.LogInfo($"Đã lưu handling vào '{container.SourceFilePath}'.");
            return true;
        });
    }

    public override async Task<bool> ExportHandlingMetaAsync(string outputPath, string updatedXml)
    {
        // Write errors are not caught here and reach the caller as a faulted task.
        await File.WriteAllTextAsync(outputPath, updatedXml, Utf8NoBom);
        _logger.LogInfo($"Đã xuất handling.meta ra '{outputPath}'.");
        return true;
    }

    /// <summary>
    /// The new dlc.rpf is a copy of the source pack (InnerRpfPath, else SourceFilePath), so it
    /// keeps the pack's own setup and content files, with the handling entry replaced.
    /// </summary>
    public override Task<bool> ExportToNewRpfAsync(HandlingContainerResult container, string outputRpfPath, string updatedXml)
    {
        return Task.Run(() =>
        {
            // InnerRpfPath is set only for an RPF found inside a mod archive; otherwise the loaded
            // file itself must be an .rpf, so a loose handling file or an archive holding only a
            // meta file is refused below.
            string? sourceRpf = container.InnerRpfPath ?? container.SourceFilePath;
            if (string.IsNullOrEmpty(sourceRpf) || !sourceRpf.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase) || !File.Exists(sourceRpf))
            {
                _logger.LogWarning("Nguồn nạp không phải tệp RPF, không thể xuất dlc.rpf mới.");
                return false;
            }

            // File.Copy onto the same path throws, so exporting to the source's own path skips the
            // copy and edits that file in place.
            if (!string.Equals(Path.GetFullPath(sourceRpf), Path.GetFullPath(outputRpfPath), StringComparison.Ordinal))
                File.Copy(sourceRpf, outputRpfPath, true);
            if (!WriteIntoRpf(outputRpfPath, container.InternalHandlingPathInRpf, updatedXml))
                return false;
            _logger.LogInfo($"Đã xuất dlc.rpf mới ra '{outputRpfPath}'.");
            return true;
        });
    }

    /// <summary>
    /// Writes the XML at internalPath ("common/data/handling.meta"; a segment naming a nested
    /// archive steps into it), replacing the entry there. Missing folders are created.
    /// </summary>
    private bool WriteIntoRpf(string rpfPath, string internalPath, string xml)
    {
        var rpf = OpenRpf(rpfPath, out string? error);
        if (rpf == null)
        {
            _logger.LogError($"Không mở được RPF '{Path.GetFileName(rpfPath)}': {error}");
            return false;
        }

        // Every segment but the last is a folder or a nested archive; the last is the file name.
        string[] parts = internalPath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        RpfDirectoryEntry dir = rpf.Root!;
        foreach (string part in parts.Take(parts.Length - 1))
        {
            string lower = part.ToLowerInvariant();
            // A nested archive matches only when its entry sits directly in the current folder, so
            // a same-named archive elsewhere is not picked; stepping into its Root mirrors the
            // path InternalPath builds.
            var nested = dir.File.Children?.FirstOrDefault(c => c.ParentFileEntry?.Parent == dir && c.NameLower == lower);
            dir = nested?.Root ?? RpfFile.CreateDirectory(dir, part);
        }
        RpfFile.CreateFile(dir, parts[parts.Length - 1], Utf8NoBom.GetBytes(xml), true);
        return true;
    }

    // ---------------------------------------------------------------- archive helpers

    private static RpfFile? OpenRpf(string rpfPath, out string? error)
    {
        // Only the first scan error is kept, as the one most likely to explain the failure.
        string? firstError = null;
        var rpf = new RpfFile(rpfPath, Path.GetFileName(rpfPath));
        rpf.ScanStructure(null, e => firstError ??= e);
        error = firstError;
        // A scan that could not build a root, as with an encrypted archive, is treated as
        // unreadable.
        return rpf.Root == null ? null : rpf;
    }

    /// <summary>Handling files in the archive, then in its nested archives.</summary>
    private static IEnumerable<RpfFileEntry> HandlingEntries(RpfFile rpf)
    {
        // Entries of this archive are yielded first, then each nested archive's entries
        // depth-first, so LoadFromRpf prefers a top-level handling file.
        foreach (var entry in rpf.AllEntries?.OfType<RpfFileEntry>() ?? Enumerable.Empty<RpfFileEntry>())
        {
            if (IsHandlingFileName(entry.Name))
                yield return entry;
        }
        foreach (var child in rpf.Children ?? new List<RpfFile>())
        {
            foreach (var entry in HandlingEntries(child))
                yield return entry;
        }
    }

    /// <summary>handling.meta, handling.xml and names such as "vehiclehandling.meta".</summary>
    private static bool IsHandlingFileName(string name) =>
        name.Contains("handling", StringComparison.OrdinalIgnoreCase) &&
        (name.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));

    /// <summary>The entry's path from the top archive's root, '/'-separated, nested archive names included.</summary>
    private static string InternalPath(RpfEntry entry)
    {
        // Example: handling.meta in common/data of dlc.rpf, which sits in folder x64 of the top
        // archive. The walk collects handling.meta, data, common; at the nested root it jumps to
        // the dlc.rpf entry and collects dlc.rpf, then x64; at the top root the jump finds no
        // parent entry and the loop ends, giving "x64/dlc.rpf/common/data/handling.meta".
        var parts = new List<string>();
        RpfEntry? current = entry;
        while (current != null)
        {
            if (current.Parent == null)
            {
                // The root of a nested archive continues at that archive's entry in its parent.
                current = current.File.ParentFileEntry;
                // The root's own name is not added; only the archive entry's name is.
                continue;
            }
            parts.Insert(0, current.Name);
            current = current.Parent;
        }
        return string.Join("/", parts);
    }

    private static void TryDeleteDirectory(string path)
    {
        // Failure to remove a temporary folder is ignored so it never fails a load.
        try
        {
            Directory.Delete(path, true);
        }
        catch
        {
        }
    }
}
