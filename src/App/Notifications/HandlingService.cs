using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

/// <summary>
/// Vehicle handling data: found in a handling.meta, an archive or an .rpf, edited as XML, saved
/// back in place or exported.
/// </summary>
public abstract class HandlingService
{
    /// <summary>One entry per installed add-on pack that has handling data; Phone holds its path.</summary>
    public abstract Task<IEnumerable<SupportInfo>> GetInstalledAddonsAsync(string gamePath);
    public abstract Task<HandlingContainerResult> LoadHandlingFromPathAsync(string filePath);
    public abstract Task<bool> SaveHandlingAsync(HandlingContainerResult container, string updatedXml);
    public abstract Task<bool> ExportHandlingMetaAsync(string outputPath, string updatedXml);
    public abstract Task<bool> ExportToNewRpfAsync(HandlingContainerResult container, string outputRpfPath, string updatedXml);
    public abstract string ApplyChangesToXml(string rawXml, HandlingItemModel vehicle);
}
