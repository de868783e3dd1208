namespace App.Notifications
{
    /// <summary>
    /// The record written beside the isolated mod files: when, from where, what kind, from which
    /// source, and what was moved or skipped. Only written; restore reads the folder itself.
    /// </summary>
    public record IsolationManifest<TTime, TRoot, TKind, TSource, TFolders, TFiles, TSkipped>(
        TTime Timestamp, TRoot InstallRoot, TKind Kind, TSource SourceFileName,
        TFolders MovedFolders, TFiles MovedFiles, TSkipped SkippedItems);
}
