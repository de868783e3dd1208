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
    private byte[] packageBytes;
    private string packagePath;
    private XmlDocument document;
    private bool disposed;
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

    public static OivsPackage Open(string a)
    {
        var instance = new OivsPackage();
        instance.Load(a);
        return instance;
    }

    private void Load(string path)
    {
        workingRoot = TempPaths.CreateWorkingDirectory(path, Messages.lcl());
        ZipFile.ExtractToDirectory(path, workingRoot);
        WorkingDirectory = workingRoot;
        ContentRoot = Path.Combine(workingRoot, Messages.kzp());
        string manifestPath = Path.Combine(workingRoot, Messages.lcm());
        if (!File.Exists(manifestPath))
        {
            throw new FileNotFoundException(Messages.lcn(), manifestPath);
        }
        document = new XmlDocument();
        document.Load(manifestPath);
        XmlElement documentElement = document.DocumentElement;
        if (documentElement == null || !documentElement.Name.Equals(Messages.lco(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(Messages.lcp());
        }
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
        string generate7 = Messages.kzv();
        string generate6 = Messages.kzw();
        string generate5 = Messages.kzx();
        string generate4 = Messages.kzy();
        string generate3 = Messages.kzz();
        string[] array = new string[5] { generate7, generate6, generate5, generate4, generate3 };
        string[] array2 = array;
        foreach (string text in array2)
        {
            string candidate = Path.Combine(workingRoot, text);
            if (File.Exists(candidate))
            {
                PackagePath = candidate;
                PackageBytes = File.ReadAllBytes(candidate);
                break;
            }
        }
        if (PackageBytes == null)
        {
            try
            {
                string[] array3 = Directory.GetFiles(workingRoot, Messages.laa(), System.IO.SearchOption.AllDirectories);
                if (array3.Length != 0)
                {
                    PackagePath = array3[0];
                    PackageBytes = File.ReadAllBytes(array3[0]);
                }
            }
            catch
            {
            }
        }
        XmlNode kindNode = documentElement.SelectSingleNode(Messages.lag());
        if (kindNode != null)
        {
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
            foreach (XmlNode childNode in componentsNode.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element || !(childNode.Name == Messages.lcr()))
                {
                    continue;
                }
                var item = new ComponentItem
                {
                    Name = GetAttribute(childNode, Messages.lcs()),
                    Description = GetAttribute(childNode, Messages.lal()),
                    IsSelected = ParseBool(GetAttribute(childNode, Messages.lct()), defaultValue: false),
                    IsRequired = ParseBool(GetAttribute(childNode, Messages.lcu()), defaultValue: false)
                };
                item.IsIncluded = item.IsSelected || item.IsRequired;
                ReadComponentData(item, childNode);
                Components.Add(item);
            }
        }
        XmlNode groupsNode = documentElement.SelectSingleNode(Messages.lcv());
        if (groupsNode == null)
        {
            return;
        }
        foreach (XmlNode childNode2 in groupsNode.ChildNodes)
        {
            if (childNode2.NodeType != XmlNodeType.Element || !(childNode2.Name == Messages.lcw()))
            {
                continue;
            }
            string attributemulti = Messages.lcs();
            string attributesingle = Messages.lbp();
            string generateListText = Messages.lcj();
            string singleVal = (string.IsNullOrEmpty(GetAttribute(childNode2, attributesingle)) ? generateListText : GetAttribute(childNode2, attributesingle));
            var group = new OptionGroup
            {
                Name = GetAttribute(childNode2, attributemulti),
                Title = singleVal,
                Tooltip = GetAttribute(childNode2, Messages.lcx()),
                IsEnabled = ParseBool(GetAttribute(childNode2, Messages.lcy()), defaultValue: true),
                DefaultOption = string.IsNullOrEmpty(GetAttribute(childNode2, Messages.lcu())) ? Messages.lck() : GetAttribute(childNode2, Messages.lcu()),
                Value = GetChildText(childNode2, Messages.laq())
            };
            foreach (XmlNode childNodes in childNode2.ChildNodes)
            {
                if (childNodes.NodeType == XmlNodeType.Element && !(childNodes.Name != Messages.lcz()))
                {
                    var option = new OptionItem
                    {
                        Name = GetAttribute(childNodes, Messages.lcs()),
                        Description = GetAttribute(childNodes, Messages.lal())
                    };
                    ReadComponentData(option, childNodes);
                    group.Options.Add(option);
                }
            }
            group.SelectedOption = group.DefaultOption;
            Groups.Add(group);
        }
    }

    private void ReadComponentData(ComponentBase a, XmlNode b)
    {
        a.Identifier = GetChildText(b, Messages.laq());
        XmlNode xmlNode = b.SelectSingleNode(Messages.lda());
        if (xmlNode != null)
        {
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (childNode.Name == Messages.ldb())
                {
                    List<ComponentCondition> conditions = a.Conditions;
                    var condition = new ComponentCondition
                    {
                        Name = GetAttribute(childNode, Messages.lcx()),
                        FilePath = GetAttribute(childNode, Messages.ldc()),
                        RegistryKey = GetAttribute(childNode, Messages.ldd())
                    };
                    conditions.Add(condition);
                }
                else if (childNode.Name == Messages.lde())
                {
                    List<ComponentCondition> conditions = a.Conditions;
                    var condition = new ComponentCondition
                    {
                        Target = GetAttribute(childNode, Messages.kpe()),
                        Expected = GetAttribute(childNode, Messages.ldf())
                    };
                    conditions.Add(condition);
                }
            }
        }
        XmlNode xmlNode2 = b.SelectSingleNode(Messages.ldg());
        if (xmlNode2 == null)
        {
            return;
        }
        foreach (XmlNode childNode2 in xmlNode2.ChildNodes)
        {
            if (childNode2.NodeType == XmlNodeType.Element)
            {
                if (childNode2.Name == Messages.kzp())
                {
                    a.XmlSources.Add(childNode2);
                }
                else if (childNode2.Name == Messages.ldh())
                {
                    a.FolderPaths.Add(GetAttribute(childNode2, Messages.lbt()));
                }
            }
        }
    }

    private void ParseMetadata(XmlNode a)
    {
        Options.SetName(GetChildText(a, Messages.lal()));
        XmlNode xmlNode = a.SelectSingleNode(Messages.lam());
        if (xmlNode != null)
        {
            int.TryParse(GetChildText(xmlNode, Messages.lan()), out var result);
            int.TryParse(GetChildText(xmlNode, Messages.lao()), out var result2);
            Options.VersionMajor = (result > 0) ? result : 1;
            Options.VersionMinor = result2;
            Options.VersionTag = GetChildText(xmlNode, Messages.lap());
        }
        XmlNode xmlNode2 = a.SelectSingleNode(Messages.laq());
        if (xmlNode2 != null)
        {
            Options.SetDescription(xmlNode2.InnerText);
        }
        XmlNode xmlNode3 = a.SelectSingleNode(Messages.lau());
        if (xmlNode3 != null)
        {
            Options.License = xmlNode3.InnerText;
        }
        XmlNode xmlNode4 = a.SelectSingleNode(Messages.lav());
        if (xmlNode4 != null)
        {
            Options.SetAuthor(GetChildText(xmlNode4, Messages.law()));
            Options.AuthorActionLink = GetChildText(xmlNode4, Messages.lay());
            if (string.IsNullOrEmpty(Options.AuthorActionLink))
            {
                Options.AuthorActionLink = GetChildText(xmlNode4, Messages.lax());
            }
            Options.AuthorWeb = GetChildText(xmlNode4, Messages.laz());
            Options.AuthorYoutube = GetChildText(xmlNode4, Messages.lba());
        }
    }

    private void ParseSettings(XmlNode a)
    {
        XmlNode xmlNode = a.SelectSingleNode(Messages.lbd());
        if (xmlNode != null)
        {
            Options.HeaderBackground = xmlNode.InnerText;
            XmlAttribute xmlAttribute = xmlNode.Attributes?[Messages.lbe()];
            if (xmlAttribute != null && bool.TryParse(xmlAttribute.Value, out var result))
            {
                Options.UseBlackTextColor = result;
            }
        }
        Options.IconBackground = GetChildText(a, Messages.lbf());
    }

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

    public List<ManifestEntry> CollectSelectedFiles(SelectionState a)
    {
        var list = new List<ManifestEntry>();
        foreach (ComponentItem component in Components)
        {
            if (component.IsSelected || a.SelectedNames.Contains(component.Name))
            {
                AddComponentFiles(component, list);
            }
        }
        foreach (OptionGroup group in Groups)
        {
            if (!a.Choices.TryGetValue(group.Name, out var value))
            {
                value = group.DefaultOption ?? Messages.lck();
            }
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

    private void AddComponentFiles(ComponentBase a, List<ManifestEntry> b)
    {
        foreach (XmlNode xmlNode in a.XmlSources)
        {
            PackageLoader.ParseChildren(xmlNode, b);
        }
        foreach (string folderPath in a.FolderPaths)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                continue;
            }
            string text = folderPath.Replace(Messages.kwe(), Messages.kwf()).TrimStart('\\');
            string text2 = Path.GetFullPath(Path.Combine(ContentRoot, text));
            string root = Path.GetFullPath(ContentRoot).TrimEnd('\\', '/');
            if (!Directory.Exists(text2) || (!text2.Equals(root, StringComparison.OrdinalIgnoreCase) && !text2.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            foreach (string text3 in Directory.EnumerateFiles(text2, Messages.kqa(), System.IO.SearchOption.AllDirectories))
            {
                string item = text3.Substring(text2.Length).TrimStart('\\', '/');
                var entry = new BinaryFileEntry();
                entry.SetSource(Path.Combine(text, item));
                entry.SetTarget(item);
                b.Add(entry);
            }
        }
    }

    public PackageLoader CreateInstallPlan(SelectionState a)
    {
        List<ManifestEntry> files = CollectSelectedFiles(a);
        return PackageLoader.Create(Options, ContentRoot, files, PackageBytes);
    }

    private static string GetAttribute(XmlNode a, string b)
    {
        return a?.Attributes?[b]?.Value ?? string.Empty;
    }

    private static string GetChildText(XmlNode a, string b)
    {
        return a?.SelectSingleNode(b)?.InnerText.Trim() ?? string.Empty;
    }

    private static bool ParseBool(string a, bool defaultValue)
    {
        if (!bool.TryParse(a, out var result))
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
