/*
 * Defines converting a FiveM source path into a conversion result, with an optional status
 * callback. The result is then installed into a game path or packaged to an output path, and
 * finally cleaned up.
 */
using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IFiveMConverter
{
    Task<FiveMConversionResult> ConvertFromFiveMAsync(string sourcePath, Action<string>? statusCallback = null);
    Task<bool> InstallConvertedResourceAsync(FiveMConversionResult result, string gamePath, string? customResourceName = null);
    Task<string> PackageConvertedResourceAsync(FiveMConversionResult result, string outputPath, string? customResourceName = null);
    void CleanupConversion(FiveMConversionResult result);
}
