using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IArchiveTool
{
    bool IsArchiveFile(string path);
    bool IsGameInstallValid(GameInstallInfo gameInfo);
    bool WriteArchiveBytes(string path, byte[] data);
    byte[] TransformArchiveBytes(byte[] data, string name, string key = "", Action<string>? log = null);
    /// <summary>
    /// log and progress may both be null; progress is reported as a float.
    /// </summary>
    Task<bool> ExtractArchiveAsync(string path, Action<string>? log = null, Action<float>? progress = null);
    /// <summary>
    /// overwrite defaults to true.
    /// </summary>
    Task<bool> CompressArchiveAsync(string sourcePath, string targetPath, bool overwrite = true, Action<string>? log = null, Action<float>? progress = null);
}
