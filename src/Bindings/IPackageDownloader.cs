/*
 * Defines a single download call that takes a URL, a target path and an expected hash, with
 * optional progress and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Notifications;

namespace Bindings;

public interface IPackageDownloader
{
    Task<DownloadResult> DownloadPackageAsync(string url, string targetPath, string expectedHash, IProgress<DownloadProgress>? progress = null, CancellationToken cancellationToken = default);
}
