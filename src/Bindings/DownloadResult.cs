namespace Bindings;

/// <summary>The outcome of one package download.</summary>
public class DownloadResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    /// <summary>True when the link leads to a page that the user must open (login, premium, no direct file).</summary>
    public bool NeedsUserIntervention { get; set; }
    public string? PageUrl { get; set; }
    public string? OutputPath { get; set; }
    public long FileSize { get; set; }
}

/// <summary>One progress report of a download.</summary>
public class DownloadProgress
{
    public double Percent { get; set; }
    public long Downloaded { get; set; }
    public long Total { get; set; }
    public double SpeedBytes { get; set; }
    public string? StatusDetail { get; set; }
}
