/*
 * Downloads a package from a URL into a folder and reports progress while the bytes arrive. Links
 * that yield a numeric mod id go through the Nexus Mods API first. MediaFire pages are searched
 * for a direct link, and Google Drive links are rewritten into export-download form. Any other URL
 * is fetched as given. The response is rejected if it looks like a web page, and is otherwise
 * streamed into a temporary file that is renamed once complete. Every outcome, including errors
 * and cancellation, comes back as a DownloadResult rather than an exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Notifications;

namespace Bindings
{
    /// <summary>
    /// Implements IPackageDownloader. The class holds only the injected logger, so each download
    /// builds and disposes its own HTTP client and cookie jar.
    /// </summary>
    public class FileDownloader : IPackageDownloader
    {
        private readonly ILogger _logger;

        public FileDownloader(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Invalid input, cancellation and HTTP failures all become a failed DownloadResult.
        /// Failures that a person could resolve in a browser set NeedsUserIntervention and carry
        /// the original URL as PageUrl.
        /// </summary>
        public async Task<DownloadResult> DownloadPackageAsync(string url, string destinationFolder, string fileNameHint, IProgress<DownloadProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return new DownloadResult { Success = false, Error = "Invalid URL" };
            // The destination folder is created when missing, so File.Exists and FileStream below
            // work against a real directory.
            if (!System.IO.Directory.Exists(destinationFolder)) Directory.CreateDirectory(destinationFolder);

            // Only the MediaFire and Google Drive branches replace this value; the API and
            // fallback branches use url or their own links.
            var resolved = url;
            var modId = ExtractModIdFromUrl(url);

            // The cookie container keeps cookies across redirects and both requests of a branch.
            // Decompression lets the first-bytes sniffing below see the real payload rather than a
            // compressed body.
            using var handler = new HttpClientHandler { CookieContainer = new System.Net.CookieContainer(), AllowAutoRedirect = true, AutomaticDecompression = System.Net.DecompressionMethods.All };
            using var http = new HttpClient(handler);
            // The long timeout allows large files. When it expires, HttpClient throws a
            // TaskCanceledException, which the OperationCanceledException handler reports as
            // "Download cancelled."
            http.Timeout = TimeSpan.FromHours(2);
            http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "4.0, (Windows NT 10.0, win64, x64) WebView/3.0");
            http.DefaultRequestHeaders.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            http.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.5");

            try
            {
                HttpResponseMessage? resp;

                // The Nexus branch wins whenever a mod id is extracted, even if the URL also
                // mentions another host.
                if (!string.IsNullOrEmpty(modId))
                {
                    _logger.Log($"[Nexus.API] Downloading mod {modId} via Nexus API (direct, no browser)...");
                    progress?.Report(new DownloadProgress { StatusDetail = "Resolving nxm:// download link via API..." });
                    resp = await http.GetAsync($"https://api.nexusmods.com/v1/games/gta5/mods/{modId}/files/latest", HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    // A response that is neither HTML nor JSON falls through unchanged and is
                    // treated as the file itself.
                    var ct2 = resp.Content.Headers.ContentType?.MediaType?.ToLowerInvariant() ?? string.Empty;
                    if (ct2.Contains("text/html") || ct2.Contains("application/json"))
                    {
                        var json = await resp.Content.ReadAsStringAsync(cancellationToken);
                        // Any occurrence of these words anywhere in the body, not only in a field
                        // name, ends the download and asks the user to intervene.
                        if (json.Contains("error", StringComparison.OrdinalIgnoreCase) ||
                            json.Contains("premium", StringComparison.OrdinalIgnoreCase) ||
                            json.Contains("not_premium", StringComparison.OrdinalIgnoreCase))
                        {
                            return new DownloadResult { Success = false, Error = "Nexus API requires premium for direct downloads. Log into Nexus and use the mod page directly.", NeedsUserIntervention = true, PageUrl = url };
                        }
                        var fileIdMatch = System.Text.RegularExpressions.Regex.Match(json, "\"file_id\"\\s*:\\s*(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        var linkMatch = System.Text.RegularExpressions.Regex.Match(json, "\"key\"\\s*:\\s*\"([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        // When no file_id field is found, the id defaults to "0".
                        var selectedFileId = fileIdMatch.Success ? (fileIdMatch.Groups[1].Success ? fileIdMatch.Groups[1].Value : fileIdMatch.Groups[2].Value) : "0";
                        var linkKey = linkMatch.Success ? (linkMatch.Groups[1].Success ? linkMatch.Groups[1].Value : linkMatch.Groups[2].Value) : null;

                        if (!string.IsNullOrEmpty(selectedFileId))
                        {
                            // When a key was found, it is added as a query parameter. For example,
                            // mod 123, file 456 and key abc give ".../mods/123/files/456?key=abc".
                            var downloadLink = string.IsNullOrEmpty(linkKey)
                                ? $"https://api.nexusmods.com/v1/games/gta5/mods/{modId}/files/{selectedFileId}"
                                : $"https://api.nexusmods.com/v1/games/gta5/mods/{modId}/files/{selectedFileId}?key={linkKey}";

                            _logger.Log("[Nexus.API] Got download link");
                            progress?.Report(new DownloadProgress { StatusDetail = "Downloading from Nexus API..." });
                            // The first response is disposed before the variable is reassigned to
                            // the second request.
                            resp.Dispose();
                            resp = await http.GetAsync(downloadLink, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                        }
                    }
                }
                else if (url.Contains("mediafire.com", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Log("[MediaFire] Fetching download page...");
                    progress?.Report(new DownloadProgress { StatusDetail = "MediaFire: fetching page..." });
                    var page = await http.GetStringAsync(url, cancellationToken);
                    // The pattern captures from the matched host up to the next '<', quote or
                    // space. It searches the page HTML only; if nothing matches, the page URL
                    // itself is requested.
                    var fm = System.Text.RegularExpressions.Regex.Match(page, @"(http://blob\.downloadsparq\.com[^<' ""]*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (fm.Success)
                    {
                        resolved = fm.Groups[1].Value;
                        _logger.LogInfo("[MediaFire] Direct link found");
                        resp = await http.GetAsync(resolved, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    }
                    else resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                }
                else if (url.Contains("drive.google.com", StringComparison.OrdinalIgnoreCase))
                {
                    // For example, ".../file/d/ABC/view?usp=x" becomes
                    // ".../uc?export=download&id=ABC". Other links get export=download appended
                    // with '&' when a query already exists and with '?' otherwise.
                    if (url.Contains("/file/d/"))
                        resolved = System.Text.RegularExpressions.Regex.Replace(url, "/file/d/([^/?#]+).*", "/uc?export=download&id=$1");
                    else if (!url.Contains("/uc?export=download&id="))
                        resolved = string.Concat(url, url.Contains("?") ? "&export=download" : "?export=download");
                    resp = await http.GetAsync(resolved, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                }
                else
                {
                    resp = await http.GetAsync(resolved, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                }

                // A non-success status throws HttpRequestException. The general handler turns that
                // into a failure that needs user intervention.
                resp.EnsureSuccessStatusCode();
                var responseContentType = resp.Content.Headers.ContentType?.MediaType?.ToLowerInvariant() ?? string.Empty;
                // This second content-type check covers every branch. Even after link resolution,
                // an HTML or JSON reply means no file was served.
                if (responseContentType.Contains("text/html") || responseContentType.Contains("application/json"))
                {
                    _ = await resp.Content.ReadAsStringAsync(cancellationToken);
                    resp.Dispose();
                    var source = "This link";
                    if (url.Contains("drive.google.com", StringComparison.OrdinalIgnoreCase)) source = "Google Drive";
                    else if (url.Contains("mediafire.com", StringComparison.OrdinalIgnoreCase)) source = "MediaFire";
                    _logger.LogWarning("[Download] Received a web page instead of a file from: " + source);
                    return new DownloadResult { Success = false, Error = source + " returned a web page instead of a file. No direct file link on this page.", NeedsUserIntervention = true, PageUrl = url };
                }

                // The value is -1 when the server sends no length. The progress code then reports
                // downloaded megabytes only, with 0 percent.
                var totalBytes = resp.Content.Headers.ContentLength ?? -1L;
                var stream = await resp.Content.ReadAsStreamAsync(cancellationToken);
                var buffer = new byte[1024];
                // This first chunk of up to 1024 bytes is used three times: for the page sniff,
                // for the extension guess in ResolveFileName, and as the first data written to
                // disk.
                var read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                if (read == 0) return new DownloadResult { Success = false, Error = "Empty response" };

                // Only the first 256 bytes (at most) are decoded, and leading whitespace is
                // dropped so that indented HTML still matches.
                var peek = Encoding.UTF8.GetString(buffer, 0, Math.Min(read, 256)).TrimStart();
                if (peek.StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase) || peek.StartsWith("<html", StringComparison.OrdinalIgnoreCase) || peek.StartsWith("null", StringComparison.OrdinalIgnoreCase) || peek.Contains("login", StringComparison.OrdinalIgnoreCase))
                {
                    stream.Dispose();
                    resp.Dispose();
                    return new DownloadResult { Success = false, Error = "Login or premium required.", NeedsUserIntervention = true, PageUrl = url };
                }

                // fileNameHint is passed as the url argument of ResolveFileName and is used only
                // when the header and the final URL give no usable name.
                var fileName = ResolveFileName(resp, fileNameHint, buffer, read);
                // Each invalid file-name character becomes '_'. For example, "a:b.7z" becomes
                // "a_b.7z" on platforms where ':' is invalid.
                foreach (var c in Path.GetInvalidFileNameChars()) fileName = fileName.Replace(c, '_');
                var outputPath = Path.Combine(destinationFolder, fileName);
                var counter = 1;
                var baseName = Path.GetFileNameWithoutExtension(outputPath);
                var ext = Path.GetExtension(outputPath);
                // Existing files are never overwritten. If "mod.7z" and "mod_1.7z" both exist, the
                // output becomes "mod_2.7z".
                while (File.Exists(outputPath)) { outputPath = Path.Combine(destinationFolder, $"{baseName}_{counter}{ext}"); counter++; }

                // Data goes to "<name>.downloading" first, so a file under the final name only
                // ever appears complete.
                var tempPath = outputPath + ".downloading";
                try
                {
                    // The stream is opened exclusive and asynchronous with a 64 KB buffer, and is
                    // disposed before the rename below.
                    await using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, 65536, true))
                    {
                        await fs.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                        long downloaded = read;
                        var downloadBuffer = new byte[65536];
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        long lastReport = downloaded; long lastElapsed = sw.ElapsedMilliseconds;

                        while (true)
                        {
                            int bytesRead = await stream.ReadAsync(downloadBuffer, 0, downloadBuffer.Length, cancellationToken);
                            if (bytesRead <= 0) break;
                            await fs.WriteAsync(downloadBuffer.AsMemory(0, bytesRead), cancellationToken);
                            downloaded += bytesRead;

                            var ms = sw.ElapsedMilliseconds;
                            // Progress is throttled to one report per 200 ms. A final report also
                            // fires when the byte count exactly reaches a known total.
                            if (ms - lastElapsed >= 200 || downloaded == totalBytes)
                            {
                                var elapsedSec = (ms - lastElapsed) / 1000.0;
                                // Speed is measured over the last interval only. For example, 2 MB
                                // gained over 250 ms gives 8 MB/s. At 10 of 40 MB, the status
                                // reads "25%  10.0 / 40.0 MB  8.0 MB/s".
                                var speed = elapsedSec > 0 ? (downloaded - lastReport) / elapsedSec : 0;
                                lastElapsed = ms; lastReport = downloaded;
                                var pct = totalBytes > 0 ? ((double)downloaded / totalBytes) * 100.0 : 0.0;
                                var mb = downloaded / (1024.0 * 1024.0);
                                var totalMb = totalBytes > 0 ? totalBytes / (1024.0 * 1024.0) : 0;
                                var mbps = speed / (1024.0 * 1024.0);
                                var status = totalBytes > 0
                                    ? $"{pct:F0}%  {mb:F1} / {totalMb:F1} MB  {mbps:F1} MB/s"
                                    : $"Downloaded {mb:F1} MB  {mbps:F1} MB/s";
                                progress?.Report(new DownloadProgress { Percent = pct, Downloaded = downloaded, Total = totalBytes, SpeedBytes = speed, StatusDetail = status });
                            }
                        }
                    }
                    // File.Move without an overwrite flag throws if the target exists, so a file
                    // that appeared after the name check is removed first.
                    if (File.Exists(outputPath)) File.Delete(outputPath);
                    File.Move(tempPath, outputPath);
                    var fileSize = new FileInfo(outputPath).Length;
                    _logger.LogInfo($"[Download] Completed: {Path.GetFileName(outputPath)} ({FormatBytes(fileSize)})");
                    return new DownloadResult { Success = true, OutputPath = outputPath, FileSize = fileSize };
                }
                catch
                {
                    // Deletion errors are swallowed so the original exception is rethrown
                    // unchanged to the outer handlers.
                    if (File.Exists(tempPath)) try { File.Delete(tempPath); } catch { }
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // This handler catches both caller cancellation and the client timeout. It returns
                // without logging and without asking for user intervention.
                return new DownloadResult { Success = false, Error = "Download cancelled." };
            }
            catch (Exception ex)
            {
                // Every other exception, including HTTP status errors and file I/O errors, is
                // logged with its stack. The result then points the user back to the original URL.
                _logger.LogError($"[NexusDownload] Error for {url}: {ex.Message}", ex);
                return new DownloadResult { Success = false, Error = ex.Message, NeedsUserIntervention = true, PageUrl = url };
            }
        }

        static string? ExtractModIdFromUrl(string url)
        {
            var m = System.Text.RegularExpressions.Regex.Match(url, @"nexusmods\.com/gta5/mods/(\d+)|nxm://gta5/mods/(\d+)|gta5/(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m.Success)
            {
                if (!string.IsNullOrEmpty(m.Groups[1].Value)) return m.Groups[1].Value;
                if (!string.IsNullOrEmpty(m.Groups[2].Value)) return m.Groups[2].Value;
                if (!string.IsNullOrEmpty(m.Groups[3].Value)) return m.Groups[3].Value;
            }
            return null;
        }

        /// <summary>
        /// Picks a file name in three stages, each tried only when the previous one left no name. A
        /// name without a '.' also falls to the last stage, which keeps the caller's hint but swaps
        /// in an extension chosen from the first bytes.
        /// </summary>
        static string ResolveFileName(HttpResponseMessage resp, string url, byte[] firstBytes, int firstRead)
        {
            string? name = null;
            // 1. Content-Disposition header — most reliable, often has real filename
            if (resp.Content.Headers.ContentDisposition != null)
            {
                // The RFC 5987 FileNameStar form is preferred over the plain FileName when both
                // are present.
                name = resp.Content.Headers.ContentDisposition.FileNameStar ?? resp.Content.Headers.ContentDisposition.FileName;
                if (!string.IsNullOrWhiteSpace(name)) name = name.Trim('"');
            }
            // 2. Final URL path (handles redirects like Google Drive confirm → uc?export=download)
            if (string.IsNullOrWhiteSpace(name))
            {
                var finalUrl = resp.RequestMessage?.RequestUri;
                if (finalUrl != null)
                {
                    // A last path segment is accepted only if it contains a '.', so paths like
                    // "/uc" are skipped.
                    var pathName = Path.GetFileName(finalUrl.LocalPath);
                    if (!string.IsNullOrWhiteSpace(pathName) && pathName.Contains('.'))
                        name = Uri.UnescapeDataString(pathName);
                }
            }
            // 3. Magic bytes + extension fallback
            if (string.IsNullOrWhiteSpace(name) || !name.Contains('.'))
            {
                // ".7z" is the default when fewer than six bytes were read or no signature check
                // matches.
                var ext = ".7z";
                if (firstRead >= 6)
                {
                    if (firstBytes[0] == 0x37 && firstBytes[1] == 0x7A && firstBytes[2] == 0xBC && firstBytes[3] == 0xAF && firstBytes[4] == 0x27 && firstBytes[5] == 0x1C) ext = ".7z";
                    else if (firstBytes[0] == 0x52 && firstBytes[1] == 0x61 && firstBytes[2] == 0x72 && firstBytes[3] == 0x21) ext = ".rar";
                    else if (firstBytes[0] == 0x50 && firstBytes[1] == 0x4B) ext = url.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? ".zip" : ".7z";
                    else if (firstBytes[0] == 0x4D && firstBytes[1] == 0x5A) ext = ".exe";
                }
                // Everything from the first '?', '&' or '#' is removed. For example, a hint of
                // "cool-mod?x=1" with a matching ".rar" signature becomes "cool-mod.rar", and an
                // empty hint becomes "download.7z".
                var cleaned = System.Text.RegularExpressions.Regex.Replace(url, @"[?&#].*$", "").Trim();
                if (string.IsNullOrWhiteSpace(cleaned)) cleaned = "download";
                if (!cleaned.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) cleaned = Path.GetFileNameWithoutExtension(cleaned) + ext;
                name = cleaned;
            }
            return name;
        }

        /// <summary>
        /// Uses 1024-based units with one decimal, or two decimals for gigabytes. For example, 1536
        /// gives "1.5 KB" and 3221225472 gives "3.00 GB".
        /// </summary>
        static string FormatBytes(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
            if (bytes < 1024L * 1024 * 1024) return $"{bytes / (1024.0 * 1024):F1} MB";
            return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
        }
    }
}
