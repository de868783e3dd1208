/*
 * Installs one loaded package into a game folder by walking its entries in order and handling each
 * by kind. RunInstallation sets up step counting and the Gen9 flag, then ApplyEntries recurses
 * through archive entries, carrying the open archive and its game-relative location. Resolve and
 * OpenArchive turn a package path into an archive plus an inner path, and disk archives are opened
 * through their mods folder copy. Every write, including the result of an XML or text edit, goes
 * through WriteFile, which backs a disk file up the first time it is touched. The lists of written
 * paths, backups and XML additions fill as entries run and are read through the getters
 * afterwards; RunInstallation never clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using App.Installer;
using App.Notifications;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Services;

namespace Bindings
{
    /// <summary>
    /// Carries out the install entries of one loaded package on a game folder: copies its files into
    /// the folder or into RPF archives (game archives are edited in their mods folder copy), deletes
    /// entries, applies XML and text edits, keeps backups of what it changes, and records what it
    /// wrote. Paths in the package are relative to the game folder or to the enclosing archive.
    /// </summary>
    public class ModInstallSession
    {
        /// <summary>
        /// Root of every relative path; FullPath refuses any path that resolves outside it.
        /// </summary>
        private readonly string gamePath;
        private readonly PackageLoader package;
        private readonly bool createBackups;
        private readonly Action<string> log;
        private readonly IGen9ConversionService gen9Service;

        /// <summary>
        /// Holds game-relative paths of disk files and created archives, and archive location
        /// joined with inner path for files written into archives.
        /// </summary>
        private readonly List<string> writtenPaths = new List<string>();
        private readonly List<BackupEntry> backupEntries = new List<BackupEntry>();
        /// <summary>
        /// One entry per node added by EditXml; replacements and removals are not recorded here.
        /// </summary>
        private readonly List<XmlModificationEntry> xmlModifications = new List<XmlModificationEntry>();
        // Game-relative files already backed up, or made by this session, so they are copied aside once at most.
        private readonly HashSet<string> touchedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Relative to the game folder and fixed when the session is constructed, so every backup
        /// of a session lands under one folder. The name has one-second resolution, so two sessions
        /// built in the same second share it.
        /// </summary>
        private readonly string backupFolder = Path.Combine("nexus_backups", DateTime.Now.ToString("yyyyMMdd_HHmmss"));

        /// <summary>
        /// Set per run and read by ApplyEntries for its step reports.
        /// </summary>
        private IProgress<OivProgressReport>? progress;
        /// <summary>
        /// Taken from IsGen9Folder at the start of each run; when true, files written into archives
        /// may first be converted by the Gen9 service.
        /// </summary>
        private bool isEnhanced;
        /// <summary>
        /// totalSteps and doneSteps give the reported percentage, and both are reset at the start
        /// of each run.
        /// </summary>
        private int totalSteps;
        private int doneSteps;

        public ModInstallSession(string gamePath, PackageLoader package, bool createBackups, Action<string> log, IGen9ConversionService gen9Service)
        {
            this.gamePath = gamePath;
            this.package = package;
            this.createBackups = createBackups;
            this.log = log;
            this.gen9Service = gen9Service;
        }

        /// <summary>
        /// Applies every entry in order. Stops at the first failure, reports it and returns false;
        /// what was written before the failure stays written.
        /// </summary>
        public bool RunInstallation(IProgress<OivProgressReport>? progress)
        {
            // Kept in a field so the recursive ApplyEntries can report without passing it down.
            this.progress = progress;
            // An archive entry counts as one step plus its children, matching the single increment
            // per entry in ApplyEntries. Max keeps the divisor at least 1 for an empty package.
            // Two files and an archive holding three entries give 2 + 1 + 3 = 6.
            totalSteps = Math.Max(1, CountSteps(package.Items));
            doneSteps = 0;
            try
            {
                // Detected inside the try, so a failure here is reported like any install failure.
                isEnhanced = gen9Service.IsGen9Folder(gamePath);
                // Top-level entries start at the game folder, with no open archive and an empty
                // location.
                ApplyEntries(package.Items, null, string.Empty);
                log($"Package installed: {writtenPaths.Count} file(s) written, {xmlModifications.Count} XML addition(s), {backupEntries.Count} backup(s).");
                // The only 100 percent report on success, because step reports stop at 99.
                progress?.Report(new OivProgressReport { Percentage = 100, CurrentStep = package.Meta.GetName(), IsSuccess = true });
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from path checks, archive opening, XPath lookups or file I/O ends
                // up here. The result lists keep what was gathered before it, so callers can still
                // read them.
                log($"Install stopped: {ex.Message}");
                progress?.Report(new OivProgressReport { Percentage = 100, CurrentStep = package.Meta.GetName(), DetailLog = ex.Message, IsError = true });
                return false;
            }
        }

        /// <summary>
        /// These getters return the live lists rather than copies, so they show whatever runs have
        /// added.
        /// </summary>
        public IEnumerable<string> GetWrittenPaths() => writtenPaths;

        public List<BackupEntry> GetBackupEntries() => backupEntries;

        public List<XmlModificationEntry> GetXmlModifications() => xmlModifications;

        /// <summary>
        /// Recursive like ApplyEntries, so nested archives at any depth are counted.
        /// </summary>
        private static int CountSteps(List<ManifestEntry> entries) =>
            entries.Sum(e => e is ArchiveEntry archive ? 1 + CountSteps(archive.GetEntries()) : 1);

        /// <summary>
        /// Applies entries at a location: the game folder (archive null) or an open archive, whose
        /// game-relative path is location.
        /// </summary>
        private void ApplyEntries(List<ManifestEntry> entries, RpfFile? archive, string location)
        {
            foreach (var entry in entries)
            {
                // Counted before the entry is applied, so the report names the entry being worked
                // on. An entry of a kind not handled below still uses up a step.
                doneSteps++;
                // Capped at 99 so that the final 100 comes only from RunInstallation. With 6
                // steps, the third entry reports 3 * 100 / 6 = 50.
                progress?.Report(new OivProgressReport { Percentage = Math.Min(99.0, doneSteps * 100.0 / totalSteps), CurrentStep = entry.ToString() ?? string.Empty, DetailLog = location });

                switch (entry)
                {
                    case BinaryFileEntry file:
                        {
                            // Writes create missing folders and archives along the target path,
                            // and the bytes come from the package's own source entry.
                            var (target, targetLocation, inner) = Resolve(archive, location, file.GetTarget(), true);
                            WriteFile(target, targetLocation, inner, package.ReadBytes(file.GetSource()));
                            break;
                        }
                    case DeleteFileEntry delete:
                        {
                            // Deletes create nothing, so an archive on the path that is in neither
                            // the mods folder nor the game throws and stops the run.
                            var (target, targetLocation, inner) = Resolve(archive, location, delete.GetPath(), false);
                            DeleteFile(target, targetLocation, inner);
                            break;
                        }
                    case ArchiveEntry nested:
                        {
                            // The entry's enabled flag is the create flag for the archive, and its
                            // children then apply inside that archive with the extended location.
                            var (opened, openedLocation) = OpenArchive(archive, location, nested.GetTitle(), nested.IsEnabled());
                            log($"Archive {openedLocation}");
                            ApplyEntries(nested.GetEntries(), opened, openedLocation);
                            break;
                        }
                    // XML and text edits resolve their own target path against the current archive
                    // and location.
                    case ContainerBase xml:
                        EditXml(xml, archive, location);
                        break;
                    case RecordNode text:
                        EditText(text, archive, location);
                        break;
                }
            }
        }

        // ---------------------------------------------------------------- paths and archives

        private static string[] SplitPath(string path) =>
            (path ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Compares against the extension held in GameDirectoryService.DlcRpfExt, ignoring case.
        /// </summary>
        private static bool IsArchiveName(string name) =>
            name.EndsWith(GameDirectoryService.DlcRpfExt, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Splits a path at its last archive: the archive that holds the named file (null: the game
        /// folder), that archive's game-relative path, and the path inside it.
        /// </summary>
        private (RpfFile? Archive, string Location, string Inner) Resolve(RpfFile? archive, string location, string path, bool create)
        {
            var parts = SplitPath(path);
            // An empty or separator-only path has no file name to act on.
            if (parts.Length == 0)
                throw new InvalidDataException($"Empty path in {location}");
            // The search starts at the second-to-last part and runs backward, so the final part,
            // the file itself, is never taken as an archive. For
            // update/update.rpf/common/data/x.meta the match is at index 1, so update/update.rpf
            // is opened and common/data/x.meta becomes the inner path. A single-part path stays a
            // plain file at the current location, even when it ends in the archive extension.
            int last = parts.Length > 1 ? Array.FindLastIndex(parts, parts.Length - 2, parts.Length - 1, IsArchiveName) : -1;
            // With no archive on the path, the file lives directly in the current location,
            // whether that is the game folder or the open archive.
            if (last < 0)
                return (archive, location, Path.Combine(parts));
            var (opened, openedLocation) = OpenArchive(archive, location, Path.Combine(parts.Take(last + 1).ToArray()), create);
            return (opened, openedLocation, Path.Combine(parts.Skip(last + 1).ToArray()));
        }

        /// <summary>
        /// Game-relative path in the mods folder: archives and archive files are installed into the
        /// mods folder copy, so a path is given the mods prefix unless it has one.
        /// </summary>
        private static string ToModsPath(string relativePath)
        {
            // A path whose first part already is the mods folder name is kept. Any other path is
            // placed under that folder, so update/update.rpf becomes the mods folder name joined
            // with update/update.rpf.
            var parts = SplitPath(relativePath);
            return parts[0].Equals(GameDirectoryService.ModsFolderName, StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(parts)
                : Path.Combine(GameDirectoryService.ModsFolderName, Path.Combine(parts));
        }

        private string FullPath(string relativePath)
        {
            // GetFullPath collapses .. segments before the prefix check. The root carries a
            // trailing separator, so a sibling folder is rejected: with game folder D:\Game, the
            // path ..\GameX\a resolves to D:\GameX\a, which does not start with D:\Game\ and
            // throws. The game folder itself is also rejected this way.
            string full = Path.GetFullPath(Path.Combine(gamePath, relativePath));
            string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(gamePath)) + Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException(relativePath);
            return full;
        }

        /// <summary>
        /// Opens the archive at a path relative to the game folder (archive null) or to an open
        /// archive, walking into nested archives. With create, missing folders and archives are made.
        /// </summary>
        private (RpfFile Archive, string Location) OpenArchive(RpfFile? archive, string location, string path, bool create)
        {
            var parts = SplitPath(path);
            // The last part must name an archive, because the walk below ends on that archive.
            if (parts.Length == 0 || !IsArchiveName(parts[^1]))
                throw new InvalidDataException($"Not an archive path: {path}");

            int i = 0;
            // From the game folder, the first archive on the path is the disk file, opened through
            // its mods folder copy, and the parts after it are walked inside it. first is never
            // negative here, since the last part is an archive.
            if (archive == null)
            {
                int first = Array.FindIndex(parts, IsArchiveName);
                location = ToModsPath(Path.Combine(parts.Take(first + 1).ToArray()));
                archive = OpenDiskArchive(location, create);
                i = first + 1;
            }

            // Root is non-null for scanned archives, because OpenDiskArchive checks it.
            var dir = archive.Root!;
            // Each part extends the game-relative location. Archive names step into a nested
            // archive, and other parts step into a directory, created when create is set. For
            // update/update.rpf/x64/dlcpacks/foo/dlc.rpf, x64, dlcpacks and foo are directories
            // and dlc.rpf is opened inside update.rpf.
            for (; i < parts.Length; i++)
            {
                location = Path.Combine(location, parts[i]);
                if (IsArchiveName(parts[i]))
                {
                    archive = OpenNestedArchive(archive, dir, parts[i], create, location);
                    dir = archive.Root!;
                }
                else
                {
                    dir = FindDirectory(dir, parts[i], create) ?? throw new DirectoryNotFoundException(location);
                }
            }
            return (archive, location);
        }

        /// <summary>
        /// Opens an archive file in the mods folder. When it is missing there, the game's original is
        /// copied in; without an original it is created if allowed.
        /// </summary>
        private RpfFile OpenDiskArchive(string modsPath, bool create)
        {
            string full = FullPath(modsPath);
            if (File.Exists(full))
            {
                // An existing mods copy is about to change, so it is backed up first, at most once
                // per session.
                Backup(modsPath);
            }
            else
            {
                // The game's original sits at the same path without the leading mods folder part.
                string original = FullPath(Path.Combine(SplitPath(modsPath).Skip(1).ToArray()));
                // The path is marked before copying, so a later Backup of this mods path does
                // nothing. The copy is made by this session, and the game's own file is left as it
                // is.
                touchedFiles.Add(modsPath);
                if (File.Exists(original))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(full)!);
                    // Copies without overwrite, since the mods copy was just found missing.
                    File.Copy(original, full);
                    log($"Copied the original archive into {modsPath}");
                }
                else if (create)
                {
                    log($"Creating archive {modsPath}");
                    writtenPaths.Add(modsPath);
                    // A new archive is returned without scanning and is recorded as written.
                    return RpfFile.CreateNew(gamePath, modsPath);
                }
                else
                {
                    throw new FileNotFoundException($"Archive not found: {modsPath}", full);
                }
            }

            var rpf = new RpfFile(full, modsPath);
            string? error = null;
            // Only the first scan error is kept, and it becomes the exception message when no root
            // was read.
            rpf.ScanStructure(null, e => error ??= e);
            return rpf.Root != null ? rpf : throw new InvalidDataException(error ?? $"Cannot open archive {modsPath}");
        }

        private RpfFile OpenNestedArchive(RpfFile parent, RpfDirectoryEntry dir, string name, bool create, string location)
        {
            // Nested archives found by the scan are in the parent's Children. One is taken when
            // its entry sits in this directory under the same name, ignoring case.
            var child = parent.Children?.FirstOrDefault(c => c.ParentFileEntry?.Parent == dir && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (child != null)
                return child;
            // A file with this name that the scan did not open as a child is refused instead of
            // being replaced by a new archive.
            if (dir.Files.Any(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidDataException($"Cannot open the nested archive {location} (encrypted or not an RPF7 archive)");
            if (!create)
                throw new FileNotFoundException($"Archive not found: {location}");
            log($"Creating archive {location}");
            writtenPaths.Add(location);
            return RpfFile.CreateNew(dir, name);
        }

        /// <summary>
        /// With create, every lookup goes through RpfFile.CreateDirectory; without it, a missing
        /// directory yields null.
        /// </summary>
        private static RpfDirectoryEntry? FindDirectory(RpfDirectoryEntry dir, string name, bool create) =>
            create
                ? RpfFile.CreateDirectory(dir, name)
                : dir.Directories.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Walks folders without creating them, and returns null as soon as a folder or the file is
        /// missing.
        /// </summary>
        private static RpfFileEntry? FindFile(RpfFile archive, string inner)
        {
            var parts = SplitPath(inner);
            var dir = archive.Root;
            for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                dir = FindDirectory(dir, parts[i], false);
            return dir?.Files.FirstOrDefault(f => f.Name.Equals(parts[^1], StringComparison.OrdinalIgnoreCase));
        }

        // ---------------------------------------------------------------- files

        /// <summary>
        /// Copies a game-relative file aside (same layout as BackupManager) the first time this
        /// session changes it. Files this session made are not backed up.
        /// </summary>
        private void Backup(string relativePath)
        {
            // Add returns false for a path already seen, so each file is considered once per
            // session. The mark is set even when backups are off or the file is missing, so a file
            // this session creates is never copied aside later.
            if (!touchedFiles.Add(relativePath))
                return;
            string full = FullPath(relativePath);
            if (!createBackups || !File.Exists(full))
                return;
            // The backup keeps the file's relative layout under the session folder and is itself
            // checked by FullPath.
            string backupPath = Path.Combine(backupFolder, relativePath);
            string backupFull = FullPath(backupPath);
            Directory.CreateDirectory(Path.GetDirectoryName(backupFull)!);
            // With overwrite on, a file already in the backup folder, such as one from a session
            // built in the same second, is replaced.
            File.Copy(full, backupFull, true);
            backupEntries.Add(new BackupEntry { OriginalPath = relativePath, BackupPath = backupPath });
            log($"Backup: {relativePath} -> {backupPath}");
        }

        private byte[]? ReadFile(RpfFile? archive, string inner)
        {
            // A missing file or entry gives null, which callers treat as absent. An entry that
            // exists but cannot be extracted throws instead.
            if (archive == null)
            {
                string full = FullPath(inner);
                return File.Exists(full) ? File.ReadAllBytes(full) : null;
            }
            var entry = FindFile(archive, inner);
            return entry == null ? null : archive.ExtractFile(entry) ?? throw new InvalidDataException($"Cannot read {inner} in {archive.Path}");
        }

        private void WriteFile(RpfFile? archive, string location, string inner, byte[] data)
        {
            if (archive == null)
            {
                // A whole archive file goes to the mods folder, like the archives edited in place.
                string relativePath = IsArchiveName(inner) ? ToModsPath(inner) : inner;
                string full = FullPath(relativePath);
                // The backup runs before the write, so it copies the file as it was before this
                // session.
                Backup(relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(full)!);
                File.WriteAllBytes(full, data);
                writtenPaths.Add(relativePath);
                log($"Copied {relativePath}");
                return;
            }

            var parts = SplitPath(inner);
            var dir = archive.Root!;
            // Missing directories inside the archive are created along the inner path.
            foreach (var part in parts.Take(parts.Length - 1))
                dir = RpfFile.CreateDirectory(dir, part);
            string name = parts[^1];
            // Converts only in a Gen9 folder and only data the service flags; a null result keeps
            // the original bytes.
            if (isEnhanced && gen9Service.NeedsGen9Conversion(name, data))
            {
                var converted = gen9Service.ConvertToLegacy(data, Path.GetExtension(name).ToLowerInvariant(), name, log);
                if (converted != null)
                    data = converted;
            }
            // The bytes are wrapped by RpfResourceHelpers according to the file name before they
            // are stored.
            RpfFile.CreateFile(dir, name, RpfResourceHelpers.WrapAsResource(name, data), true);
            // Recorded as the archive location joined with the inner path.
            writtenPaths.Add(Path.Combine(location, inner));
            log($"Copied {inner} into {location}");
        }

        private void DeleteFile(RpfFile? archive, string location, string inner)
        {
            if (archive == null)
            {
                // On disk the path is used as given; it is not moved into the mods folder the way
                // WriteFile moves archive files.
                string full = FullPath(inner);
                if (File.Exists(full))
                {
                    Backup(inner);
                    File.Delete(full);
                    log($"Deleted {inner}");
                }
                else if (Directory.Exists(full))
                {
                    // A directory is deleted with its contents and without a backup.
                    Directory.Delete(full, true);
                    log($"Deleted {inner}");
                }
                // Nothing at the path is not an error.
                return;
            }

            var parts = SplitPath(inner);
            var dir = archive.Root;
            for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                dir = FindDirectory(dir, parts[i], false);
            // A missing folder inside the archive ends the delete quietly, as does a missing entry
            // below.
            if (dir == null)
                return;
            var file = dir.Files.FirstOrDefault(f => f.Name.Equals(parts[^1], StringComparison.OrdinalIgnoreCase));
            var folder = dir.Directories.FirstOrDefault(d => d.Name.Equals(parts[^1], StringComparison.OrdinalIgnoreCase));
            if (file == null && folder == null)
                return;
            // A file is chosen over a folder of the same name, and the cast lets ?? yield either
            // one as an RpfEntry.
            RpfFile.DeleteEntry((RpfEntry?)file ?? folder!);
            log($"Deleted {inner} from {location}");
        }

        // ---------------------------------------------------------------- XML and text edits

        /// <summary>
        /// Adds (last child by default, else first child), replaces and removes the nodes that the
        /// entries' XPaths select in one XML file.
        /// </summary>
        private void EditXml(ContainerBase container, RpfFile? archive, string location)
        {
            // Unlike text edits, XML edits never create anything: the archive and the file must
            // already exist.
            var (target, targetLocation, inner) = Resolve(archive, location, container.GetTitle(), false);
            byte[] data = ReadFile(target, inner) ?? throw new FileNotFoundException($"XML file not found: {Path.Combine(targetLocation, inner)}");

            // PreserveWhitespace keeps the file's layout, so only the edited nodes change in the
            // output.
            var doc = new XmlDocument { PreserveWhitespace = true };
            using (var stream = new MemoryStream(data))
                doc.Load(stream);

            // The archive file on disk that holds the XML file, and the file's path inside it.
            var diskArchive = target;
            // Climbs to the outermost archive, the one that is a file on disk. For an XML file on
            // disk there is none, and the inner path is used as it is.
            while (diskArchive?.Parent != null)
                diskArchive = diskArchive.Parent;
            string internalPath = diskArchive == null ? inner : Path.GetRelativePath(diskArchive.Path, Path.Combine(targetLocation, inner));

            // Additions, replacements and removals run in that order on the same document, so a
            // later XPath sees nodes that earlier steps added or replaced.
            foreach (var property in container.GetProperties())
            {
                var node = SelectNode(doc, property.GetKey(), inner);
                var fragment = doc.CreateDocumentFragment();
                fragment.InnerXml = property.GetValue();
                // The addition's type is compared with BindingMetadata.Messages.lcd(): an equal
                // value appends, and any other value prepends.
                if (property.GetType_() == BindingMetadata.Messages.lcd())
                    node.AppendChild(fragment);
                else
                    node.PrependChild(fragment);
                // Only additions are recorded, with the outer archive and the trimmed added
                // markup.
                xmlModifications.Add(new XmlModificationEntry
                {
                    TargetRpf = diskArchive?.FilePath ?? string.Empty,
                    InternalPath = internalPath,
                    AddedLine = property.GetValue().Trim()
                });
            }
            foreach (var replacement in container.GetEventNodes())
            {
                var node = SelectNode(doc, replacement.GetKey(), inner);
                // When an XPath lands on an attribute, only its value is replaced, and the
                // replacement text is not parsed as XML.
                if (node is XmlAttribute attribute)
                {
                    attribute.Value = replacement.GetValue();
                    continue;
                }
                var fragment = doc.CreateDocumentFragment();
                fragment.InnerXml = replacement.GetValue();
                // Otherwise the node is swapped for the parsed fragment, which may hold several
                // nodes or none.
                node.ParentNode!.ReplaceChild(fragment, node);
            }
            foreach (var removal in container.GetValues())
            {
                // Removals read their XPath from ItemValue; an attribute is removed from its
                // element, and any other node from its parent.
                var node = SelectNode(doc, removal.ItemValue(), inner);
                if (node is XmlAttribute attribute)
                    attribute.OwnerElement?.Attributes.Remove(attribute);
                else
                    node.ParentNode!.RemoveChild(node);
            }

            using var output = new MemoryStream();
            // Writes UTF-8 without a byte order mark, and writes a declaration only when the
            // source began with one.
            using (var writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = doc.FirstChild is not XmlDeclaration }))
                doc.Save(writer);
            // Written back through WriteFile, so a disk file is backed up and an archive file
            // passes the same Gen9 check as any other.
            WriteFile(target, targetLocation, inner, output.ToArray());
        }

        /// <summary>
        /// The helper may fall back to another lookup; if nothing is found, the exception stops the
        /// whole install.
        /// </summary>
        private static XmlNode SelectNode(XmlDocument doc, string xpath, string file) =>
            XmlPathHelper.SelectSingleNodeOrFallback(doc, xpath, out _)
            ?? throw new InvalidDataException($"XPath {xpath} selects nothing in {file}");

        /// <summary>
        /// Edits a text file line by line: inserts next to a matching line (after it by default,
        /// else before), replaces matching lines, appends lines and deletes matching lines. A line
        /// matches when it equals the given text under the default condition, else when it contains it.
        /// </summary>
        private void EditText(RecordNode text, RpfFile? archive, string location)
        {
            // The entry's enabled flag lets missing archives on the path be created and lets a
            // missing file start empty.
            var (target, targetLocation, inner) = Resolve(archive, location, text.GetTitle(), text.IsEnabled());
            byte[]? data = ReadFile(target, inner);
            if (data == null && !text.IsEnabled())
                throw new FileNotFoundException($"Text file not found: {Path.Combine(targetLocation, inner)}");

            string content = data == null ? string.Empty : Encoding.UTF8.GetString(data);
            // One CRLF anywhere makes the whole file CRLF; otherwise lines are split and joined on
            // LF.
            string newline = content.Contains("\r\n") ? "\r\n" : "\n";
            var lines = content.Length == 0 ? new List<string>() : content.Split(newline).ToList();
            // Split leaves an empty last element after a final newline, so it is dropped here and
            // restored at the end. For a\nb\n the split gives a, b and an empty string, the edits
            // see a and b, and the result gets its final newline back.
            bool endsWithNewline = lines.Count > 0 && lines[^1].Length == 0;
            if (endsWithNewline)
                lines.RemoveAt(lines.Count - 1);

            foreach (var insert in text.GetChildren())
            {
                // Each insert uses the first matching line. Inserts use
                // BindingMetadata.Messages.kym() as the default mode, while replacements and
                // deletions use lca().
                int index = lines.FindIndex(l => LineMatches(l, insert.GetKey(), insert.GetMode(), BindingMetadata.Messages.kym()));
                if (index < 0)
                    throw new InvalidDataException($"Line {insert.GetKey()} not found in {inner}");
                // A category equal to lbw() inserts after the match, and any other category
                // inserts before it.
                lines.Insert(insert.GetCategory() == BindingMetadata.Messages.lbw() ? index + 1 : index, insert.GetContent());
            }
            foreach (var replace in text.GetEvents())
            {
                // Every matching line is replaced, and at least one must match or the install
                // stops.
                var matching = lines.Select((l, i) => (l, i)).Where(x => LineMatches(x.l, replace.GetTarget(), replace.GetMode(), BindingMetadata.Messages.lca())).ToList();
                if (matching.Count == 0)
                    throw new InvalidDataException($"Line {replace.GetTarget()} not found in {inner}");
                foreach (var (_, i) in matching)
                    lines[i] = replace.GetContent();
            }
            // Appends run after inserts and replacements but before deletions, so a deletion can
            // remove an appended line that matches.
            foreach (var append in text.GetLineAppends())
                lines.Add(append.GetContent());
            // A deletion that matches nothing is not an error.
            foreach (var delete in text.GetCalls())
                lines.RemoveAll(l => LineMatches(l, delete.GetContent(), delete.GetMode(), BindingMetadata.Messages.lca()));

            // A newly created file ends with a newline. An existing empty file does not, since
            // endsWithNewline is false for it.
            string result = string.Join(newline, lines) + (endsWithNewline || data == null ? newline : string.Empty);
            WriteFile(target, targetLocation, inner, Encoding.UTF8.GetBytes(result));
        }

        /// <summary>
        /// The default mode compares trimmed texts, ignoring case; other modes test whether the
        /// untrimmed line contains the trimmed text. So "  Foo bar" matches "foo bar" under the
        /// default mode and "bar" under another mode, and under another mode an empty text matches
        /// every line.
        /// </summary>
        private static bool LineMatches(string line, string text, string mode, string defaultMode) =>
            mode == defaultMode
                ? line.Trim().Equals(text.Trim(), StringComparison.OrdinalIgnoreCase)
                : line.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
