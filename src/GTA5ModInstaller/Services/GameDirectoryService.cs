namespace GTA5ModInstaller.Services
{
    /// <summary>
    /// Game folder names used by the mod manager. Joined in order they give
    /// mods/update/x64/dlcpacks/&lt;pack&gt;.
    /// </summary>
    public static class GameDirectoryService
    {
        public const string DlcRpfExt = ".rpf";
        public const string ModsFolderName = "mods";
        public const string X64FolderName = "x64";
        public const string UpdateFolderName = "update";
        public const string ScriptHookScriptsDir = "scripts";
        public const string SourcesDir = "sources";
        // InternalPath of the dlclist.xml edits in the history (as HistoryViewModel records them).
        public const string DlcListFileName = "dlclist.xml";
        public const string DlcPacksFolderName = "dlcpacks";
    }
}
