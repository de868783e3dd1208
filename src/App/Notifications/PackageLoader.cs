/*
 * Loads an installable package and parses its XML manifest into Meta and a tree of ManifestEntry
 * items. A zip package is extracted to a temporary directory, while an RPF package is read in
 * place through CodeWalker. Open picks the loader by file extension, and each loader finds the
 * manifest, calls ParseManifest and then looks for an icon. ParseManifest hands sections to
 * ParseAttributes, ParseAuthors and ParseChildren, and CreateEntry sends each element to a
 * type-specific parser, recursing through folders. ReadBytes, GetFileSize and ExportFile read from
 * the RPF when Archive is set, otherwise from disk through ResolvePath, and Dispose deletes the
 * temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using CodeWalker.GameFiles;
using App.Installer;
using Extended;

namespace App.Notifications;

/// <summary>
/// Represents a loaded OMP mod for installation or viewing
/// </summary>
public class PackageLoader : IDisposable
{
    #region Properties
    /// <summary>
    /// Filled in place by ParseAttributes, ParseAuthors and the game tag in ParseManifest; missing
    /// sections keep the InstallOptions defaults, but fields read through GetChildText inside a
    /// present section become empty strings when their child is missing.
    /// </summary>
    public InstallOptions Meta { get; private set; } = new InstallOptions();

    /// <summary>
    /// Gets or sets the list of components in the mod
    /// </summary>
    public List<ManifestEntry> Items { get; private set; } = new List<ManifestEntry>();

    /// <summary>
    /// Stays null when no icon is found; Create takes it from its argument without setting
    /// IconPath.
    /// </summary>
    public byte[] IconData { get; private set; }
    /// <summary>
    /// Path of the icon on disk: a file inside the extracted zip, or a copy written into the
    /// temporary directory for RPF packages.
    /// </summary>
    public string IconPath { get; private set; }

    /// <summary>
    /// Gets or sets whether the mod is a replace mod
    /// </summary>
    public bool IsUpdate { get; set; }

    /// <summary>
    /// Gets or sets the base directory for resolving relative file paths.
    /// </summary>
    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the loaded file.
    /// </summary>
    public string DefaultFile { get; set; } = BindingMetadata.Messages.kzs();

    /// <summary>
    /// Gets or sets the RPF file entry for RPF-based mods.
    /// </summary>
    public RpfFile Archive { get; private set; }

    /// <summary>
    /// Internal temp directory for extracted mods.
    /// </summary>
    private string tempDirectory = string.Empty;
    #endregion

    #region Static Factory Methods

    /// <summary>
    /// Loads an OMP mod from the specified file or directory.
    /// </summary>
    public static PackageLoader Open(string filePath)
    {
        var loader = new PackageLoader();

        // This check runs before loading, so the file name alone can make IsUpdate true; the
        // loaders may set it later but never clear it.
        if (filePath.EndsWith(BindingMetadata.Messages.kzn(), StringComparison.OrdinalIgnoreCase))
        {
            loader.IsUpdate = true;
        }
        // Only this extension selects the RPF loader and every other path goes to LoadArchive as a
        // zip; loading exceptions propagate, so no loader is returned on failure.
        if (filePath.EndsWith(BindingMetadata.Messages.kwv(), StringComparison.OrdinalIgnoreCase)) //load rpf

            loader.LoadRpf(filePath);
        else
            loader.LoadArchive(filePath);

        return loader;
    }
    /// <summary>
    /// Builds a loader from values already in memory: no temp directory or Archive is set, so reads
    /// resolve against name as a directory and Dispose deletes nothing. Null meta or items are
    /// replaced with empty instances.
    /// </summary>
    public static PackageLoader Create(InstallOptions meta, string name, List<ManifestEntry> items, byte[] iconData = null)
    {
        var loader = new PackageLoader();
        loader.Meta = meta ?? new InstallOptions();
        loader.Name = name;
        loader.Items = items ?? new List<ManifestEntry>();
        loader.IconData = iconData;
        return loader;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Loads an OMP mod from a zip file or directory.
    /// </summary>
    private void LoadArchive(string source)
    {

        //Load and parse the XML
        tempDirectory = TempPaths.CreateWorkingDirectory(source, BindingMetadata.Messages.kzo());
        // All later steps, manifest lookup, icon lookup and ResolvePath, work on this extracted
        // copy rather than on the zip itself.
        ZipFile.ExtractToDirectory(source, tempDirectory);

        // Name is the base folder for ResolvePath; it is set even when that folder is absent from
        // the package, in which case ResolvePath falls back to tempDirectory.
        Name = Path.Combine(tempDirectory, BindingMetadata.Messages.kzp());

        //Check for the model file in both new and legacy format
        string[] modelFileCandidates = new[] { BindingMetadata.Messages.kzq(), BindingMetadata.Messages.kzr(), BindingMetadata.Messages.kzs() };
        string modelFullPath = null;
        // Candidates are tried in array order at the extraction root, and the first existing one
        // wins, so a package holding several manifest names uses the first one listed.
        foreach (var candidate in modelFileCandidates)
        {
            var candidatePath = Path.Combine(tempDirectory, candidate);
            if (File.Exists(candidatePath))
            {
                modelFullPath = candidatePath;
                DefaultFile = candidate;
                // A manifest file name starting with this prefix marks an update package; the root
                // element can set the same flag later in ParseManifest.
                if( candidate.StartsWith(BindingMetadata.Messages.kzt(), StringComparison.OrdinalIgnoreCase))
                {
                    IsUpdate = true;
                }
                break;
            }
        }

        //Can't find standard components, check for known alternative?
        if (modelFullPath == null)
        {
            // Fallback for a manifest inside a subfolder: every level is searched with the pattern
            // from Messages, keeping the first file named like one of the three candidates.
            var replaceRpf = Directory.GetFiles(tempDirectory, BindingMetadata.Messages.koh(), SearchOption.AllDirectories)
            .FirstOrDefault(f => Path.GetFileName(f).Equals(BindingMetadata.Messages.kzq(), StringComparison.OrdinalIgnoreCase) ||
                                 Path.GetFileName(f).Equals(BindingMetadata.Messages.kzr(), StringComparison.OrdinalIgnoreCase) ||
                                 Path.GetFileName(f).Equals(BindingMetadata.Messages.kzs(), StringComparison.OrdinalIgnoreCase));
            if (replaceRpf != null)
            {
                modelFullPath = replaceRpf;
                // Only the file name is kept, so the subfolder the manifest came from is not
                // recorded.
                DefaultFile = Path.GetFileName(replaceRpf);
                if (DefaultFile.StartsWith(BindingMetadata.Messages.kzt(), StringComparison.OrdinalIgnoreCase))
                {
                    IsUpdate = true;
                }
            }
        }

        if (modelFullPath == null)
        {
            // The reported path is where the first candidate was expected, even though all three
            // names and the recursive search were tried.
            throw new FileNotFoundException(BindingMetadata.Messages.kzu(), Path.Combine(tempDirectory, BindingMetadata.Messages.kzq()));
        }

        // XML and root-name errors propagate from here, before any icon is read.
        ParseManifest(modelFullPath);

        string[] iconCandidates = new[] { BindingMetadata.Messages.kzv(), BindingMetadata.Messages.kzw(), BindingMetadata.Messages.kzx(), BindingMetadata.Messages.kzy(), BindingMetadata.Messages.kzz() };

        // Icon names are tried at the extraction root in array order; the first existing file is
        // read fully into memory.
        foreach (var icon in iconCandidates)
        {
            string iconPath = Path.Combine(tempDirectory, icon);
            if (File.Exists(iconPath))
            {
                IconPath = iconPath;
                IconData = File.ReadAllBytes(iconPath);
                break;
            }
        }
        // If no icon found, try to find any image in the directory
        if (IconData == null)
        {
            // Any failure in this recursive search is swallowed, leaving the package without an
            // icon rather than failing the load.
            try
            {
                var iconFiles = Directory.GetFiles(tempDirectory, BindingMetadata.Messages.laa(), SearchOption.AllDirectories);
                if (iconFiles.Length > 0)
                {
                    // The first file in GetFiles order is used; several images are not ranked.
                    IconPath = iconFiles[0];
                    IconData = File.ReadAllBytes(iconFiles[0]);
                }
            }
            catch { }
        }
    }
    /// <summary>
    /// Loads an OMP mod from an .rpf file.
    /// </summary>
    private void LoadRpf(string rpfPath)
    {
        // The RPF stays in place; only the manifest and the icon are copied out to disk.
        var rpfFile = new RpfFile(rpfPath, Path.GetFileName(rpfPath));
        // The structure is scanned before Root is read by the lookups below.
        rpfFile.ScanStructure(null, null);
        // Set before parsing so that ReadBytes, GetFileSize, ExportFile and FindEntry take the RPF
        // branch from here on.
        Archive = rpfFile;

        //Find the OMP XML file in the RPF
        var ompEntry = rpfFile.Root.Files.Find(f =>
            f.Name.Equals(BindingMetadata.Messages.kzq(), StringComparison.OrdinalIgnoreCase) ||
            f.Name.Equals(BindingMetadata.Messages.kzr(), StringComparison.OrdinalIgnoreCase) ||
            f.Name.Equals(BindingMetadata.Messages.kzs(), StringComparison.OrdinalIgnoreCase));
        // Only files directly under the RPF root are searched, unlike the recursive fallback for
        // zips.
        if (ompEntry == null)
            throw new FileNotFoundException(BindingMetadata.Messages.lab());

        // DefaultFile changes only for the update-prefixed name; any other manifest name leaves
        // the initial value.
        if (ompEntry.Name.StartsWith(BindingMetadata.Messages.kzt(), StringComparison.OrdinalIgnoreCase))
        {
            IsUpdate = true;
            DefaultFile = ompEntry.Name;
        }

        //Extract OMP XML to temp directory and parse it
        tempDirectory = Path.Combine(Path.GetTempPath(), BindingMetadata.Messages.kzo() + Guid.NewGuid().ToString(BindingMetadata.Messages.kom()));
        // A new GUID-named folder under the system temp path holds the extracted files, and
        // Dispose removes it.
        Directory.CreateDirectory(tempDirectory);
        var compPath = Path.Combine(tempDirectory, ompEntry.Name);
        var xmlData = rpfFile.ExtractFile(ompEntry);
        // ParseManifest loads from a path, so the manifest bytes are written to disk first.
        File.WriteAllBytes(compPath, xmlData);

        ParseManifest(compPath);

        // Takes the first root file whose name starts with the prefix from Messages; its extension
        // is not checked.
        var icon = rpfFile.Root.Files.Find(f =>f.Name.StartsWith(BindingMetadata.Messages.nlo(), StringComparison.OrdinalIgnoreCase)); 
        if (icon != null)
        {
            IconData = rpfFile.ExtractFile(icon);
            // The icon is written out too, so IconPath names a real file as it does for zip
            // packages.
            var imgPath = Path.Combine(tempDirectory, Path.GetFileName(icon.Name));
            File.WriteAllBytes(imgPath, IconData);
            IconPath = imgPath;
        }
    }
    /// <summary>
    /// Parses an OMP XML file and extracts all components.
    /// </summary>
    private void ParseManifest(string xmlPath)
    {
        var doc = new XmlDocument();
        // XmlDocument.Load throws XmlException on malformed XML, and neither loader catches it.
        doc.Load(xmlPath);

        var root = doc.DocumentElement;
        // The root element must carry one of two names, compared without case; any other root is
        // rejected.
        if (root == null || (!root.Name.Equals(BindingMetadata.Messages.kqp(), StringComparison.OrdinalIgnoreCase) &&
                            !root.Name.Equals(BindingMetadata.Messages.lac(), StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidDataException(BindingMetadata.Messages.lad());
        }
        //Check if this is a replacement file
        if (root.Name.Equals(BindingMetadata.Messages.lac(), StringComparison.OrdinalIgnoreCase))
        {
            // The second root name marks an update package, adding to the file-name checks in Open
            // and the loaders.
            IsUpdate = true;
        }

        //Parse attributes component
        var attrs = root.SelectSingleNode(BindingMetadata.Messages.lae());
        // Each section is optional and looked up by an XPath relative to the root; a missing
        // section leaves Meta unchanged.
        if (attrs != null)
        {
            ParseAttributes(attrs);
        }

        //Parse authors node
        var authorsNode = root.SelectSingleNode(BindingMetadata.Messages.laf());
        if (authorsNode != null)
        {
            ParseAuthors(authorsNode);
        }

        // Optional game tag.
        var gameNode = root.SelectSingleNode(BindingMetadata.Messages.lag());
        if (gameNode != null)
        {
            // Trimming and lowercasing make case and surrounding spaces irrelevant; a value
            // matching neither pair leaves the kind unchanged.
            var gameValue = gameNode.InnerText.Trim().ToLowerInvariant();
            if (gameValue == BindingMetadata.Messages.lah() || gameValue == BindingMetadata.Messages.lai())
                Meta.SetKind(ItemKind.Secondary);
            else if (gameValue == BindingMetadata.Messages.laj() || gameValue == BindingMetadata.Messages.lak())
                Meta.SetKind(ItemKind.Primary);
        }

        // Parse mod folder component
        var ompFolder = root.SelectSingleNode(BindingMetadata.Messages.kzp());
        if (ompFolder != null)
        {
            // Entries are appended to Items in document order.
            ParseChildren(ompFolder, Items);
        }
    }
    /// <summary>
    /// Parses the attributes component.
    /// </summary>
    private void ParseAttributes(XmlNode node)
    {
        // GetChildText gives an empty string for a missing child, so the name is overwritten with
        // empty rather than left alone.
        Meta.SetName(GetChildText(node, BindingMetadata.Messages.lal()));

        //Parse mod version
        var version = node.SelectSingleNode(BindingMetadata.Messages.lam());
        if (version != null)
        {
            // A missing or non-numeric value leaves the TryParse output at 0.
            int.TryParse(GetChildText(version, BindingMetadata.Messages.lan()), out int major);
            int.TryParse(GetChildText(version, BindingMetadata.Messages.lao()), out int min);
            // A major version of 0 or below becomes 1: text "abc" parses to 0 and is stored as 1,
            // while "3" stays 3; the minor version keeps 0 on failure.
            Meta.VersionMajor = major>0 ? major : 1;
            Meta.VersionMinor = min;
            // May end up empty, which lets the standalone child directly under the attributes node
            // supply the tag instead.
            Meta.VersionTag = GetChildText(version, BindingMetadata.Messages.lap());
        }
        //Parse minor version (standalone, only if version element didn't already set the legacy string)
        if (string.IsNullOrEmpty(Meta.VersionTag))
            Meta.VersionTag = GetChildText(node, BindingMetadata.Messages.lap());
        //Parse changelog
        var changelog = node.SelectSingleNode(BindingMetadata.Messages.laq());
        if (changelog != null)
        {
            // InnerText joins all descendant text, so markup inside the changelog is dropped.
            Meta.SetDescription(changelog.InnerText);
            // The same two attribute names carry link and title for changelog, description and
            // license; an absent attribute gives an empty string.
            Meta.DescriptionFooterLink = changelog.Attributes?[BindingMetadata.Messages.lar()]?.Value ?? string.Empty;
            Meta.DescriptionFooterLinkTitle = changelog.Attributes?[BindingMetadata.Messages.las()]?.Value ?? string.Empty;
        }

        //Parse description
        var description = node.SelectSingleNode(BindingMetadata.Messages.lat());
        if (description != null)
        {
            Meta.LargeDescription = description.InnerText;
            Meta.LargeDescriptionFooterLink = description.Attributes?[BindingMetadata.Messages.lar()]?.Value ?? string.Empty;
            Meta.LargeDescriptionFooterLinkTitle = description.Attributes?[BindingMetadata.Messages.las()]?.Value ?? string.Empty;
        }

        //Parse license
        var license = node.SelectSingleNode(BindingMetadata.Messages.lau());
        if (license != null)
        {
            Meta.License = license.InnerText;
            Meta.LicenseFooterLink = license.Attributes?[BindingMetadata.Messages.lar()]?.Value ?? string.Empty;
            Meta.LicenseFooterLinkTitle = license.Attributes?[BindingMetadata.Messages.las()]?.Value ?? string.Empty;
        }

        //Parse extra fields
        var extraFields = node.SelectSingleNode(BindingMetadata.Messages.lav());
        if (extraFields != null)
        {
            Meta.SetAuthor(GetChildText(extraFields, BindingMetadata.Messages.law()));
            Meta.AuthorActionLink = GetChildText(extraFields, BindingMetadata.Messages.lax());
            // An empty primary link falls back to the second child name; if both are missing the
            // link stays empty.
            if (string.IsNullOrEmpty(Meta.AuthorActionLink))
                Meta.AuthorActionLink = GetChildText(extraFields, BindingMetadata.Messages.lay());
            // Each of these overwrites its field, with an empty string when the child is missing.
            Meta.AuthorWeb = GetChildText(extraFields, BindingMetadata.Messages.laz());
            Meta.AuthorYoutube = GetChildText(extraFields, BindingMetadata.Messages.lba());
            Meta.AuthorFacebook = GetChildText(extraFields, BindingMetadata.Messages.lbb());
            Meta.AuthorTwitter = GetChildText(extraFields, BindingMetadata.Messages.lbc());
        }
    }
    /// <summary>
    /// Parses the authors metadata component.
    /// </summary>
    private void ParseAuthors(XmlNode node)
    {
        var name = node.SelectSingleNode(BindingMetadata.Messages.lbd());
        if (name != null)
        {
            // Both this text and the attribute below are applied only when this node exists.
            Meta.HeaderBackground = name.InnerText;

            var discord = name.Attributes?[BindingMetadata.Messages.lbe()];
            if (discord != null)
            {
                // A value that is not a valid boolean leaves TryParse at false, so the flag
                // becomes false rather than keeping its earlier value.
                bool.TryParse(discord.Value, out bool enableDiscord);
                Meta.UseBlackTextColor = enableDiscord;
            }
        }
        // Unlike the node above, this always assigns, using an empty string when the child is
        // missing.
        Meta.IconBackground = GetChildText(node, BindingMetadata.Messages.lbf());
    }
    /// <summary>
    /// Parses child components of the mod folder.
    /// </summary>
    public static void ParseChildren(XmlNode parent, List<ManifestEntry> entries)
    {
        // Static, so it uses no loader state and only appends to the list it is given.
        foreach (XmlNode child in parent.ChildNodes)
        {
            // Text, whitespace and comment nodes are skipped, so only elements become entries.
            if (child.NodeType != XmlNodeType.Element)
                continue;

            ManifestEntry component = CreateEntry(child);
            // CreateEntry returns null for element names it does not know, and such elements are
            // dropped without error.
            if (component != null)
            {
                entries.Add(component);
            }
        }
    }
    /// <summary>
    /// Creates a component instance based on the XML element name.
    /// </summary>
    private static ManifestEntry CreateEntry(XmlNode node)
    {
        // The lowercased name is compared exactly, so element case does not matter and only
        // lowercase strings in Messages can match.
        string name = node.Name.ToLowerInvariant();

        // Folders call back into CreateEntry for their children, so nesting depth follows the XML.
        if (name == BindingMetadata.Messages.lbg())
            return ParseFolder(node); //folder

        // Two element names map to the same file parser.
        if (name == BindingMetadata.Messages.lbh() || name == BindingMetadata.Messages.lbk())
            return ParseFile(node); //file

        if (name == BindingMetadata.Messages.lbm())
            return ParseDeleteEntry(node);

        if (name == BindingMetadata.Messages.lbl())
            return ParseArchive(node); //archive

        if (name == BindingMetadata.Messages.lbn())
        {
            var label = new LabelItem();
            // The label is read from an attribute named by the same string as the folder element;
            // an absent attribute gives an empty label.
            label.SetLabel(node.Attributes?[BindingMetadata.Messages.lbg()]?.Value ?? string.Empty);
            return label;
        }

        // The boolean chooses the type: false builds a plain ContainerBase, true a CompositeNode.
        if (name == BindingMetadata.Messages.lbi())
            return ParseContainer(node, false);

        if (name == BindingMetadata.Messages.lbj())
            return ParseContainer(node, true);

        // Null tells ParseChildren and ParseFolder to skip this element.
        return null;
    }
    /// <summary>
    /// Parses a folder node.
    /// </summary>
    private static ArchiveEntry ParseFolder(XmlNode node)
    {
        var folder = new ArchiveEntry();
        folder.SetTitle(node.Attributes?[BindingMetadata.Messages.lbo()]?.Value ?? string.Empty);
        // A missing header attribute gets a default from Messages instead of an empty string.
        folder.SetHeader(node.Attributes?[BindingMetadata.Messages.lbp()]?.Value ?? BindingMetadata.Messages.lbq());

        var replace = node.Attributes?[BindingMetadata.Messages.lbr()];
        // Only a valid boolean changes the enabled state; a missing or malformed attribute leaves
        // the ArchiveEntry default.
        if (replace != null && bool.TryParse(replace.Value, out bool val))
            folder.SetEnabled(val);

        // Same loop as ParseChildren, adding to the folder's own list from GetEntries.
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;

            ManifestEntry component = CreateEntry(child);
            if (component != null)
            {
                folder.GetEntries().Add(component);
            }
        }

        return folder;
    }
    /// <summary>
    /// Parses a file node (standard or simple format).
    /// </summary>
    private static BinaryFileEntry ParseFile(XmlNode node)
    {
        // The target name is the first non-blank of: the name attribute, the trimmed element text,
        // then the file name of the source path.
        string name = node.Attributes?[BindingMetadata.Messages.lbs()]?.Value;
        if (string.IsNullOrWhiteSpace(name))
            name = node.InnerText.Trim();

        var src = node.Attributes?[BindingMetadata.Messages.lbt()]?.Value ?? string.Empty;
        // Example: with no name attribute, empty text and source "models/car.bin", the target
        // becomes "car.bin"; an empty source leaves the target empty.
        if (string.IsNullOrWhiteSpace(name))
            name = Path.GetFileName(src);

        var file = new BinaryFileEntry();
        file.SetSource(src);
        file.SetTarget(name);
        return file;
    }

    /// <summary>
    /// Parses a delete node.
    /// </summary>
    private static DeleteFileEntry ParseDeleteEntry(XmlNode node)
    {
        var entry = new DeleteFileEntry();
        // The whole trimmed text becomes the path, with no separator normalization here.
        entry.SetPath(node.InnerText.Trim());
        return entry;
    }

    /// <summary>
    /// Parses an archive node.
    /// </summary>
    private static RecordNode ParseArchive(XmlNode node)
    {
        var archive = new RecordNode();
        // Title and enabled handling match ParseFolder, but children become operations, and names
        // are compared without case instead of being lowercased.
        archive.SetTitle(node.Attributes?[BindingMetadata.Messages.lbo()]?.Value ?? string.Empty);

        var replace = node.Attributes?[BindingMetadata.Messages.lbr()];
        if (replace != null && bool.TryParse(replace.Value, out bool val))
            archive.SetEnabled(val);

        // Elements with names not listed below are ignored.
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;

            // Some of these names are the strings CreateEntry uses for files and deletes; inside
            // an archive they build different operation types.
            if (child.Name.Equals(BindingMetadata.Messages.lbu(), StringComparison.OrdinalIgnoreCase))
            {
                var childEntry = new ChildEntry();
                // Category and mode fall back to defaults from Messages, the key to empty, and the
                // content is the raw, untrimmed inner text.
                childEntry.SetCategory(child.Attributes?[BindingMetadata.Messages.lbv()]?.Value ?? BindingMetadata.Messages.lbw());
                childEntry.SetKey(child.Attributes?[BindingMetadata.Messages.lbx()]?.Value ?? string.Empty);
                childEntry.SetMode(child.Attributes?[BindingMetadata.Messages.lby()]?.Value ?? BindingMetadata.Messages.kym());
                childEntry.SetContent(child.InnerText);
                archive.GetChildren().Add(childEntry);
            }
            else if (child.Name.Equals(BindingMetadata.Messages.lbz(), StringComparison.OrdinalIgnoreCase))
            {
                var eventEntry = new EventEntry();
                eventEntry.SetTarget(child.Attributes?[BindingMetadata.Messages.lbx()]?.Value ?? string.Empty);
                // Event and call entries share the same default mode from Messages.
                eventEntry.SetMode(child.Attributes?[BindingMetadata.Messages.lby()]?.Value ?? BindingMetadata.Messages.lca());
                eventEntry.SetContent(child.InnerText);
                archive.GetEvents().Add(eventEntry);
            }
            else if (child.Name.Equals(BindingMetadata.Messages.lbh(), StringComparison.OrdinalIgnoreCase))
            {
                var lineAppend = new LineAppendOperation();
                lineAppend.SetContent(child.InnerText);
                archive.GetLineAppends().Add(lineAppend);
            }
            else if (child.Name.Equals(BindingMetadata.Messages.lbm(), StringComparison.OrdinalIgnoreCase))
            {
                var callEntry = new CallEntry();
                callEntry.SetMode(child.Attributes?[BindingMetadata.Messages.lby()]?.Value ?? BindingMetadata.Messages.lca());
                callEntry.SetContent(child.InnerText);
                archive.GetCalls().Add(callEntry);
            }
        }

        return archive;
    }

    /// <summary>
    /// Parses dlcpacks/update containers.
    /// </summary>
    private static ContainerBase ParseContainer(XmlNode node, bool composite)
    {
        // CompositeNode derives from ContainerBase, so both get the same title and child lists
        // filled below.
        ContainerBase container = composite ? new CompositeNode() : new ContainerBase();
        container.SetTitle(node.Attributes?[BindingMetadata.Messages.lbo()]?.Value ?? string.Empty);

        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;

            // Child names are lowercased and compared exactly, as in CreateEntry.
            string childName = child.Name.ToLowerInvariant();
            if (childName == BindingMetadata.Messages.lbh())
            {
                var property = new PropertyEntry();
                property.SetKey(child.Attributes?[BindingMetadata.Messages.lcb()]?.Value ?? string.Empty);
                property.SetType(child.Attributes?[BindingMetadata.Messages.lcc()]?.Value ?? BindingMetadata.Messages.lcd());
                // InnerXml keeps child markup in the value, unlike the InnerText used elsewhere in
                // this class.
                property.SetValue(child.InnerXml);
                container.GetProperties().Add(property);
            }
            else if (childName == BindingMetadata.Messages.lbz())
            {
                var eventNode = new EventNode();
                eventNode.SetKey(child.Attributes?[BindingMetadata.Messages.lcb()]?.Value ?? string.Empty);
                eventNode.SetValue(child.InnerXml);
                container.GetEventNodes().Add(eventNode);
            }
            else if (childName == BindingMetadata.Messages.lce() || childName == BindingMetadata.Messages.lbm())
            {
                // Two element names produce a ValueItem; only the lcb attribute is read, and the
                // element content is ignored.
                var valueItem = new ValueItem();
                valueItem.SetName(child.Attributes?[BindingMetadata.Messages.lcb()]?.Value ?? string.Empty);
                container.GetValues().Add(valueItem);
            }
        }

        return container;
    }

    /// <summary>
    /// Gets file bytes from the mod source (RPF or directory).
    /// </summary>
    public byte[] ReadBytes(string relativePath)
    {
        //RPF source
        if (Archive != null)
        {
            // For RPF packages the path is resolved inside the archive, and a miss throws rather
            // than falling back to disk.
            var entry = FindEntry(relativePath)
                    ?? throw new FileNotFoundException(BindingMetadata.Messages.lcf() + relativePath);
            return Archive.ExtractFile(entry);
        }

        //Directory source
        var sourcePath = ResolvePath(relativePath);
        // ResolvePath may return a missing path or a directory, so the file check comes first; an
        // UnauthorizedAccessException from ResolvePath propagates.
        if (!File.Exists(sourcePath))
            throw new FileNotFoundException(BindingMetadata.Messages.lcg() + relativePath, sourcePath);

        return File.ReadAllBytes(sourcePath);
    }

    /// <summary>
    /// Gets the size of a file in the mod source.
    /// </summary>
    public long GetFileSize(string relativePath)
    {
        if (Archive != null)
        {
            var entry = FindEntry(relativePath);
            // Unlike ReadBytes, a missing file yields 0 instead of throwing, though the directory
            // branch can still throw from ResolvePath.
            return entry?.FileSize ?? 0;
        }

        var path = ResolvePath(relativePath);
        return File.Exists(path) ? new FileInfo(path).Length : 0;
    }

    /// <summary>
    /// Resolves a relative path to a full path in the mod source.
    /// </summary>
    public string ResolvePath(string relativePath)
    {
        // Replaces one separator string with another from Messages and strips leading backslashes;
        // trimmed also drops the first eight characters when the path starts with the prefix from
        // Messages.
        string normalized = relativePath.Replace(BindingMetadata.Messages.kwe(), BindingMetadata.Messages.kwf()).TrimStart('\\');
        string trimmed = normalized.StartsWith(BindingMetadata.Messages.lch(), StringComparison.OrdinalIgnoreCase)
            ? normalized.Substring(8)
            : normalized; 

        //Try exact path first
        var selectedPath = Path.Combine(Name, trimmed);
        // Lookup order is Name with trimmed, Name with normalized, tempDirectory with normalized,
        // tempDirectory with trimmed, then a search by file name. Without the prefix, trimmed
        // equals normalized, so each pair tests the same location.
        bool selectedInside = IsInsideDirectory(Name, selectedPath);
        // Each candidate must lie inside its base and exist as a file or a directory.
        if (selectedInside && (File.Exists(selectedPath) || Directory.Exists(selectedPath)))
            return selectedPath;
        
        var fullPath = Path.Combine(Name, normalized);
        if (IsInsideDirectory(Name, fullPath) && (File.Exists(fullPath) || Directory.Exists(fullPath)))
            return fullPath;

        // Skipped for loaders from Create, or once Dispose has deleted the directory, which leaves
        // only the Name-based checks.
        if (!string.IsNullOrEmpty(tempDirectory) && Directory.Exists(tempDirectory))
        {
            //Standard nested path from extracted archive root
            var extractedPath = Path.Combine(tempDirectory, normalized);
            if (IsInsideDirectory(tempDirectory, extractedPath) && (File.Exists(extractedPath) || Directory.Exists(extractedPath)))
                return extractedPath;

            var extractedPathNoDump = Path.Combine(tempDirectory, trimmed);
            if (IsInsideDirectory(tempDirectory, extractedPathNoDump) && (File.Exists(extractedPathNoDump) || Directory.Exists(extractedPathNoDump)))
                return extractedPathNoDump;

            //Search for any file with this name in the entire temp directory
            var fileName = Path.GetFileName(normalized);
            // Matches by file name alone, across every folder of the extraction.
            var matches = Directory.GetFiles(tempDirectory, fileName, SearchOption.AllDirectories);
            // Among several matches, the one whose path ends with the full normalized path is
            // preferred; otherwise the first returned by GetFiles.
            if (matches.Length > 0)
            {
                //Prioritize matches that end with the full relative path
                return matches.FirstOrDefault(f => f.Replace('/', '\\').EndsWith(normalized, StringComparison.OrdinalIgnoreCase)) ?? matches[0];
            }
        }

        // When nothing exists, a path escaping Name throws, while a path inside Name is returned
        // unverified and callers check existence themselves.
        if (!selectedInside)
            throw new UnauthorizedAccessException(relativePath);

        return selectedPath; // returns the default path if nothing is found
    }

    /// <summary>
    /// Checks whether a path lies within the given base directory.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string path)
    {
        // Both paths pass through GetFullPath, which resolves dot segments, and end with exactly
        // one separator; an empty base means the current directory. Example: base C:\mod accepts
        // C:\mod and C:\mod\a.txt but rejects C:\modx\a.txt and C:\mod\..\b.txt.
        string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)) + Path.DirectorySeparatorChar;
        string candidate = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)) + Path.DirectorySeparatorChar;
        return candidate.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Finds a file entry in the RPF by path.
    /// </summary>
    private RpfFileEntry FindEntry(string path)
    {

        if (Archive == null)
            return null;

        // Tries the path from the archive root first, then under the folder named by kzp, the same
        // folder name Name uses for zip packages.
        var normalized = path.Replace(BindingMetadata.Messages.kwe(), BindingMetadata.Messages.kwf());
        return FindInDirectory(Archive.Root, normalized)
            ?? FindInDirectory(Archive.Root, Path.Combine(BindingMetadata.Messages.kzp(), normalized));
    }

    /// <summary>
    /// Searches for an entry along a path inside a directory.
    /// </summary>
    private RpfFileEntry FindInDirectory(RpfDirectoryEntry root, string path)
    {
        // Both separator characters split the path and empty segments are dropped, so doubled or
        // leading separators do not matter.
        var parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        var dir = root;

        for (int i_ = 0; i_ < parts.Length; i_++)
        {
            bool isLastPart = (i_ == parts.Length - 1);
            string part = parts[i_];

            // Example: "a/b/c.bin" walks directories a and b, then looks for file c.bin in b; a
            // path naming a directory returns null because the last part is searched only in
            // Files.
            if (isLastPart)
            {
                // The final part is the file, not a folder.
                return dir.Files.Find(f => f.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // Intermediate parts must be directories.
                var subDir = dir.Directories.Find(d => d.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
                // A missing intermediate directory ends the search with null.
                if (subDir == null)
                    return null; // path broken
                dir = subDir;
            }
        }

        // Reached only when splitting yields no parts, such as for an empty string.
        return null; // path had no parts at all
    }
    /// <summary>
    /// Extracts a file from the mod source to disk.
    /// </summary>
    public void ExportFile(string relativePath, string destinationPath)
    {
        if (Archive != null)
        {
            // Same lookups and errors as ReadBytes; the destination is overwritten in both
            // branches.
            var entry = FindEntry(relativePath)
                ?? throw new FileNotFoundException(BindingMetadata.Messages.lcf() + relativePath);
            File.WriteAllBytes(destinationPath, Archive.ExtractFile(entry));
            return;
        }

        var sourcePath = ResolvePath(relativePath);
        if (!File.Exists(sourcePath))
            throw new FileNotFoundException(BindingMetadata.Messages.lcg() + relativePath, sourcePath);
        File.Copy(sourcePath, destinationPath, true);
    }
    /// <summary>
    /// Gets the trimmed inner text of a child node.
    /// </summary>
    private static string GetChildText(XmlNode node, string xpath)
    {
        // A missing node gives an empty string rather than null, so callers can assign the result
        // directly.
        return node.SelectSingleNode(xpath)?.InnerText.Trim() ?? string.Empty;
    }

    #endregion

    #region IDisposable Implementation
    private bool disposed;
    /// <summary>
    /// Releases all resources used by the PackageLoader.
    /// In generally, you should call this after installing a mod. 
    /// </summary>
    public void Dispose()
    {
        // The flag is set before deleting, so a second call returns early even if the first
        // deletion failed.
        if (disposed)
            return;
        disposed = true;

        // Once this folder is gone, directory-based reads through ResolvePath fail, so file reads
        // belong before Dispose.
        if (!string.IsNullOrEmpty(tempDirectory) && Directory.Exists(tempDirectory))
        {
            // Recursive delete; errors are ignored, and the folder may remain.
            try { Directory.Delete(tempDirectory, true); }
            catch { /* Ignore cleanup errors - files may be in use. */ }
        }
    }
    #endregion
}
