/*
 * Detects the Gen9 format in a folder, an install or a data block, and converts it to the legacy
 * layout. A byte array converts synchronously, while a whole RPF or folder converts asynchronously
 * with optional log and progress callbacks.
 */
using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IGen9ConversionService
{
    bool IsGen9Folder(string path);
    bool IsGen9Install(GameInstallInfo gameInfo);
    bool NeedsGen9Conversion(string path, byte[] data);
    byte[] ConvertToLegacy(byte[] data, string filePath, string outputPath = "", Action<string>? log = null);
    Task<bool> ConvertRpfToLegacyAsync(string path, Action<string>? log = null, Action<float>? progress = null);
    Task<bool> ConvertFolderToLegacyAsync(string sourcePath, string targetPath, bool overwrite = true, Action<string>? log = null, Action<float>? progress = null);
}
