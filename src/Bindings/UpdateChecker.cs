/*
 * Checks a fixed GitHub repository's releases for a version newer than the running assembly. It
 * first asks for the latest release, otherwise takes the first entry of the full release list. It
 * compares that release's tag with the local version and picks an .exe asset to download. The API
 * host can be overridden through an environment variable. Any failure, or no newer release, gives
 * null.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Reflection;
using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;

namespace Bindings
{
    public class UpdateChecker : IUpdateChecker
    {
        private const string GitHubOwner = "dratevan-cmd";
        private const string GitHubRepo = "Nexus_ModMaster";
        private readonly ILogger _logger;
        // GTA5MI_UPDATE_URL replaces the releases API host (e.g. the loopback stand-in); unset keeps GitHub.
        private readonly string _apiHost = Environment.GetEnvironmentVariable("GTA5MI_UPDATE_URL") ?? "https://api.github.com";

        public UpdateChecker(ILogger logger)
        {
            _logger = logger;
        }

        public string GetLatestVersionTag()
        {
            try
            {
                var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                if (version != null)
                {
                    return $"{version.Major}.{version.Minor}.{version.Build}";
                }
            }
            catch { }
            return "1.0.0";
        }

        // Use a shared HttpClient
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// A network error, bad JSON, or an asset missing its "name" or "browser_download_url"
        /// property throws, is caught below, and returns null.
        /// </summary>
        public async Task<UpdateInfo?> CheckForUpdatesAsync()
        {
            try
            {
                _logger.Log("Checking for updates (GitHub)...");

                string url = $"{_apiHost}/repos/{GitHubOwner}/{GitHubRepo}/releases/latest";
                
                JsonDocument? doc = null;
                
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // GitHub's API rejects requests without a User-Agent, and the shared client sets
                // no default headers, so each request adds its own.
                request.Headers.UserAgent.ParseAdd("Nexus-Mod-Installer");
                
                var response = await _httpClient.SendAsync(request);
                        
                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    doc = JsonDocument.Parse(json);
                }
                // Fallback to pre-releases if no "latest"
                else
                {
                    // The list endpoint includes pre-releases and returns the newest first, so
                    // element 0 is used.
                    string allUrl = $"{_apiHost}/repos/{GitHubOwner}/{GitHubRepo}/releases";
                    var allRequest = new HttpRequestMessage(HttpMethod.Get, allUrl);
                    allRequest.Headers.UserAgent.ParseAdd("Nexus-Mod-Installer");
                    
                    var allResponse = await _httpClient.SendAsync(allRequest);
                    if (allResponse.IsSuccessStatusCode)
                    {
                        using var allDoc = JsonDocument.Parse(await allResponse.Content.ReadAsStringAsync());
                        var root = allDoc.RootElement;
                        if (root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > 0)
                        {
                            // The element is re-parsed into its own document because allDoc is
                            // disposed at the end of this block, which would invalidate root[0].
                            doc = JsonDocument.Parse(root[0].GetRawText());
                        }
                    }
                }

                if (doc == null) { _logger.Log("No new release found on GitHub."); return null; }
                
                // Disposes doc whichever request produced it.
                using (doc)
                {
                    var root = doc.RootElement;
                    string tagName = root.TryGetProperty("tag_name", out var tag) ? tag.GetString() ?? "" : "";
                    if (string.IsNullOrWhiteSpace(tagName)) return null;

                    string localVersion = GetLatestVersionTag();
                    _logger.Log($"Local: {localVersion}, Remote: {tagName}");

                    if (!IsUpdateAvailable(tagName, localVersion)) { _logger.Log("Already up to date."); return null; }

                    string notes = root.TryGetProperty("body", out var body) ? body.GetString() ?? "" : "";
                    string htmlUrl = root.TryGetProperty("html_url", out var html) ? html.GetString() ?? "" : "";
                    string publishedAt = root.TryGetProperty("published_at", out var pub) ? pub.GetString() ?? "" : "";
                    // The release page is the default download target. If no suitable .exe is
                    // found, callers get the page URL and an empty file name.
                    string downloadUrl = htmlUrl, fileName = "";

                    if (root.TryGetProperty("assets", out var assets) && assets.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var asset in assets.EnumerateArray())
                        {
                            string name = asset.GetProperty("name").GetString() ?? "";
                            string downloadUrlVal = asset.GetProperty("browser_download_url").GetString() ?? "";
                            // The first pass prefers setup or installer builds. "SmRenamer3CS.exe"
                            // itself is excluded, so only prefixed variants such as
                            // "SmRenamer3CS_x.exe" match here.
                            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !IsExcludedAsset(name))
                            {
                                if (name.Contains("Setup", StringComparison.OrdinalIgnoreCase) || name.Contains("Installer", StringComparison.OrdinalIgnoreCase) || name.StartsWith("SmRenamer3CS", StringComparison.OrdinalIgnoreCase))
                                {
                                    downloadUrl = downloadUrlVal;
                                    fileName = name;
                                    break;
                                }
                            }
                        }

                        // The URL is unchanged only when the first pass found nothing. The
                        // fallback then takes the first non-excluded .exe in asset order.
                        if (downloadUrl == htmlUrl)
                        {
                            foreach (var asset in assets.EnumerateArray())
                            {
                                string name = asset.GetProperty("name").GetString() ?? "";
                                string downloadUrlVal = asset.GetProperty("browser_download_url").GetString() ?? "";
                                if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !IsExcludedAsset(name))
                                {
                                    downloadUrl = downloadUrlVal;
                                    fileName = name;
                                    break;
                                }
                            }
                        }
                    }

                    _logger.LogInfo($"Update found: {tagName} -> {fileName}");

                    return new UpdateInfo
                    {
                        TagName = tagName,
                        ReleaseNotes = notes,
                        DownloadUrl = downloadUrl,
                        FileName = fileName,
                        HtmlUrl = htmlUrl,
                        PublishedAt = publishedAt
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Update check failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the remote version is strictly greater. An empty local version,
        /// or a tag that does not parse, such as "3.3.0-beta" or a single number like "4", gives
        /// false.
        /// </summary>
        public bool IsUpdateAvailable(string tag, string localVersion)
        {
            if (string.IsNullOrEmpty(localVersion)) return false;

            string t = tag.Trim().TrimStart('v', 'V');
            string l = localVersion.Trim().TrimStart('v', 'V');

            // robust normalization to 3 parts (e.g. 3.3 -> 3.3.0)
            if (t.Split('.').Length == 2) t += ".0";
            // Without padding, Version treats "3.3" as lower than "3.3.0", because its missing
            // build counts as -1. A remote "3.3.0" against a local "3.3" would then wrongly report
            // an update.
            if (l.Split('.').Length == 2) l += ".0";

            if (!Version.TryParse(t, out var remoteV) || !Version.TryParse(l, out var localV)) return false;
            return remoteV > localV;
        }

        /// <summary>
        /// Excludes the bare renamer executable and any asset whose name contains "_backup",
        /// ignoring case.
        /// </summary>
        internal static bool IsExcludedAsset(string fileName)
        {
            return fileName.Equals("smrenamer3cs.exe", StringComparison.OrdinalIgnoreCase) ||
                   fileName.Contains("_backup", StringComparison.OrdinalIgnoreCase);
        }
    }
}
