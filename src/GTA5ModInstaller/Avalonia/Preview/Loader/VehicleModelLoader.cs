/*
 * Builds previewable 3D models of vehicle, ped and weapon mods from a folder, a .zip/.rar/.7z
 * archive, an .rpf package or a single file. Each public entry point first fills a
 * case-insensitive map from file name (or in-archive path) to a getter for its bytes. It then
 * hands that map to Vehicle, Ped or Weapon, which parse the drawables with CodeWalker. MakePiece
 * and MakeMesh turn each drawable into transformed triangle meshes with bounds, and these are
 * merged into the pieces of a WeaponModel. A TextureLibrary created per load resolves shader
 * textures against the .ytd dictionaries in the same map and decodes each texture/palette pair
 * once. Ped loading first seeds a process-wide hash-to-name index, and the Ped and Weapon paths
 * hand off to Vehicle when they find only fragment files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using App.Notifications;
using CodeWalker.GameFiles;
using CodeWalker.Utils;
using SharpCompress.Archives;
using Matrix = SharpDX.Matrix;
using GTA5ModInstaller.Avalonia.Preview.Model;
using GTA5ModInstaller.Avalonia.Preview.Rpf;
using PreviewTexture = GTA5ModInstaller.Avalonia.Preview.Model.PreviewTexture;

namespace GTA5ModInstaller.Avalonia.Preview.Loader;

/// <summary>
/// Builds a WeaponModel from a vehicle .yft fragment. Vehicles are not a single Drawable but a
/// FragType: Drawable is the body, and PhysicsLODGroup.PhysicsLOD1.Children describes the
/// wheel and other skinned/rigid fragment drawables with their bone tags.
/// </summary>
public static class VehicleModelLoader
{
    /// <summary>
    /// Extensions that are gathered into the file map; every other file is skipped, except .rpf,
    /// which is opened and walked. Matching ignores case, so ".YFT" counts as well.
    /// </summary>
    private static readonly HashSet<string> ModelExt = new(StringComparer.OrdinalIgnoreCase) { ".yft", ".ytf", ".ytd", ".ydr", ".ydd" };

    /// <summary>Right-side wheel bone tags: mirror on X when placed from the physics bounds.</summary>
    private static readonly HashSet<ushort> RightWheels = new() { 26418, 5857, 5858, 5859, 26398 };

    /// <summary>Front wheel bone tags: fall back to the front drawable when missing.</summary>
    private static readonly HashSet<ushort> FrontWheels = new() { 27922, 26418 };

    /// <summary>All wheel bone tags (left/right front/rear).</summary>
    private static readonly HashSet<ushort> Wheels = new()
    {
        27922, 26418,
        29921, 29922, 29923,
        27902, 5857, 5858, 5859, 26398,
    };

    // Flat swatches for well-known material names whose texture cannot be resolved.
    private static readonly PreviewTexture Rubber = new(1, 1, new uint[] { 0xFF2B2B2D });
    private static readonly PreviewTexture Black = new(1, 1, new uint[] { 0xFF141416 });
    private static readonly PreviewTexture Glass = new(1, 1, new uint[] { 0x66283038 });

    // Shader parameter name hashes for the diffuse, plain colour and palette samplers.
    private static readonly uint Diffuse = 4059966321u;
    private static readonly uint Plain = 726757629u;
    private static readonly uint Palette = 2878898974u;

    /// <summary>
    /// Vehicle entry point. The path may be a folder (searched recursively), an .rpf, a
    /// .zip/.rar/.7z or a single .yft/.ytf. Any other path leaves the map empty, and the result is
    /// null. expectedSpawn is the first model name tried. Cancellation is checked per scanned file
    /// and surfaces as OperationCanceledException.
    /// </summary>
    public static WeaponModel? LoadFromPath(string path, string? expectedSpawn = null, CancellationToken ct = default)
    {
        // A blank path returns null before any disk access.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // Keys ignore case, so "Adder.yft" and "adder.YFT" collide. Under TryAdd the first one
        // added keeps the slot.
        var files = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);
        if (Directory.Exists(path))
        {
            // Subfolders are included, so a mod's nested stream folders contribute files under
            // their bare names.
            foreach (var file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
            {
                // Checked once per file, so a cancelled scan throws here rather than finishing the
                // folder.
                ct.ThrowIfCancellationRequested();
                var ext = Path.GetExtension(file);
                if (ModelExt.Contains(ext))
                {
                    // The getter reads the file only when a parser asks for it, so unused files
                    // are never read. A file removed before that call throws at read time.
                    files.TryAdd(Path.GetFileName(file), () => File.ReadAllBytes(file));
                }
                else if (ext.Equals(".rpf", StringComparison.OrdinalIgnoreCase))
                {
                    // Mod addons (shared/common!*.rpf) are the only place vehicles live.
                    ReadRpfEntries(file, files, ct);
                }
            }
        }
        else if (File.Exists(path) && path.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
        {
            // A lone .rpf is walked in place; a malformed one leaves the map empty and the result
            // null.
            ReadRpfEntries(path, files, ct);
        }
        else if (File.Exists(path) && (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".rar", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".7z", StringComparison.OrdinalIgnoreCase)))
        {
            // A fresh GUID-named folder, so concurrent previews never extract into the same place.
            var tempDir = Path.Combine(Path.GetTempPath(), $"prev_archive_{Guid.NewGuid():N}");
            // Any failure from here on is swallowed, and loading continues with whatever entries
            // were mapped before it.
            try
            {
                // A failure during extraction skips straight to the catch. The map is then still
                // empty, and the method returns null.
                ArchiveExtractor.ExtractArchive(path, tempDir);
                foreach (var f2 in Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories))
                {
                    ct.ThrowIfCancellationRequested();
                    var ext2 = Path.GetExtension(f2);
                    if (ext2 is not null && ModelExt.Contains(ext2))
                    {
                        var fn = Path.GetFileName(f2);
                        if (!string.IsNullOrEmpty(fn))
                        {
                            // The bytes are read now rather than lazily because the temp folder is
                            // deleted in finally. A getter pointing at the extracted file would
                            // fail once this method moves on.
                            var b = File.ReadAllBytes(f2);
                            files.TryAdd(fn, () => b);
                        }
                    }
                    else if (ext2 is not null && ext2.Equals(".rpf", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // The nested package is opened by its extracted path and walked before
                            // the folder is deleted. Its entries are copied into memory by
                            // WalkRpfArchive, so they survive the cleanup.
                            using var rpfArchive = RpfArchive.Open(f2!);
                            if (rpfArchive is not null)
                            {
                                WalkRpfArchive(rpfArchive, files, 0, ct);
                            }
                        }
                        catch { /* skip malformed nested rpf */ }
                    }
                }
            }
            catch (Exception)
            {
                /* Unreadable archive: preview whatever was gathered. */
            }
            finally
            {
                // A cleanup failure (for example a file still locked) is ignored; it must not hide
                // the preview result.
                try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { /* skip */ }
            }
        }
        else if (File.Exists(path) && (path.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase)))
        {
            // The chosen file goes in first, so a sibling with the same name cannot displace it.
            files.TryAdd(Path.GetFileName(path), () => File.ReadAllBytes(path));
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                // Only the same folder is scanned, not its subfolders, to pick up companion .ytd
                // textures and the other LOD fragment.
                foreach (var sibling in Directory.GetFiles(dir, "*.*"))
                {
                    var sibExt = Path.GetExtension(sibling);
                    if (ModelExt.Contains(sibExt))
                    {
                        files.TryAdd(Path.GetFileName(sibling), () => File.ReadAllBytes(sibling));
                    }
                }
            }
        }

        // The candidate order matters: Vehicle tries expectedSpawn before any name derived from
        // the files.
        var names = new List<string>();
        if (!string.IsNullOrWhiteSpace(expectedSpawn))
        {
            names.Add(expectedSpawn);
        }
        // Any .ydd means a ped replacement, which usually carries no .yft at all.
        if (files.Keys.Any(k => k.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase)))
        {
            // The ped route wins whenever any .ydd is present, even when an expected vehicle name
            // was given. Ped itself falls back to Vehicle when it finds no usable .ydd.
            return Ped(files, expectedSpawn, ct);
        }
        // Candidates are base names with a trailing "_hi", "-hi" or " hi" (any case) removed.
        // "adder_hi.yft" and "adder.yft" therefore both give "adder", and Distinct keeps a single
        // entry.
        names.AddRange(files.Keys
            .Where(k => k.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || k.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase))
            .Select(k => Regex.Replace(Path.GetFileNameWithoutExtension(k), @"[_\-\s]+hi$", "", RegexOptions.IgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase));
        // Vehicle returns null when no .yft/.ytf is mapped at all.
        return Vehicle(files, names, ct);
    }

    /// <summary>
    /// Loads a ped replacement's drawables from a folder, an archive, an .rpf or a single file.
    /// </summary>
    public static WeaponModel? LoadPedFromPath(string path, string expectedName, CancellationToken ct)
    {
        // A blank path returns null without touching the disk.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        // The same name-to-getter map as LoadFromPath, filled by the same four path kinds.
        var files = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);
        if (Directory.Exists(path))
        {
            foreach (var file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
            {
                // Checked per file so a long recursive scan can be abandoned.
                ct.ThrowIfCancellationRequested();
                var ext = Path.GetExtension(file);
                if (ModelExt.Contains(ext))
                {
                    // Indexer assignment means the last file of a given name found in the scan
                    // wins. LoadFromPath's TryAdd keeps the first instead.
                    files[Path.GetFileName(file)] = () => File.ReadAllBytes(file);
                }
                else if (ext is not null && ext.Equals(".rpf", StringComparison.OrdinalIgnoreCase))
                {
                    // Packages inside the folder are walked in place, and their entries overwrite
                    // same-named loose files.
                    ReadRpfEntries(file, files, ct);
                }
            }
        }
        else if (File.Exists(path) && (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".rar", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".7z", StringComparison.OrdinalIgnoreCase)))
        {
            // A unique temp folder per call keeps parallel loads apart.
            var tempDir = Path.Combine(Path.GetTempPath(), $"nexus_ped_view_{Guid.NewGuid():N}");
            try
            {
                // The target folder is created before extraction starts.
                Directory.CreateDirectory(tempDir);
                ArchiveExtractor.ExtractArchive(path, tempDir);
                foreach (var f2 in Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories))
                {
                    ct.ThrowIfCancellationRequested();
                    var ext2 = Path.GetExtension(f2);
                    if (ext2 is not null && ModelExt.Contains(ext2))
                    {
                        var fn = Path.GetFileName(f2);
                        if (!string.IsNullOrEmpty(fn))
                        {
                            // Read eagerly, since the extracted copy is deleted in finally before
                            // Ped runs.
                            var b = File.ReadAllBytes(f2);
                            files.TryAdd(fn, () => b);
                        }
                    }
                    else if (ext2 is not null && ext2.Equals(".rpf", StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadRpfEntries copies the entries' bytes into memory, so they remain
                        // valid after the temp folder is removed.
                        ReadRpfEntries(f2, files, ct);
                    }
                }
            }
            catch (Exception)
            {
                /* Unreadable archive: preview whatever was gathered. */
            }
            finally
            {
                // Cleanup failures are ignored so they cannot mask the model that was loaded.
                try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { /* skip */ }
            }
        }
        else if (File.Exists(path) && path.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
        {
            // A lone .rpf package is walked in place.
            ReadRpfEntries(path, files, ct);
        }
        else if (File.Exists(path))
        {
            // Any other existing file is added under its own name, whatever its extension. Its
            // model-extension siblings are added too. Ped only looks at .ydd/.yft/.ytf keys, and
            // textures only at .ytd.
            files.TryAdd(Path.GetFileName(path), () => File.ReadAllBytes(path));
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                foreach (var sibling in Directory.GetFiles(dir, "*.*"))
                {
                    var sibExt = Path.GetExtension(sibling);
                    if (ModelExt.Contains(sibExt))
                    {
                        files.TryAdd(Path.GetFileName(sibling), () => File.ReadAllBytes(sibling));
                    }
                }
            }
        }
        // Ped returns null when neither a .ydd nor a vehicle fragment was found.
        return Ped(files, expectedName, ct);
    }

    /// <summary>
    /// Registers the conventional ped drawable names (slot_000_u, slot_0_u, slot_000_u_1, ...) with
    /// the hash index once, so drawables stored only by hash can be named again.
    /// </summary>
    private static void EnsurePedHashesSeeded()
    {
        // Fast path once seeding has run; it avoids taking the lock on every ped load.
        if (_jenkSeeded)
        {
            return;
        }
        // The lock ensures that only one thread performs the seeding.
        lock (_jenkLock)
        {
            // Re-checked inside the lock because another thread may have seeded while this one
            // waited.
            if (_jenkSeeded)
            {
                return;
            }
            // The flag is set before the loop, so a repeat call made while seeding is still in
            // progress does not run the loop a second time.
            _jenkSeeded = true;
            // Component slot prefixes. They match the keys of KnownPedSlots except for the two
            // wrist names, which map onto the hand slots there.
            var slots = new[] { "head", "berd", "hair", "uppr", "lowr", "hand", "feet", "teef", "accs", "task", "decl", "jbib", "p_head", "p_eyes", "p_ears", "p_mouth", "p_lhand", "p_rhand", "p_lwrist", "p_rwrist" };
            // Suffix tokens appended after the number, e.g. "_u", "_r" or "_a_uni".
            var letters = new[] { "u", "r", "m", "a", "b", "c", "d", "e", "0", "1", "2", "3", "uni", "a_uni", "b_uni", "whi", "bla" };
            // Every combination is registered. That is 65 numbers × 20 slots × (2 + 17 × 7) names
            // = 157,300 Ensure calls, e.g. "uppr_003", "uppr_3_u" and "uppr_003_u_2".
            for (var n = 0; n <= 64; n++)
            {
                // Both spellings are registered: 7 gives "007" and "7", and 64 gives "064" and
                // "64".
                var pad = n.ToString("000");
                var bare = n.ToString();
                foreach (var slot in slots)
                {
                    JenkIndex.Ensure($"{slot}_{pad}");
                    JenkIndex.Ensure($"{slot}_{bare}");
                    foreach (var letter in letters)
                    {
                        JenkIndex.Ensure($"{slot}_{pad}_{letter}");
                        JenkIndex.Ensure($"{slot}_{bare}_{letter}");
                        // Variant suffixes 1 through 5, added only to the zero-padded form.
                        for (var v = 1; v <= 5; v++)
                        {
                            JenkIndex.Ensure($"{slot}_{pad}_{letter}_{v}");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static, so seeding happens once per process and is shared by every ped load.
    /// </summary>
    private static readonly object _jenkLock = new();
    private static bool _jenkSeeded;

    /// <summary>
    /// Ped slot name prefixes with the slot shape, a readable description and the sort rank.
    /// </summary>
    private static readonly Dictionary<string, (string Shape, string Description, int Rank)> KnownPedSlots =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["head"] = ("head", "head / face", 0), ["berd"] = ("berd", "beard / mask", 1), ["hair"] = ("hair", "hair", 2),
            ["uppr"] = ("uppr", "upper body", 3), ["lowr"] = ("lowr", "lower body", 4), ["hand"] = ("hand", "hands / gloves", 5),
            ["feet"] = ("feet", "feet / shoes", 6), ["teef"] = ("teef", "neck / teeth", 7), ["accs"] = ("accs", "accessory", 8),
            ["task"] = ("task", "gear", 9), ["decl"] = ("decl", "decals", 10), ["jbib"] = ("jbib", "jacket / torso", 11),
            ["p_head"] = ("p_head", "hat / helmet", 12), ["p_eyes"] = ("p_eyes", "glasses", 13),
            ["p_ears"] = ("p_ears", "earrings", 14), ["p_mouth"] = ("p_mouth", "mouth prop", 15),
            ["p_lhand"] = ("p_lhand", "left wrist", 16), ["p_lwrist"] = ("p_lhand", "left wrist", 16),
            ["p_rhand"] = ("p_rhand", "right wrist", 17), ["p_rwrist"] = ("p_rhand", "right wrist", 17),
        };

    /// <summary>
    /// Returns the first KnownPedSlots entry whose key starts the lower-cased name. For example,
    /// "jbib_012_u" gives ("jbib", "jacket / torso", 11) and "p_lwrist_000" gives the p_lhand
    /// shape, so the two wrist spellings share one slot group.
    /// </summary>
    private static (string Shape, string Description, int Rank) ParsePedSlot(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            // A blank name sorts after every known slot, since the highest known rank is 17.
            return ("other", "other", 99);
        }
        var lower = name.ToLowerInvariant();
        foreach (var pair in KnownPedSlots)
        {
            if (lower.StartsWith(pair.Key))
            {
                return pair.Value;
            }
        }
        // Unmatched names such as "mp_m_freemode_01_000" land in the "other" group with rank 99.
        return ("other", "extra", 99);
    }

    /// <summary>
    /// Builds a ped model from every .ydd found: one piece per drawable, grouped and ordered by slot.
    /// </summary>
    private static WeaponModel? Ped(Dictionary<string, Func<byte[]>> files, string? expectedName, CancellationToken ct)
    {
        // Seeded before any drawable is read, so that JenkIndex.TryGetString below can turn
        // dictionary hashes back into slot names.
        EnsurePedHashesSeeded();
        var ymts = files.Keys.Where(k => k.EndsWith(".ymt", StringComparison.OrdinalIgnoreCase)).ToList();
        if (ymts.Count > 0)
        {
            try { ResourceEditions.Read(files[ymts[0]](), ymts[0], (d, e) => { var f = new PedFile(); f.Load(d, e); return f; }); }
            catch { /* skip unreadable ymt */ }
        }
        // Entries from an .rpf are mapped twice, under their in-archive path and their bare name,
        // with the same bytes. Grouping by file name keeps one key per .ydd so no drawable is
        // loaded twice.
        var yddKeys = files.Keys
            .Where(k => k.EndsWith(".ydd", StringComparison.OrdinalIgnoreCase))
            .GroupBy(k => Path.GetFileName(k), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
        if (!string.IsNullOrWhiteSpace(expectedName))
        {
            // A prefix match narrows the list. "mp_m_freemode" keeps "mp_m_freemode_01.ydd". When
            // nothing matches, every .ydd stays in.
            var matching = yddKeys
                .Where(k => Path.GetFileNameWithoutExtension(k)
                    .StartsWith(expectedName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (matching.Count > 0)
            {
                yddKeys = matching;
            }
        }
        // Nothing to show from drawable dictionaries.
        if (yddKeys.Count == 0)
        {
            // No .ydd of its own: a folder with vehicle drawables still previews as a vehicle.
            if (files.Keys.Where(k => k.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || k.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase)).Any())
            {
                // The single candidate may be "". Vehicle skips a blank candidate and falls back
                // to the first _hi fragment, then to any fragment.
                return Vehicle(files, new List<string> { expectedName ?? "" }, ct);
            }
            return null;
        }
        // Without an expected name, the first .ydd's base name labels the model.
        var name = expectedName ?? Path.GetFileNameWithoutExtension(yddKeys[0]);
        var model = new WeaponModel { Name = name };
        ct.ThrowIfCancellationRequested();

        // One library per model, so the .ytd index and the decode cache are shared by every
        // drawable in every .ydd.
        var textures = new TextureLibrary(files);
        // Gather every drawable across the ydds before slotting; each carries the slot number
        // read from its name.
        var gathered = new List<(Drawable Draw, string Label, string Shape, string Desc, int Rank, int Number)>();
        // The counter runs across all .ydd files, so generated labels stay distinct within one
        // model.
        int unnamed = 0;
        foreach (var yddKey in yddKeys)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                // Each .ydd is parsed inside the try, so one corrupt file only adds a warning.
                var ydd = ResourceEditions.Read(files[yddKey](), yddKey, (d, e) => { var f = new YddFile(); f.Load(d, e); return f; });
                var drawables = ydd?.Drawables;
                // The Drawables property is used when present; otherwise the dictionary's raw item
                // array supplies them.
                if (drawables is null && ydd?.DrawableDict?.Drawables?.data_items is { } fromDict)
                {
                    drawables = fromDict;
                }
                if (drawables is null)
                {
                    continue;
                }
                // The index i serves both the drawable array and the dictionary Hashes array,
                // which are read as parallel arrays.
                for (var i = 0; i < drawables.Length; i++)
                {
                    if (drawables[i] is not { } d)
                    {
                        continue;
                    }
                    // Null or hash-only name: recover it via the dictionary hash.
                    var label = d.Name ?? string.Empty;
                    // Names that are empty or of the "hash_…" form are replaced by a registered
                    // name whenever the hash index knows one.
                    if (string.IsNullOrEmpty(label) || label.StartsWith("hash_", StringComparison.OrdinalIgnoreCase))
                    {
                        // The dictionary hash at the same index is preferred. The label's own hex
                        // is parsed only when the hash array is missing or shorter.
                        if (ydd?.DrawableDict?.Hashes is { Length: > 0 } hashes && i < hashes.Length)
                        {
                            var h = JenkIndex.TryGetString(hashes[i]);
                            if (!string.IsNullOrEmpty(h))
                            {
                                label = h;
                            }
                        }
                        else if (label.StartsWith("hash_", StringComparison.OrdinalIgnoreCase) &&
                                 uint.TryParse(label.AsSpan(5), System.Globalization.NumberStyles.HexNumber,
                                     System.Globalization.CultureInfo.InvariantCulture, out var hv))
                        {
                            var bylabel = JenkIndex.TryGetString(hv);
                            if (!string.IsNullOrEmpty(bylabel))
                            {
                                label = bylabel;
                            }
                        }
                    }
                    // Still unnamed: the label becomes the .ydd base name plus a counter, e.g.
                    // "mp_m_freemode_01_000", which ParsePedSlot sorts as "other".
                    if (string.IsNullOrWhiteSpace(label))
                    {
                        label = $"{Path.GetFileNameWithoutExtension(yddKey)}_{unnamed++:D3}";
                    }
                    // Shape and rank decide grouping and order; desc becomes the part's visible
                    // slot description.
                    var (shape, desc, rank) = ParsePedSlot(label);
                    // The first numeric token of the name is the slot number.
                    var numberPart = 0;
                    // "uppr_002_u" gives 2 and "p_head_005" gives 5. A label with no numeric token
                    // keeps 0.
                    foreach (var token in label.Split('_'))
                    {
                        if (int.TryParse(token, out var n))
                        {
                            numberPart = n;
                            break;
                        }
                    }
                    gathered.Add((d, label, shape, desc, rank, numberPart));
                }
            }
            catch (Exception ex)
            {
                // The warning carries only the file name and the exception message; the remaining
                // .ydd files are still read.
                model.Warnings.Add($"{Path.GetFileName(yddKey)}: cannot read ped ({ex.Message})");
            }
        }
        // No readable drawable in any .ydd.
        if (gathered.Count == 0)
        {
            return null;
        }

        // By slot rank, then slot, number and name; the first drawable of each slot is shown by default.
        foreach (var group in gathered
            .OrderBy(p => p.Rank).ThenBy(p => p.Shape).ThenBy(p => p.Number).ThenBy(p => p.Label)
            .GroupBy(p => p.Shape, StringComparer.OrdinalIgnoreCase))
        {
            // Reset per slot group so that each slot starts with one visible drawable.
            var first = true;
            foreach (var (draw, label, shape, desc, _, _) in group)
            {
                ct.ThrowIfCancellationRequested();
                // The first flag is captured before it is cleared, so only the very first drawable
                // of the group gets visible = true.
                var wasFirst = first;
                first = false;
                // Ped drawables are placed untransformed (identity attach, no bone matrices), so
                // they stay in the model space the file stores them in.
                var part = MakePiece(draw, label, label, shape, null, true, wasFirst, Matrix4x4.Identity, textures, skeletonTransforms: false);
                if (part.IsEmpty)
                {
                    continue;
                }
                // Slot metadata lets the UI group pieces and switch between variants of one slot.
                part.Slot = shape;
                part.SlotDescription = desc;
                part.IsPedPart = true;
                // For example: "upper body · 1,234 triangles".
                part.Note = $"{desc} · {part.Triangles:#,0} triangles";
                model.Pieces.Add(part);
            }
        }
        // Every drawable turned out to have no usable geometry.
        if (model.Pieces.Count == 0)
        {
            return null;
        }

        // The count covers decoded image textures only; fallback swatches are not counted.
        model.TextureCount = textures.Decoded;
        return model;
    }

    /// <summary>A weapon replacement: its model and its textures.</summary>
    public static WeaponModel? LoadWeaponFromPath(string path, string expectedName, CancellationToken ct)
    {
        // A blank path gives null.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        var files = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);
        if (Directory.Exists(path))
        {
            // This folder scan collects only model-extension files: .rpf packages inside the
            // folder are not opened, and cancellation is not checked here.
            foreach (var file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
            {
                var ext = Path.GetExtension(file);
                if (ModelExt.Contains(ext))
                {
                    // The last file with a given name in the tree wins.
                    files[Path.GetFileName(file)] = () => File.ReadAllBytes(file);
                }
            }
        }
        else if (File.Exists(path) && (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".rar", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".7z", StringComparison.OrdinalIgnoreCase)))
        {
            var tempDir = Path.Combine(Path.GetTempPath(), $"nexus_wpn_view_{Guid.NewGuid():N}");
            try
            {
                Directory.CreateDirectory(tempDir);
                // SharpCompress reads the entries straight from the archive into memory; nothing
                // is extracted to disk.
                using var archive = ArchiveFactory.Open(path);
                // Directory entries carry no data and are skipped.
                foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
                {
                    // An entry without a key has no name to map.
                    if (string.IsNullOrEmpty(entry.Key))
                    {
                        continue;
                    }
                    var ext2 = Path.GetExtension(entry.Key);
                    if (!string.IsNullOrEmpty(ext2) && ModelExt.Contains(ext2))
                    {
                        // Each entry is buffered fully so its getter stays valid after the archive
                        // is disposed.
                        using var ms = new MemoryStream();
                        using var stream = entry.OpenEntryStream();
                        stream.CopyTo(ms);
                        var data = ms.ToArray();
                        var fn = Path.GetFileName(entry.Key);
                        if (!string.IsNullOrEmpty(fn))
                        {
                            // A later entry with the same file name, from another folder in the
                            // archive, replaces an earlier one.
                            files[fn] = () => data;
                        }
                    }
                }
            }
            catch { /* skip unreadable archive entry */ }
            finally
            {
                try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { /* skip */ }
            }
        }
        else if (File.Exists(path) && path.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
        {
            // Replacement weapons are .ydr files packed inside shared/weapons/*.rpf addons.
            ReadRpfEntries(path, files, ct);
        }
        else if (File.Exists(path))
        {
            // Any other existing file is added under its own name, with its model-extension
            // siblings in the same folder.
            files.TryAdd(Path.GetFileName(path), () => File.ReadAllBytes(path));
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                foreach (var sibling in Directory.GetFiles(dir, "*.*"))
                {
                    var sibExt = Path.GetExtension(sibling);
                    if (ModelExt.Contains(sibExt))
                    {
                        files.TryAdd(Path.GetFileName(sibling), () => File.ReadAllBytes(sibling));
                    }
                }
            }
        }
        // Weapon returns null when neither a .ydr nor a fragment file is present.
        return Weapon(files, expectedName, ct);
    }

    /// <summary>
    /// Builds one weapon piece from the .ydr drawables. When expectedName prefixes any of them,
    /// only those are used; otherwise all are. Every drawable is merged into a single root, so its
    /// bounds and triangle count cover the whole set.
    /// </summary>
    private static WeaponModel? Weapon(Dictionary<string, Func<byte[]>> files, string expectedName, CancellationToken ct)
    {
        // Every .ydr key, including the duplicate path and bare-name keys that an .rpf produces.
        var ydrs = files.Keys.Where(k => k.EndsWith(".ydr", StringComparison.OrdinalIgnoreCase)).ToList();
        if (!string.IsNullOrWhiteSpace(expectedName))
        {
            var matching = ydrs
                .Where(k => Path.GetFileNameWithoutExtension(k)
                    .StartsWith(expectedName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (matching.Count > 0)
            {
                // Narrowed only when something matched, so a wrong expected name still previews
                // every .ydr.
                ydrs = matching;
            }
        }
        if (ydrs.Count == 0)
        {
            // No .ydr: a folder with vehicle drawables still previews as a vehicle.
            if (files.Keys.Where(k => k.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || k.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase)).Any())
            {
                // Vehicle skips a blank candidate and picks the first _hi fragment or any fragment
                // instead.
                return Vehicle(files, new List<string> { expectedName ?? "" }, ct);
            }
            return null;
        }
        var name = expectedName ?? Path.GetFileNameWithoutExtension(ydrs[0]);
        var model = new WeaponModel { Name = name };
        ct.ThrowIfCancellationRequested();

        // One texture library for all drawables, so their shared dictionaries are parsed once.
        var textures = new TextureLibrary(files);
        // The container piece that every drawable is merged into; its bounds start from
        // PreviewPiece's own defaults.
        var root = new PreviewPiece { Id = "weapon_model", Label = $"Weapon ({name})", Kind = "weapon", DefaultVisible = true };
        foreach (var ydrKey in ydrs)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                // Parse failures are caught per file below, so one bad .ydr does not stop the
                // rest.
                var ydr = ResourceEditions.Read(files[ydrKey](), ydrKey, (d, e) => { var f = new YdrFile(); f.Load(d, e); return f; });
                if (ydr?.Drawable is { } d)
                {
                    var label = Path.GetFileNameWithoutExtension(ydrKey);
                    // Drawables keep their stored coordinates: identity attach and no skeleton
                    // transforms.
                    var part = MakePiece(d, label, label, "weapon", null, true, true, Matrix4x4.Identity, textures, skeletonTransforms: false);
                    Merge(root, part);
                }
            }
            catch (Exception ex)
            {
                // The warning records which file failed and why; loading goes on with the next
                // file.
                model.Warnings.Add($"{Path.GetFileName(ydrKey)}: cannot read weapon ({ex.Message})");
            }
        }
        // No .ydr gave any geometry.
        if (root.IsEmpty)
        {
            return null;
        }
        // For example: "5,210 triangles".
        root.Note = $"{root.Triangles:#,0} triangles";
        model.Pieces.Add(root);
        model.TextureCount = textures.Decoded;
        return model;
    }
    /// <summary>
    /// Maps every model file inside an RPF archive, walking nested archives up to a fixed depth.
    /// </summary>
    private static void ReadRpfEntries(string rpfPath, Dictionary<string, Func<byte[]>> files, CancellationToken ct)
    {
        // A failure anywhere (opening, walking or a thrown cancellation) ends the walk, and the
        // entries mapped up to that point stay.
        try
        {
            using var archive = RpfArchive.Open(rpfPath);
            WalkRpfArchive(archive, files, 0, ct);
        }
        catch
        {
            /* Malformed or encrypted archive: the folder copy is still returned by the caller. */
        }
    }

    /// <summary>
    /// Recursively copies every model file in an RPF package, and in packages nested inside it,
    /// into the map. Each entry is keyed by both its in-archive path and its bare name.
    /// </summary>
    private static void WalkRpfArchive(
        RpfArchive rpfArchive,
        Dictionary<string, Func<byte[]>> files,
        int depth,
        CancellationToken ct)
    {
        // Depths 0 through 8 are walked, which is nine levels of nesting; deeper packages are
        // ignored.
        if (rpfArchive is null || depth > 8)
        {
            return;
        }
        // Checked per entry so a large package can be abandoned.
        foreach (var item in rpfArchive.Tree())
        {
            ct.ThrowIfCancellationRequested();
            if (item.IsDir)
            {
                continue;
            }
            var entry = item.Entry;
            // Lower-cased so the literal ".rpf" comparison below ignores case; ModelExt ignores
            // case anyway.
            var ext = Path.GetExtension(entry.Name).ToLowerInvariant();
            if (ext == ".rpf")
            {
                try
                {
                    // The nested package is disposed after its walk. Its entries' bytes have
                    // already been copied out by then.
                    using var nested = rpfArchive.OpenNested(entry);
                    WalkRpfArchive(nested, files, depth + 1, ct);
                }
                catch
                {
                    /* Skip an inner archive the loader cannot parse. */
                }
                // A nested package is never treated as a model file itself.
                continue;
            }
            if (!ModelExt.Contains(ext))
            {
                continue;
            }
            try
            {
                // Content is read eagerly, so the getters stay valid after the package is
                // disposed.
                var bytes = rpfArchive.ReadContent(entry);
                // Empty entries are left unmapped.
                if (bytes is { Length: > 0 })
                {
                    // Both keys share the same array instance. TextureLibrary.Library relies on
                    // that instance to parse a .ytd only once. A later entry with the same bare
                    // name replaces the earlier one under entry.Name.
                    files[item.Path] = () => bytes;
                    files[entry.Name] = () => bytes;
                }
            }
            catch
            {
                /* Decryption or format failures leave the entry unmapped. */
            }
        }
    }

    /// <summary>
    /// Builds a body piece from the chosen fragment's main drawable plus a wheels piece. The wheels
    /// are placed by the physics child transforms, borrowing the wheel drawables from the other LOD
    /// fragment when needed.
    /// </summary>
    private static WeaponModel? Vehicle(Dictionary<string, Func<byte[]>> files, List<string> names, CancellationToken ct)
    {
        // The _hi model carries the full physics/drawable data; prefer it.
        string? yftKey = null;
        // Candidates are tried in list order; the first one that matches any key decides.
        foreach (var candidate in names)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                continue;
            }
            // Returns the first key, in map enumeration order, that fits any of the twelve forms
            // for this candidate. A key matches either as a bare file name or as a path ending in
            // either separator.
            yftKey = files.Keys.FirstOrDefault(k =>
                // Keys are bare file names or paths inside an archive.
                k.Equals(candidate + "_hi.yft", StringComparison.OrdinalIgnoreCase) ||
                k.Equals(candidate + "_hi.ytf", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("/" + candidate + "_hi.yft", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("/" + candidate + "_hi.ytf", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("\\" + candidate + "_hi.yft", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("\\" + candidate + "_hi.ytf", StringComparison.OrdinalIgnoreCase) ||
                k.Equals(candidate + ".yft", StringComparison.OrdinalIgnoreCase) ||
                k.Equals(candidate + ".ytf", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("/" + candidate + ".yft", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("/" + candidate + ".ytf", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("\\" + candidate + ".yft", StringComparison.OrdinalIgnoreCase) ||
                k.EndsWith("\\" + candidate + ".ytf", StringComparison.OrdinalIgnoreCase));
            if (yftKey is not null)
            {
                break;
            }
        }
        // With no candidate matched, the first _hi fragment is taken, otherwise any .yft/.ytf.
        yftKey ??= files.Keys.FirstOrDefault(k => k.EndsWith("_hi.yft", StringComparison.OrdinalIgnoreCase) || k.EndsWith("_hi.ytf", StringComparison.OrdinalIgnoreCase))
                   ?? files.Keys.FirstOrDefault(k => k.EndsWith(".yft", StringComparison.OrdinalIgnoreCase) || k.EndsWith(".ytf", StringComparison.OrdinalIgnoreCase));
        if (yftKey is null)
        {
            return null;
        }

        // Display name without the hi suffix: "adder_hi" gives "adder".
        var name = Regex.Replace(Path.GetFileNameWithoutExtension(yftKey), @"[_\-\s]+hi$", "", RegexOptions.IgnoreCase);
        var model = new WeaponModel { Name = name };

        FragType? frag = null;
        try
        {
            // An unreadable fragment ends the preview with null.
            var yft = ResourceEditions.Read(files[yftKey](), yftKey, (d, e) => { var f = new YftFile(); f.Load(d, e); return f; });
            frag = yft?.Fragment;
        }
        catch (Exception ex)
        {
            model.Warnings.Add($"{Path.GetFileName(yftKey)}: cannot read model ({ex.Message})");
            return null;
        }
        // A fragment without a main drawable has no body to show.
        if (frag is null || frag.Drawable is null)
        {
            return null;
        }
        ct.ThrowIfCancellationRequested();

        // One library for the body and every wheel or part, so shared textures decode once.
        var textures = new TextureLibrary(files);
        // With skeleton transforms on, unskinned body models are placed at their bone's absolute
        // transform, so doors and panels sit where the skeleton puts them.
        var body = MakePiece(frag.Drawable, "body", $"Body ({name})", "body", null, true, true, Matrix4x4.Identity, textures, skeletonTransforms: true);

        // Physics children carry bone tags; the wheel drawables come from them, or from the
        // companion _hi / low fragment when this one has none.
        var physics = frag.PhysicsLODGroup?.PhysicsLOD1;
        // Missing physics data gives empty arrays, and the placement loop below then adds nothing.
        var children = physics?.Children?.data_items ?? Array.Empty<FragPhysTypeChild>();
        var transforms = physics?.FragTransforms?.Matrices ?? Array.Empty<Matrix>();
        // This offset is added to every child's translation below.
        var physicsOffset = physics is null ? Vector3.Zero : new Vector3(physics.PositionOffset.X, physics.PositionOffset.Y, physics.PositionOffset.Z);

        FragDrawable? frontFallback = null;
        FragDrawable? backFallback = null;
        // Pass one: the first front wheel drawable and the first non-front wheel drawable found
        // among this fragment's children.
        foreach (var child in children)
        {
            if (child is null)
            {
                continue;
            }
            var drawable = child.Drawable1;
            // Children without models cannot supply a drawable.
            if (drawable?.AllModels is null || drawable.AllModels.Length == 0)
            {
                continue;
            }
            if (!Wheels.Contains(child.BoneTag))
            {
                continue;
            }
            if (FrontWheels.Contains(child.BoneTag))
            {
                // ??= keeps the first front wheel drawable found; later ones are ignored.
                frontFallback ??= drawable;
            }
            else
            {
                backFallback ??= drawable;
            }
        }

        // Neither kind was found, so the wheel drawables are looked for in the companion LOD
        // fragment.
        if (frontFallback is null && backFallback is null)
        {
            var hiName = Path.GetFileNameWithoutExtension(yftKey);
            // "adder_hi" is a hi fragment whose base name is "adder", so the companion is
            // "adder.yft/.ytf". A non-hi "adder" looks for "adder_hi.yft/.ytf".
            var isHi = Regex.IsMatch(hiName, @"[_\-\s]+hi$", RegexOptions.IgnoreCase);
            var baseName = Regex.Replace(hiName, @"[_\-\s]+hi$", "", RegexOptions.IgnoreCase);
            var counterpart = isHi
                ? files.Keys.FirstOrDefault(k =>
                    k.Equals(baseName + ".yft", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("/" + baseName + ".yft", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("\\" + baseName + ".yft", StringComparison.OrdinalIgnoreCase) ||
                    k.Equals(baseName + ".ytf", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("/" + baseName + ".ytf", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("\\" + baseName + ".ytf", StringComparison.OrdinalIgnoreCase))
                : files.Keys.FirstOrDefault(k =>
                    k.Equals(baseName + "_hi.yft", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("/" + baseName + "_hi.yft", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("\\" + baseName + "_hi.yft", StringComparison.OrdinalIgnoreCase) ||
                    k.Equals(baseName + "_hi.ytf", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("/" + baseName + "_hi.ytf", StringComparison.OrdinalIgnoreCase) ||
                    k.EndsWith("\\" + baseName + "_hi.ytf", StringComparison.OrdinalIgnoreCase));
            // No companion in the map means the wheels are left out.
            if (counterpart is not null && files.TryGetValue(counterpart, out var counterpartBytes))
            {
                try
                {
                    var otherYft = ResourceEditions.Read(counterpartBytes(), counterpart, (d, e) => { var f = new YftFile(); f.Load(d, e); return f; });
                    var otherFrag = otherYft?.Fragment;
                    var otherPhysics = otherFrag?.PhysicsLODGroup?.PhysicsLOD1;
                    var otherChildren = otherPhysics?.Children?.data_items ?? Array.Empty<FragPhysTypeChild>();
                    // The same front/other selection rules as in pass one, applied to the
                    // companion's children.
                    foreach (var child in otherChildren)
                    {
                        if (child is null)
                        {
                            continue;
                        }
                        var drawable = child.Drawable1;
                        if (drawable?.AllModels is null || drawable.AllModels.Length == 0)
                        {
                            continue;
                        }
                        if (!Wheels.Contains(child.BoneTag))
                        {
                            continue;
                        }
                        if (FrontWheels.Contains(child.BoneTag))
                        {
                            frontFallback ??= drawable;
                        }
                        else
                        {
                            backFallback ??= drawable;
                        }
                    }
                    if (frontFallback is not null || backFallback is not null)
                    {
                        // Adopt the other fragment's transforms as well when this one has no children,
                        // since they're in the same local frame the children expect.
                        if (children.Length == 0)
                        {
                            // Borrowed only when this fragment had no children at all. Otherwise
                            // its own children and transforms place the borrowed wheel drawables.
                            children = otherChildren;
                            transforms = otherPhysics?.FragTransforms?.Matrices ?? Array.Empty<Matrix>();
                            physicsOffset = otherPhysics is null ? Vector3.Zero : new Vector3(otherPhysics.PositionOffset.X, otherPhysics.PositionOffset.Y, otherPhysics.PositionOffset.Z);
                        }
                    }
                }
                catch { /* skip — wheels stay invisible */ }
            }
        }

        // Wheels get their own piece so they can be toggled apart from the body.
        var wheelsPart = new PreviewPiece { Id = "wheels", Label = "Wheels", Kind = "wheels", DefaultVisible = true };
        // Children and transforms are paired by index; whichever array is longer has its tail
        // ignored.
        for (var i = 0; i < children.Length && i < transforms.Length; i++)
        {
            var child = children[i];
            if (child is null)
            {
                continue;
            }
            var xf = ToNumericsMatrix(transforms[i]);
            var isWheel = Wheels.Contains(child.BoneTag);
            // Every wheel uses one of the two shared drawables: front tags prefer the front one
            // and others prefer the back one, each falling back to the other. Non-wheel children
            // use their own drawable when it has models.
            var drawable = isWheel
                ? (FrontWheels.Contains(child.BoneTag) ? frontFallback ?? backFallback : backFallback ?? frontFallback)
                : (child.Drawable1 is { AllModels.Length: > 0 } ? child.Drawable1 : null);
            if (drawable is null)
            {
                continue;
            }
            // Right wheels: the shared wheel drawable is turned to face outward.
            if (isWheel && RightWheels.Contains(child.BoneTag))
            {
                // Only the translation of the transform is kept. Its rotation and scale are
                // replaced by a fixed 180° turn about Y (X and Z negated).
                xf = new Matrix4x4(-1f, 0, 0, 0, 0, 1, 0, 0, 0, 0, -1, 0, xf.M41, xf.M42, xf.M43, 1);
            }
            // The physics position offset moves every child into the body's frame.
            xf.Translation += physicsOffset;
            // Parts are not skeleton-transformed. Their placement comes entirely from the physics
            // transform xf.
            var part = MakePiece(drawable, $"part{i}", string.Empty, "part", null, true, true, xf, textures, skeletonTransforms: false);
            // Non-wheel children with drawables of their own become part of the body piece.
            Merge(isWheel ? wheelsPart : body, part);
        }

        // For example: "48,211 triangles".
        body.Note = $"{body.Triangles:#,0} triangles";
        model.Pieces.Add(body);
        // The wheels piece is added only when at least one wheel produced geometry.
        if (!wheelsPart.IsEmpty)
        {
            wheelsPart.Note = $"{wheelsPart.Triangles:#,0} triangles";
            model.Pieces.Add(wheelsPart);
        }
        // Counts decoded textures across the body and the wheels.
        model.TextureCount = textures.Decoded;
        return model;
    }

    /// <summary>
    /// Tests run in a fixed order: glass/window first, then tyre/tire/rubber, then black.
    /// "wheel_tyre_black" therefore gets the rubber swatch, and "trim_black" gets black. Anything
    /// else returns null.
    /// </summary>
    private static PreviewTexture? SharedTexture(string name)
    {
        var lower = name.ToLowerInvariant();
        if (lower.Contains("glass") || lower.Contains("window"))
        {
            return Glass;
        }
        if (lower.Contains("tyre") || lower.Contains("tire") || lower.Contains("rubber"))
        {
            return Rubber;
        }
        if (lower == "black" || lower.EndsWith("_black", StringComparison.Ordinal))
        {
            return Black;
        }
        return null;
    }

    /// <summary>
    /// Mesh objects are moved by reference. The bounds widen only for a non-empty part, so an empty
    /// part cannot disturb them.
    /// </summary>
    private static void Merge(PreviewPiece into, PreviewPiece part)
    {
        into.Meshes.AddRange(part.Meshes);
        if (!part.IsEmpty)
        {
            into.Min = Vector3.Min(into.Min, part.Min);
            into.Max = Vector3.Max(into.Max, part.Max);
        }
    }

    /// <summary>
    /// Copies the elements one by one. Both types name their elements M11…M44 with the translation
    /// in M41–M43, so no transpose is needed.
    /// </summary>
    private static Matrix4x4 ToNumericsMatrix(Matrix m) => new(
        m.M11, m.M12, m.M13, m.M14,
        m.M21, m.M22, m.M23, m.M24,
        m.M31, m.M32, m.M33, m.M34,
        m.M41, m.M42, m.M43, m.M44);

    /// <summary>Turns one CodeWalker drawable into a transformed, triangulated preview piece.</summary>
    private static PreviewPiece MakePiece(DrawableBase d, string id, string label, string kind, string? bone, bool attached, bool visible, Matrix4x4 attach, TextureLibrary textures, bool skeletonTransforms = true)
    {
        var piece = new PreviewPiece
        {
            Id = id,
            Label = label,
            Kind = kind,
            Bone = bone,
            Attached = attached,
            DefaultVisible = visible,
        };

        // Bone matrices are used only when asked for; ped, weapon and child parts pass false.
        var bones = skeletonTransforms ? d.Skeleton?.Bones?.Items : null;
        // The High LOD list is preferred; otherwise all models are used.
        var models = d.DrawableModels?.High ?? d.AllModels ?? Array.Empty<DrawableModel>();
        // Sentinels: the first vertex replaces both. A piece with no vertices keeps Min above Max.
        var lo = new Vector3(float.MaxValue);
        var hi = new Vector3(float.MinValue);

        foreach (var model in models)
        {
            if (model?.Geometries is null)
            {
                continue;
            }
            // Unskinned models are expressed in their bone's local space; skinned ones already in model space.
            var localXf = model.HasSkin == 0 && bones is not null && model.BoneIndex < bones.Length
                ? ToNumericsMatrix(bones[model.BoneIndex].AbsTransform)
                : Matrix4x4.Identity;
            // Row-vector order, so localXf applies first, then attach. A model on a bone at
            // (0,1,0), attached with a (2,0,0) translation, ends up at (2,1,0).
            localXf = localXf * attach;
            foreach (var g in model.Geometries)
            {
                // Geometries that cannot be converted return null and are skipped.
                var mesh = MakeMesh(g, localXf, textures);
                if (mesh is null)
                {
                    continue;
                }
                piece.Meshes.Add(mesh);
                // Positions are already transformed, so the bounds come out in the piece's final
                // space.
                for (var v = 0; v < mesh.Positions.Length; v += 3)
                {
                    var p = new Vector3(mesh.Positions[v], mesh.Positions[v + 1], mesh.Positions[v + 2]);
                    lo = Vector3.Min(lo, p);
                    hi = Vector3.Max(hi, p);
                }
            }
        }
        piece.Min = lo;
        piece.Max = hi;
        return piece;
    }

    /// <summary>
    /// Converts one geometry into flat position/normal/UV arrays and a validated triangle list,
    /// transformed by xf, with its resolved texture.
    /// </summary>
    private static PreviewMesh? MakeMesh(DrawableGeometry g, Matrix4x4 xf, TextureLibrary textures)
    {
        var vd = g.VertexData;
        var indices = g.IndexBuffer?.Indices;
        // At least one triangle's worth of indices and readable vertex data are needed.
        if (vd?.Info is null || vd.VertexBytes is null || indices is null || indices.Length < 3)
        {
            return null;
        }
        var count = vd.VertexCount;
        if (count <= 0)
        {
            return null;
        }

        var info = vd.Info;
        // Vertex components 0, 3 and 6 are read as position, normal and first UV set.
        var posType = info.GetComponentType(0);
        var normType = info.GetComponentType(3);
        var uvIndex = 6;
        var uvType = info.GetComponentType(uvIndex);
        // Only float positions are supported; any other position format yields no mesh.
        if (posType != VertexComponentType.Float4 && posType != VertexComponentType.Float3)
        {
            return null;
        }

        var positions = new float[count * 3];
        var normals = new float[count * 3];
        // All arrays start zeroed. UVs stay (0,0) unless the UV type is Float2 or Half2.
        var uvs = new float[count * 2];
        // True when the normal component is in one of the four formats read below; otherwise
        // normals are built from the faces after the loop.
        var normalized = normType == VertexComponentType.Half4
            || normType == VertexComponentType.Float3
            || normType == VertexComponentType.Float4
            || normType == VertexComponentType.RGBA8SNorm;

        for (var i = 0; i < count; i++)
        {
            var p = vd.GetVector3(i, 0);
            // Vertices are baked into the final space here, so the renderer needs no per-piece
            // matrix.
            var wp = Vector3.Transform(new Vector3(p.X, p.Y, p.Z), xf);
            positions[i * 3] = wp.X;
            positions[i * 3 + 1] = wp.Y;
            positions[i * 3 + 2] = wp.Z;

            if (normalized)
            {
                Vector3 n;
                if (normType == VertexComponentType.Half4)
                {
                    var h = vd.GetHalf4(i, 3);
                    n = new Vector3((float)h.X, (float)h.Y, (float)h.Z);
                }
                else if (normType == VertexComponentType.RGBA8SNorm)
                {
                    var r = vd.GetRGBA8SNorm(i, 3);
                    n = new Vector3(r.X, r.Y, r.Z);
                }
                else
                {
                    var v = vd.GetVector3(i, 3);
                    n = new Vector3(v.X, v.Y, v.Z);
                }
                // TransformNormal ignores the translation. The result is renormalised because xf
                // may scale, and a near-zero normal becomes +Z.
                var wn = Vector3.TransformNormal(n, xf);
                var len = wn.Length();
                wn = len > 1e-6f ? wn / len : Vector3.UnitZ;
                normals[i * 3] = wn.X;
                normals[i * 3 + 1] = wn.Y;
                normals[i * 3 + 2] = wn.Z;
            }

            if (uvType == VertexComponentType.Float2)
            {
                var uv = vd.GetVector2(i, uvIndex);
                uvs[i * 2] = uv.X;
                uvs[i * 2 + 1] = uv.Y;
            }
            else if (uvType == VertexComponentType.Half2)
            {
                var uv = vd.GetHalf2(i, uvIndex);
                uvs[i * 2] = (float)uv.X;
                uvs[i * 2 + 1] = (float)uv.Y;
            }
        }

        // Room for whole triangles only: 7 indices give 6 slots.
        var tris = new int[indices.Length / 3 * 3];
        var t = 0;
        for (var i = 0; i + 2 < indices.Length; i += 3)
        {
            var a = indices[i];
            var b = indices[i + 1];
            var c = indices[i + 2];
            // A triangle that references a vertex past count is dropped as a whole, so no index
            // can read outside the arrays.
            if (a >= count || b >= count || c >= count)
            {
                continue;
            }
            tris[t++] = a;
            tris[t++] = b;
            tris[t++] = c;
        }
        // Every triangle was out of range, so there is no mesh.
        if (t == 0)
        {
            return null;
        }
        // Trimmed so Indices holds exactly the kept triangles.
        if (t < tris.Length)
        {
            Array.Resize(ref tris, t);
        }

        if (!normalized)
        {
            // Normals are filled into the still-zero array from the kept triangles.
            FaceNormals(positions, tris, normals);
        }

        // The bucket and the texture's alpha decide the surface kind below.
        var resolved = textures.ForShader(g.Shader);
        // Render buckets 1 and 2 with an alpha-carrying texture draw as Softened; everything else
        // is Opaque.
        var mesh = new PreviewMesh
        {
            Positions = positions,
            Normals = normals,
            Uvs = uvs,
            Indices = tris,
            Texture = resolved.Texture,
            Tinted = resolved.Tinted,
            Kind = resolved.Bucket is 1 or 2 && resolved.Texture is { HasAlpha: true }
                ? SurfaceKind.Softened
                : SurfaceKind.Opaque,
        };
        return mesh;
    }

    /// <summary>Smooth per-vertex normals from the face normals when the vertex data carries none.</summary>
    private static void FaceNormals(float[] pos, int[] idx, float[] nrm)
    {
        // Each face adds its unnormalised cross product to its three vertices. The cross product's
        // length is twice the face area, so larger faces weigh more. The triangle
        // (0,0,0),(1,0,0),(0,1,0) adds (0,0,1).
        for (var i = 0; i < idx.Length; i += 3)
        {
            var a = idx[i] * 3;
            var b = idx[i + 1] * 3;
            var c = idx[i + 2] * 3;
            // Despite its name, ab holds vertex b's position; the edges are formed on the next
            // lines.
            var ab = new Vector3(pos[b], pos[b + 1], pos[b + 2]);
            var va = new Vector3(pos[a], pos[a + 1], pos[a + 2]);
            var vc = new Vector3(pos[c], pos[c + 1], pos[c + 2]);
            var n = Vector3.Cross(ab - va, vc - va);
            nrm[a] += n.X; nrm[a + 1] += n.Y; nrm[a + 2] += n.Z;
            nrm[b] += n.X; nrm[b + 1] += n.Y; nrm[b + 2] += n.Z;
            nrm[c] += n.X; nrm[c + 1] += n.Y; nrm[c + 2] += n.Z;
        }
        // Each sum is normalised. Vertices touched by no face, or by faces that cancel out, get
        // +Z.
        for (var i = 0; i < nrm.Length; i += 3)
        {
            var n = new Vector3(nrm[i], nrm[i + 1], nrm[i + 2]);
            var len = n.Length();
            n = len > 1e-9f ? n / len : Vector3.UnitZ;
            nrm[i] = n.X; nrm[i + 1] = n.Y; nrm[i + 2] = n.Z;
        }
    }

    /// <summary>
    /// Resolves and decodes a vehicle's textures. CodeWalker resolves textures by reading files
    /// from disk by name, which a folder of loose mod files does not satisfy - a single-file
    /// preview therefore builds its own library from whatever texture dictionaries were found.
    /// </summary>
    private sealed class TextureLibrary
    {
        // (texture, palette) -> its decode, so a pair shared by several shaders is decoded once.
        private readonly Dictionary<(Texture? Texture, Texture? Palette), (PreviewTexture? Texture, TintedTexture? Tinted)> _decoded = new();
        /// <summary>
        /// The same map the loader built. Only .ytd keys are read from it.
        /// </summary>
        private readonly Dictionary<string, Func<byte[]>> _files;
        /// <summary>
        /// Built lazily on the first name lookup, then reused for every later shader.
        /// </summary>
        private Dictionary<string, Texture>? _byName;

        /// <summary>
        /// The library only holds the map; no dictionary is parsed until a shader needs a texture
        /// by name.
        /// </summary>
        public TextureLibrary(Dictionary<string, Func<byte[]>> files) => _files = files;

        /// <summary>
        /// Names that no dictionary supplied, gathered as shaders are resolved.
        /// </summary>
        public HashSet<string> Missing { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Textures decoded so far, for reporting only.</summary>
        public int Decoded => _decoded.Values.Count(t => t.Texture is not null);

        /// <summary>
        /// The material off a shader's params block - diffuse, or failing that plain colour - together
        /// with whatever sits in its palette texture slot.
        /// </summary>
        public (PreviewTexture? Texture, TintedTexture? Tinted, int Bucket) ForShader(ShaderFX? shader)
        {
            // A shader without parameters still reports its render bucket, so MakeMesh can choose
            // the surface kind.
            var p = shader?.ParametersList;
            if (p?.Parameters is null || p.Hashes is null)
            {
                return (null, null, shader?.RenderBucket ?? 0);
            }
            TextureBase? diffuse = null, plain = null, palette = null;
            // Parameters and hashes are parallel arrays; only their common length is read.
            for (var i = 0; i < p.Parameters.Length && i < p.Hashes.Length; i++)
            {
                // Only texture-typed parameters (DataType 0) that actually hold a texture object
                // are considered.
                if (p.Parameters[i].DataType != 0 || p.Parameters[i].Data is not TextureBase tb)
                {
                    continue;
                }
                var hash = p.Hashes[i];
                // The first parameter with each hash wins; later duplicates are ignored.
                if ((uint)hash == Diffuse && diffuse is null)
                {
                    diffuse = tb;
                }
                else if ((uint)hash == Plain && plain is null)
                {
                    plain = tb;
                }
                else if ((uint)hash == Palette && palette is null)
                {
                    palette = tb;
                }
            }
            // Diffuse is preferred; the plain colour slot is used only when there is no diffuse.
            var tex = Resolve(diffuse ?? plain);
            if (tex is null)
            {
                // Unresolved: fall back to a swatch picked by the texture's name.
                var portable = diffuse ?? plain;
                // The swatch choice uses only the texture's name, e.g. "window_glass" gives the
                // glass swatch.
                var nameOnly = portable?.Name;
                if (!string.IsNullOrEmpty(nameOnly))
                {
                    var shared = VehicleModelLoader.SharedTexture(nameOnly);
                    if (shared is not null)
                    {
                        return (shared, null, shader?.RenderBucket ?? 0);
                    }
                }
                // No texture and no swatch: the mesh carries no texture.
                return (null, null, shader?.RenderBucket ?? 0);
            }
            // Keyed by the resolved pair. Shaders sharing a diffuse and palette decode once, and a
            // failed decode is cached as (null, null) too, so it is not retried.
            if (!_decoded.TryGetValue((tex, Resolve(palette)), out var got))
            {
                got = _decoded[(tex, Resolve(palette))] = Decode(tex, Resolve(palette));
            }
            return (got.Texture, got.Tinted, shader?.RenderBucket ?? 0);
        }

        /// <summary>A shader references its texture by name; the image lives in another dictionary.</summary>
        private Texture? Resolve(TextureBase? tb)
        {
            if (tb is null)
            {
                return null;
            }
            // A texture embedded in the drawable with pixel data is used directly, without any
            // name lookup.
            if (tb is Texture t && tb.Data is not null)
            {
                return t;
            }
            var name = tb.Name ?? string.Empty;
            // Otherwise the name is looked up, case-insensitively, across every .ytd in the map.
            if (Library().TryGetValue(name, out var found))
            {
                return found;
            }
            if (name.Length > 0)
            {
                // Blank names are not recorded as missing.
                Missing.Add(name);
            }
            return null;
        }

        private Dictionary<string, Texture> Library()
        {
            if (_byName is not null)
            {
                return _byName;
            }
            // The index is assigned before it is filled, so a second call never rebuilds it.
            _byName = new Dictionary<string, Texture>(StringComparer.OrdinalIgnoreCase);
            // Many vehicle drawables point at the same shared ytds; parse each distinct blob only once.
            var seenDicts = new HashSet<byte[]>();
            foreach (var (key, getter) in _files)
            {
                if (!key.EndsWith(".ytd", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    // The same array instance comes back for the path and bare-name keys of an
                    // .rpf entry. HashSet<byte[]> compares references, so that dictionary parses
                    // once, while loose files read from disk give new arrays on every call.
                    var bytes = getter();
                    if (bytes is null || !seenDicts.Add(bytes))
                    {
                        continue;
                    }
                    // A dictionary that does not parse, or that has no textures, adds nothing.
                    var textures = ResourceEditions.Read(bytes, key, (d, e) => { var f = new YtdFile(); f.Load(d, e); return f; })?.TextureDict?.Textures?.data_items;
                    if (textures is not null)
                    {
                        foreach (var tex in textures)
                        {
                            // Nameless or pixel-less entries cannot be resolved or decoded.
                            if (tex?.Name is null || tex.Data is null)
                            {
                                continue;
                            }
                            // The same name may appear in several dictionaries; keep the widest.
                            if (!_byName.TryGetValue(tex.Name, out var prev) || prev.Width < tex.Width)
                            {
                                // The widest texture of each name wins: a 2048-wide copy replaces
                                // a 512-wide one, while an equal width keeps the first.
                                _byName[tex.Name] = tex;
                            }
                        }
                    }
                }
                catch
                {
                    /* Unreadable texture dictionary: shaders referencing it fall back to swatches. */
                }
            }
            return _byName;
        }

        /// <summary>Decodes a texture (at most 1024 a side) into BGRA32 pixels, tinted by its palette if any; null when unsupported.</summary>
        private static (PreviewTexture? Texture, TintedTexture? Tinted) Decode(Texture t, Texture? palette)
        {
            try
            {
                // The body texture is capped at 1024 on its longer edge through mip selection.
                var (pixels, w, h) = ExtractPixels(t, 1024);
                if (pixels is null)
                {
                    return (null, null);
                }
                if (palette is not null)
                {
                    // The palette is read at full size (no cap).
                    var (mask, mw, mh) = ExtractPixels(palette, int.MaxValue);
                    if (mask is not null)
                    {
                        var tinted = new TintedTexture(pixels, w, h, mask, mw, mh);
                        // Get(0) supplies the plain texture; the tinted object is returned
                        // alongside it for later use.
                        return (tinted.Get(0), tinted);
                    }
                }
                return (new PreviewTexture(w, h, pixels), null);
            }
            catch
            {
                // Any decode failure yields no texture instead of aborting the mesh.
                return (null, null);
            }
        }

        /// <summary>
        /// The first mip at most <paramref name="maxEdge"/> a side.
        /// </summary>
        private static (uint[]? Pixels, int Width, int Height) ExtractPixels(Texture t, int maxEdge)
        {
            // Steps down the mips while the larger edge exceeds maxEdge and another level exists.
            // 4096×2048 with a cap of 1024 stops at level 2, which is 1024×512.
            var level = 0;
            while (level + 1 < t.Levels && Math.Max(t.Width >> level, t.Height >> level) > maxEdge)
            {
                level++;
            }
            // Never below 1 pixel, even for non-square textures at deep levels.
            var w = Math.Max(1, t.Width >> level);
            var h = Math.Max(1, t.Height >> level);
            var raw = DDSIO.GetPixels(t, level);
            // A missing buffer, or one too short for w×h four-byte pixels, counts as unsupported.
            if (raw is null || raw.Length < w * h * 4)
            {
                return (null, 0, 0);
            }
            // Every four bytes are reinterpreted as one uint in the machine's byte order and then
            // copied, so the pixels no longer share the raw buffer.
            return (MemoryMarshal.Cast<byte, uint>(raw.AsSpan(0, w * h * 4)).ToArray(), w, h);
        }
    }
}
