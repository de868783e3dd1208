/*
 * Holds the settings and metadata for one item: identifiers, owner and mod numbers, descriptive
 * text, project and assembly names, a loaded flag, and properties for version, author links,
 * descriptions, license and styling. Every field gets a default at construction and is read and
 * written through get/set method pairs or auto-properties, with no required call order. Two values
 * are computed rather than stored: GetKey joins the owner and mod numbers, and VersionText formats
 * the version parts.
 */
namespace App.Notifications
{
    public class InstallOptions
    {
        public string GetId() => _id;
        public void SetId(string value) => _id = value;

        private string _id = "";

        public string GetName() => _name;
        public void SetName(string value) => _name = value;

        private string _name = "";

        public int GetOwnerId() => _ownerId;
        public void SetOwnerId(int value) => _ownerId = value;

        /// <summary>
        /// The owner id starts at 1 and the mod id at 0, so the key of a new instance is built from
        /// 1 and 0.
        /// </summary>
        private int _ownerId = 1;

        public int GetModId() => _modId;
        public void SetModId(int value) => _modId = value;

        private int _modId;

        /// <summary>
        /// Rebuilt on every call from the current ids, joined by the text from Messages.kye(). For
        /// example, owner 1 and mod 42 give "1", then that text, then "42".
        /// </summary>
        public string GetKey() => $"{GetOwnerId()}{BindingMetadata.Messages.kye()}{GetModId()}";

        public ItemKind GetKind() => _kind;
        public void SetKind(ItemKind value) => _kind = value;

        /// <summary>
        /// Holds ItemKind's default value until SetKind is called.
        /// </summary>
        private ItemKind _kind;

        public string GetDescription() => _description;
        public void SetDescription(string value) => _description = value;

        private string _description = "";

        public string GetStatus() => _status;
        public void SetStatus(string value) => _status = value;

        private string _status = "";

        public string GetDefaultStatus() => _defaultStatus;
        public void SetDefaultStatus(string value) => _defaultStatus = value;

        private string _defaultStatus = "";

        public string GetDefaultIncludes() => _defaultIncludes;
        public void SetDefaultIncludes(string value) => _defaultIncludes = value;

        private string _defaultIncludes = "";

        public string GetAuthor() => _author;
        public void SetAuthor(string value) => _author = value;

        private string _author = "";

        public string GetGuid() => _guid;
        public void SetGuid(string value) => _guid = value;

        private string _guid = "";

        public string GetIdentifier() => _identifier;
        public void SetIdentifier(string value) => _identifier = value;

        private string _identifier = "";

        public string GetCreated() => _created;
        public void SetCreated(string value) => _created = value;

        private string _created = "";

        public string GetModified() => _modified;
        public void SetModified(string value) => _modified = value;

        private string _modified = "";

        public string GetCategory() => _category;
        public void SetCategory(string value) => _category = value;

        private string _category = "";

        public string GetVersion() => _version;
        public void SetVersion(string value) => _version = value;

        private string _version = "";

        public string GetLegacyFolder() => _legacyFolder;
        public void SetLegacyFolder(string value) => _legacyFolder = value;

        private string _legacyFolder = "";

        public string GetProjectClass() => _projectClass;
        public void SetProjectClass(string value) => _projectClass = value;

        private string _projectClass = "";

        public string GetNamespace() => _namespace;
        public void SetNamespace(string value) => _namespace = value;

        private string _namespace = "";

        public string GetAssemblyName() => _assemblyName;
        public void SetAssemblyName(string value) => _assemblyName = value;

        private string _assemblyName = "";

        public string GetRootNamespace() => _rootNamespace;
        public void SetRootNamespace(string value) => _rootNamespace = value;

        private string _rootNamespace = "";

        public string GetFrameworkVersion() => _frameworkVersion;
        public void SetFrameworkVersion(string value) => _frameworkVersion = value;

        private string _frameworkVersion = "";

        public bool IsLoaded() => _isLoaded;
        public void SetLoaded(bool value) => _isLoaded = value;

        /// <summary>
        /// False until SetLoaded(true) is called.
        /// </summary>
        private bool _isLoaded;

        // Package metadata read from the manifest by PackageLoader and OivsPackage.
        public int VersionMajor { get; set; }
        /// <summary>
        /// Used by VersionText only when VersionMajor is above zero. Major 2, minor 5 and tag
        /// "beta" give "2.5 beta", an empty tag gives "2.5", and major 0 gives only the tag, so a
        /// minor of 3 is then not shown.
        /// </summary>
        public int VersionMinor { get; set; }

        /// <summary>
        /// The version's tag, or the whole version text when the manifest gives no major/minor.
        /// </summary>
        public string VersionTag { get; set; } = "";

        /// <summary>
        /// Major.minor followed by the tag; only the tag when no major version was read.
        /// </summary>
        public string VersionText => VersionMajor > 0
            ? $"{VersionMajor}.{VersionMinor}{(string.IsNullOrEmpty(VersionTag) ? "" : " " + VersionTag)}"
            : VersionTag;

        /// <summary>
        /// These texts start empty rather than null, but their setters accept null.
        /// </summary>
        public string AuthorActionLink { get; set; } = "";
        public string AuthorWeb { get; set; } = "";
        public string AuthorYoutube { get; set; } = "";
        public string AuthorFacebook { get; set; } = "";
        public string AuthorTwitter { get; set; } = "";
        public string DescriptionFooterLink { get; set; } = "";
        public string DescriptionFooterLinkTitle { get; set; } = "";
        public string LargeDescription { get; set; } = "";
        public string LargeDescriptionFooterLink { get; set; } = "";
        public string LargeDescriptionFooterLinkTitle { get; set; } = "";
        public string License { get; set; } = "";
        public string LicenseFooterLink { get; set; } = "";
        public string LicenseFooterLinkTitle { get; set; } = "";
        public string HeaderBackground { get; set; } = "";
        public string IconBackground { get; set; } = "";
        /// <summary>
        /// False unless it is set.
        /// </summary>
        public bool UseBlackTextColor { get; set; }
    }
}
