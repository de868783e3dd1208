/*
 * Defines reading an OIV manifest and installing either a whole package by path or a selection
 * from a loaded manifest. Backups are on by default and progress reporting is optional.
 */
using System;
using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IOivService
{
    Task<OivManifest> LoadOivManifestAsync(string path);
    Task<bool> InstallOivAsync(GameInstallInfo gameInfo, string path, bool createBackup = true, IProgress<OivProgressReport>? progress = null);
    Task<bool> InstallOivSelectionAsync(GameInstallInfo gameInfo, OivManifest manifest, SelectionState? oivsSelection = null, bool createBackup = true, IProgress<OivProgressReport>? progress = null);
}
