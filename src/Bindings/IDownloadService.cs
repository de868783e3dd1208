using System;
using System.Threading.Tasks;

namespace Bindings;

public interface IDownloadService
{
    Task<bool> CheckUrlAsync(string url);
    /// <summary>
    /// overwrite defaults to false. Progress is a double and may be null.
    /// </summary>
    Task<bool> DownloadFileAsync(string url, string targetPath, IProgress<double>? progress = null, bool overwrite = false);
    Task<string> DownloadToCacheAsync(string url, string cacheKey, string fileName, bool forceRefresh = false);
    Task<bool> VerifyDownloadAsync(string path, string expectedHash, string algorithm, string url);
    Task<bool> ExtractDownloadAsync(string url, string archivePath, string targetPath, string expectedHash, bool deleteArchive = true);
}
