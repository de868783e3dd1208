namespace Bindings;

/// <summary>The installed script hook against the copy the tool carries.</summary>
public class ShvVersionComparison
{
    public bool RepoIsNewer { get; set; }
    public string InstalledVersionString { get; set; } = string.Empty;
    public string RepoVersionString { get; set; } = string.Empty;
}

/// <summary>The result of an update check of the tool's script hook copy (its callers read the comparison through CompareScriptHookVersions).</summary>
public class ShvUpdateCheckResult
{
}
