/*
 * Extracts a zipped package into a scratch directory and reads its XML manifest into install
 * options, components and option groups. It later turns a selection into file entries for an
 * install plan. Open calls Load, which extracts the archive and checks the manifest root. Load
 * then reads, in order, the metadata, the settings, the embedded package file, the kind, the
 * components and the groups. Components and option items both go through ReadComponentData, which
 * keeps their file nodes and folder paths unexpanded. CollectSelectedFiles expands these only for
 * selected entries. ContentRoot points into the extracted directory, which stays on disk until
 * Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using App.Installer;
using Messages = BindingMetadata.Messages;

namespace App.Notifications;
public class OivsPackage : IDisposable
{
    /// <summary>
    /// Whole contents of the embedded package file found during Load. Stays null when no candidate
    /// file is found.
    /// </summary>
    private byte[] packageBytes;
    private string packagePath;
    private XmlDocument document;
    /// <summary>
    /// Lets Dispose run its deletion only once; later calls return immediately.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Scratch directory created by Load. It stays empty until Load runs, and Dispose checks for
    /// that before deleting.
    /// </summary>
    private string workingRoot = string.Empty;

    public InstallOptions Options { get; private set; } = new();

    public List<ComponentItem> Components { get; private set; } = new();

    public List<OptionGroup> Groups { get; private set; } = new();

    public string ContentRoot { get; private set; } = string.Empty;

    public string WorkingDirectory { get; private set; } = string.Empty;

    public byte[] PackageBytes
    {
        get
        {
            return packageBytes;
        }
        private set
        {
            packageBytes = value;
        }
    }

    public string PackagePath
    {
        get
        {
            return packagePath;
        }
        private set
        {
            packagePath = value;
        }
    }

    /// <summary>
    /// The instance is only populated through Load here. Any exception from Load propagates, and no
    /// instance is returned.
    /// </summary>
    public static OivsPackage Open(string path)
    {
        var instance = new OivsPackage();
        instance.Load(path);
        return instance;
    }

    private void Load(string path)
    {
        // TempPaths picks a root with enough free space for the archive. The directory name starts
        // with the prefix from Messages.lcl().
        workingRoot = TempPaths.CreateWorkingDirectory(path, Messages.lcl());
        // The working directory has a new GUID-based name, so extraction starts in an empty
        // folder.
        ZipFile.ExtractToDirectory(path, workingRoot);
        WorkingDirectory = workingRoot;
        // ContentRoot is not checked for existence here. Folder paths in components are resolved
        // against it in AddComponentFiles.
        ContentRoot = Path.Combine(workingRoot, Messages.kzp());
        string manifestPath = Path.Combine(workingRoot, Messages.lcm());
        if (!File.Exists(manifestPath))
        {
            throw new FileNotFoundException(Messages.lcn(), manifestPath);
        }
        document = new XmlDocument();
        document.Load(manifestPath);
        XmlElement documentElement = document.DocumentElement;
        // The root element name is compared case-insensitively. A document with no root, or with a
        // different root, throws InvalidDataException.
        if (documentElement == null || !documentElement.Name.Equals(Messages.lco(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(Messages.lcp());
        }
        // The metadata and settings sections are optional. When either is absent, Options keeps
        // its defaults for those fields.
        XmlNode metadataNode = documentElement.SelectSingleNode(Messages.lae());
        if (metadataNode != null)
        {
            ParseMetadata(metadataNode);
        }
        XmlNode settingsNode = documentElement.SelectSingleNode(Messages.laf());
        if (settingsNode != null)
        {
            ParseSettings(settingsNode);
        }
        // Tries five fixed file names directly under the working root, in this order. The first
        // one that exists wins, and its whole content is read into memory.
        foreach (string fileName in new[] { Messages.kzv(), Messages.kzw(), Messages.kzx(), Messages.kzy(), Messages.kzz() })
        {
            string candidate = Path.Combine(workingRoot, fileName);
            if (File.Exists(candidate))
            {
                PackagePath = candidate;
                PackageBytes = File.ReadAllBytes(candidate);
                break;
            }
        }
        // Fallback is a recursive search using the pattern from Messages.laa(), taking the first
        // match. Any exception is discarded, which leaves PackagePath and PackageBytes null.
        if (PackageBytes == null)
        {
            try
            {
                string[] foundPackages = Directory.GetFiles(workingRoot, Messages.laa(), System.IO.SearchOption.AllDirectories);
                if (foundPackages.Length != 0)
                {
                    PackagePath = foundPackages[0];
                    PackageBytes = File.ReadAllBytes(foundPackages[0]);
                }
            }
            catch
            {
            }
        }
        XmlNode kindNode = documentElement.SelectSingleNode(Messages.lag());
        if (kindNode != null)
        {
            // The text is trimmed and lower-cased before comparison, so case and surrounding
            // whitespace in the manifest don't matter. Text matching neither pair leaves the kind
            // in Options unchanged.
            string kind = kindNode.InnerText.Trim().ToLowerInvariant();
            if (kind == Messages.lah() || kind == Messages.lai())
            {
                Options.SetKind(ItemKind.Enhanced);
            }
            else if (kind == Messages.laj() || kind == Messages.lak())
            {
                Options.SetKind(ItemKind.Legacy);
            }
        }
        XmlNode componentsNode = documentElement.SelectSingleNode(Messages.lcq());
        if (componentsNode != null)
        {
            foreach (XmlNode componentNode in componentsNode.ChildNodes)
            {
                // Only element children with exactly this name (case-sensitive) become components.
                // Text, comments and other elements are skipped.
                if (componentNode.NodeType != XmlNodeType.Element || !(componentNode.Name == Messages.lcr()))
                {
                    continue;
                }
                var item = new ComponentItem
                {
                    Name = GetAttribute(componentNode, Messages.lcs()),
                    Description = GetAttribute(componentNode, Messages.lal()),
                    IsSelected = ParseBool(GetAttribute(componentNode, Messages.lct()), defaultValue: false),
                    IsRequired = ParseBool(GetAttribute(componentNode, Messages.lcu()), defaultValue: false)
                };
                // IsIncluded starts true for selected or required components. For example, with
                // selected missing and required "true", IsIncluded is true, so
                // CaptureCurrentSelection includes the component even though IsSelected is false.
                item.IsIncluded = item.IsSelected || item.IsRequired;
                ReadComponentData(item, componentNode);
                Components.Add(item);
            }
        }
        XmlNode groupsNode = documentElement.SelectSingleNode(Messages.lcv());
        if (groupsNode == null)
        {
            // Without a groups section, Load ends here and Groups stays empty.
            return;
        }
        foreach (XmlNode groupNode in groupsNode.ChildNodes)
        {
            if (groupNode.NodeType != XmlNodeType.Element || !(groupNode.Name == Messages.lcw()))
            {
                continue;
            }
            string attributemulti = Messages.lcs();
            string attributesingle = Messages.lbp();
            string generateListText = Messages.lcj();
            // Title falls back to Messages.lcj() when the attribute is missing or empty. That is
            // the same value OptionGroup uses as its default Title.
            string singleVal = (string.IsNullOrEmpty(GetAttribute(groupNode, attributesingle)) ? generateListText : GetAttribute(groupNode, attributesingle));
            // IsEnabled defaults to true when its attribute is missing or unparseable.
            // DefaultOption reads the same attribute name as a component's required flag, and
            // falls back to Messages.lck(), which CollectSelectedFiles treats as choosing nothing.
            var group = new OptionGroup
            {
                Name = GetAttribute(groupNode, attributemulti),
                Title = singleVal,
                Tooltip = GetAttribute(groupNode, Messages.lcx()),
                IsEnabled = ParseBool(GetAttribute(groupNode, Messages.lcy()), defaultValue: true),
                DefaultOption = string.IsNullOrEmpty(GetAttribute(groupNode, Messages.lcu())) ? Messages.lck() : GetAttribute(groupNode, Messages.lcu()),
                Value = GetChildText(groupNode, Messages.laq())
            };
            foreach (XmlNode optionNode in groupNode.ChildNodes)
            {
                // The double negation reduces to an exact, case-sensitive match on the option
                // element name.
                if (optionNode.NodeType == XmlNodeType.Element && !(optionNode.Name != Messages.lcz()))
                {
                    var option = new OptionItem
                    {
                        Name = GetAttribute(optionNode, Messages.lcs()),
                        Description = GetAttribute(optionNode, Messages.lal())
                    };
                    ReadComponentData(option, optionNode);
                    group.Options.Add(option);
                }
            }
            // This is set after the options are added so that the setter can mark the matching
            // option as chosen. If the default equals the initial Messages.lck() value,
            // SetProperty sees no change and no option is marked.
            group.SelectedOption = group.DefaultOption;
            Groups.Add(group);
        }
    }

    /// <summary>
    /// Fills Identifier, Conditions and file references from one manifest node without touching the
    /// disk. Files are expanded only later, by AddComponentFiles.
    /// </summary>
    private void ReadComponentData(ComponentBase component, XmlNode node)
    {
        component.Identifier = GetChildText(node, Messages.laq());
        XmlNode conditionsNode = node.SelectSingleNode(Messages.lda());
        if (conditionsNode != null)
        {
            foreach (XmlNode conditionNode in conditionsNode.ChildNodes)
            {
                if (conditionNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // The first condition form fills Name, FilePath and RegistryKey, which
                // HasCondition inspects. The second form fills only Target and Expected, so
                // HasCondition returns false for it.
                if (conditionNode.Name == Messages.ldb())
                {
                    List<ComponentCondition> conditions = component.Conditions;
                    var condition = new ComponentCondition
                    {
                        Name = GetAttribute(conditionNode, Messages.lcx()),
                        FilePath = GetAttribute(conditionNode, Messages.ldc()),
                        RegistryKey = GetAttribute(conditionNode, Messages.ldd())
                    };
                    conditions.Add(condition);
                }
                else if (conditionNode.Name == Messages.lde())
                {
                    List<ComponentCondition> conditions = component.Conditions;
                    var condition = new ComponentCondition
                    {
                        Target = GetAttribute(conditionNode, Messages.kpe()),
                        Expected = GetAttribute(conditionNode, Messages.ldf())
                    };
                    conditions.Add(condition);
                }
            }
        }
        XmlNode filesNode = node.SelectSingleNode(Messages.ldg());
        if (filesNode == null)
        {
            return;
        }
        foreach (XmlNode entryNode in filesNode.ChildNodes)
        {
            if (entryNode.NodeType == XmlNodeType.Element)
            {
                // The node is kept as a live reference into the loaded document.
                // PackageLoader.ParseChildren reads it only when the owner is selected.
                if (entryNode.Name == Messages.kzp())
                {
                    component.XmlSources.Add(entryNode);
                }
                else if (entryNode.Name == Messages.ldh())
                {
                    // The folder attribute is stored as read. A missing attribute adds an empty
                    // string, which AddComponentFiles skips.
                    component.FolderPaths.Add(GetAttribute(entryNode, Messages.lbt()));
                }
            }
        }
    }

    private void ParseMetadata(XmlNode metadataNode)
    {
        Options.SetName(GetChildText(metadataNode, Messages.lal()));
        XmlNode versionNode = metadataNode.SelectSingleNode(Messages.lam());
        if (versionNode != null)
        {
            // TryParse yields 0 on failure, so a missing, non-numeric or non-positive major
            // version becomes 1 and a bad minor version becomes 0. For example, major "0" and
            // minor "x" give version 1.0.
            int.TryParse(GetChildText(versionNode, Messages.lan()), out var majorVersion);
            int.TryParse(GetChildText(versionNode, Messages.lao()), out var minorVersion);
            Options.VersionMajor = (majorVersion > 0) ? majorVersion : 1;
            Options.VersionMinor = minorVersion;
            Options.VersionTag = GetChildText(versionNode, Messages.lap());
        }
        XmlNode descriptionNode = metadataNode.SelectSingleNode(Messages.laq());
        if (descriptionNode != null)
        {
            // The description uses the raw, untrimmed InnerText, unlike the fields read through
            // GetChildText.
            Options.SetDescription(descriptionNode.InnerText);
        }
        XmlNode licenseNode = metadataNode.SelectSingleNode(Messages.lau());
        if (licenseNode != null)
        {
            Options.License = licenseNode.InnerText;
        }
        XmlNode authorNode = metadataNode.SelectSingleNode(Messages.lav());
        if (authorNode != null)
        {
            Options.SetAuthor(GetChildText(authorNode, Messages.law()));
            Options.AuthorActionLink = GetChildText(authorNode, Messages.lay());
            // When the first action-link child is missing or empty, the link falls back to a
            // second child element.
            if (string.IsNullOrEmpty(Options.AuthorActionLink))
            {
                Options.AuthorActionLink = GetChildText(authorNode, Messages.lax());
            }
            Options.AuthorWeb = GetChildText(authorNode, Messages.laz());
            Options.AuthorYoutube = GetChildText(authorNode, Messages.lba());
        }
    }

    private void ParseSettings(XmlNode settingsNode)
    {
        XmlNode headerBackgroundNode = settingsNode.SelectSingleNode(Messages.lbd());
        if (headerBackgroundNode != null)
        {
            Options.HeaderBackground = headerBackgroundNode.InnerText;
            XmlAttribute blackTextAttribute = headerBackgroundNode.Attributes?[Messages.lbe()];
            // The flag changes only when the attribute exists and parses as a bool. Otherwise
            // UseBlackTextColor keeps its current value.
            if (blackTextAttribute != null && bool.TryParse(blackTextAttribute.Value, out var useBlackText))
            {
                Options.UseBlackTextColor = useBlackText;
            }
        }
        // Always assigned, so IconBackground becomes empty when the child element is missing.
        Options.IconBackground = GetChildText(settingsNode, Messages.lbf());
    }

    /// <summary>
    /// Builds the manifest defaults: selected or required components, and each group's
    /// DefaultOption. User changes to IsIncluded or SelectedOption are ignored. Group names are
    /// keyed case-insensitively, so a later group with the same name overwrites an earlier choice.
    /// </summary>
    public SelectionState CaptureDefaultSelection()
    {
        var state = new SelectionState();
        foreach (ComponentItem component in Components)
        {
            if (component.IsSelected || component.IsRequired)
            {
                state.SelectedNames.Add(component.Name);
            }
        }
        foreach (OptionGroup group in Groups)
        {
            state.Choices[group.Name] = group.DefaultOption ?? Messages.lck();
        }
        return state;
    }

    /// <summary>
    /// Reflects the current state. IsIncluded already folds in IsSelected, and each group
    /// contributes its SelectedOption, with Messages.lck() when that is null.
    /// </summary>
    public SelectionState CaptureCurrentSelection()
    {
        var state = new SelectionState();
        foreach (ComponentItem component in Components)
        {
            if (component.IsSelected || component.IsIncluded)
            {
                state.SelectedNames.Add(component.Name);
            }
        }
        foreach (OptionGroup group in Groups)
        {
            state.Choices[group.Name] = group.SelectedOption ?? Messages.lck();
        }
        return state;
    }

    /// <summary>
    /// Collects component files first, in manifest order, then the files of chosen group options. A
    /// component with IsSelected set is always included, whatever the selection says.
    /// </summary>
    public List<ManifestEntry> CollectSelectedFiles(SelectionState selection)
    {
        var list = new List<ManifestEntry>();
        foreach (ComponentItem component in Components)
        {
            if (component.IsSelected || selection.SelectedNames.Contains(component.Name))
            {
                AddComponentFiles(component, list);
            }
        }
        foreach (OptionGroup group in Groups)
        {
            // A group absent from the selection falls back to its DefaultOption.
            if (!selection.Choices.TryGetValue(group.Name, out var value))
            {
                value = group.DefaultOption ?? Messages.lck();
            }
            // An empty value, or Messages.lck() in any case, adds nothing. An option name that
            // matches nothing also adds nothing, because FindOption returns null.
            if (!string.IsNullOrEmpty(value) && !value.Equals(Messages.lck(), StringComparison.OrdinalIgnoreCase))
            {
                OptionItem option = group.FindOption(value);
                if (option != null)
                {
                    AddComponentFiles(option, list);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Appends entries to the caller's list. XML file nodes are parsed first, then every file under
    /// each folder path is listed.
    /// </summary>
    private void AddComponentFiles(ComponentBase component, List<ManifestEntry> files)
    {
        foreach (XmlNode sourceNode in component.XmlSources)
        {
            PackageLoader.ParseChildren(sourceNode, files);
        }
        foreach (string folderPath in component.FolderPaths)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                continue;
            }
            // Leading backslashes are stripped so that Path.Combine does not treat the path as
            // rooted, which would discard ContentRoot.
            string relativePath = folderPath.Replace(Messages.kwe(), Messages.kwf()).TrimStart('\\');
            string fullPath = Path.GetFullPath(Path.Combine(ContentRoot, relativePath));
            string root = Path.GetFullPath(ContentRoot).TrimEnd('\\', '/');
            // Only existing folders that resolve to ContentRoot or beneath it are enumerated. With
            // root C:\w\c, "..\x" resolves to C:\w\x and is skipped. "c2" alone would also be
            // skipped, because C:\w\c2 lacks the separator after C:\w\c.
            if (!Directory.Exists(fullPath) || (!fullPath.Equals(root, StringComparison.OrdinalIgnoreCase) && !fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            foreach (string filePath in Directory.EnumerateFiles(fullPath, Messages.kqa(), System.IO.SearchOption.AllDirectories))
            {
                // Example: relativePath "data" and file C:\w\c\data\sub\a.bin give item
                // "sub\a.bin". The source becomes "data\sub\a.bin", relative to ContentRoot, and
                // the target becomes "sub\a.bin".
                string item = filePath.Substring(fullPath.Length).TrimStart('\\', '/');
                var entry = new BinaryFileEntry();
                entry.SetSource(Path.Combine(relativePath, item));
                entry.SetTarget(item);
                files.Add(entry);
            }
        }
    }

    public PackageLoader CreateInstallPlan(SelectionState selection)
    {
        List<ManifestEntry> files = CollectSelectedFiles(selection);
        // PackageBytes is passed as is, which is null when Load found no package file.
        return PackageLoader.Create(Options, ContentRoot, files, PackageBytes);
    }

    private static string GetAttribute(XmlNode node, string name)
    {
        // A null node, a missing attribute collection or a missing attribute all yield an empty
        // string.
        return node?.Attributes?[name]?.Value ?? string.Empty;
    }

    private static string GetChildText(XmlNode node, string xpath)
    {
        // Returns the trimmed inner text of the first matching node, or an empty string when the
        // node or the match is null.
        return node?.SelectSingleNode(xpath)?.InnerText.Trim() ?? string.Empty;
    }

    private static bool ParseBool(string value, bool defaultValue)
    {
        // bool.TryParse accepts only "true" or "false", in any case and with surrounding
        // whitespace. Anything else, such as "1", "yes" or an empty string, returns defaultValue.
        if (!bool.TryParse(value, out var result))
        {
            return defaultValue;
        }
        return result;
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        // Deletes the whole extracted tree. Any exception from the deletion is discarded, so
        // Dispose does not throw.
        if (!string.IsNullOrEmpty(workingRoot) && Directory.Exists(workingRoot))
        {
            try
            {
                Directory.Delete(workingRoot, recursive: true);
            }
            catch
            {
            }
        }
    }
}
