/*
 * Defines a two-step conversion: a FiveM source becomes a story-mode result, which is built into a
 * DLC at an output path and then disposed.
 */
using System;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IFiveMStoryConverter
{
    Task<FiveMToStoryResult> ConvertToStoryModeAsync(string sourcePath, Action<string>? statusCallback = null);
    Task<string> BuildStoryDlcAsync(FiveMToStoryResult result, string outputPath, string? customDlcName = null, Action<string>? statusCallback = null);
    void DisposeStoryResult(FiveMToStoryResult result);
}
