/*
 * Locates a bundled DLC folder, copies it into the game's DLC packs folder, and registers the pack
 * through IDlcListService. Each install also writes a JSON info file that records the size and
 * write time of the source archive, and NeedsDlcUpdate compares that record with the current
 * source to decide whether a reinstall is due. SmartUpdateDlcAsync performs the update. It
 * extracts the entries of four nested archives and one preserved file from the installed archive
 * into a temp folder, overwrites the pack with the source tree, and writes those entries back into
 * the new archive. EnsureDlcPackAsync guarantees that some archive exists, falling back to a
 * template file or an empty archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BindingMetadata;
using CodeWalker.GameFiles;
using GTA5ModInstaller.Core;
using GTA5ModInstaller.Models;
using Newtonsoft.Json;

namespace App.Notifications
{
    /// <summary>
    /// Static helpers with no fields. Every method works only from the paths and services passed
    /// in, plus the names returned by Messages.
    /// </summary>
    public static class DlcPackManager
    {
        public const string LegacyPackName = "Nexus_DLC_Legacy";
        public const string EnhancedPackName = "Nexus_DLC_Enhanced";
        public const string ModMasterPackName = "Nexus_ModMaster";

        /// <summary>
        /// Checks four candidate folders in a fixed order and returns the first one that exists and
        /// holds at least one file directly inside it. Subfolders alone do not qualify. Returns
        /// null when no candidate qualifies, and callers rely on that null to try the other
        /// edition.
        /// </summary>
        public static string FindDlcFolder(bool isEnhanced)
        {
            string folderName = isEnhanced ? Messages.kts() : Messages.ktr();
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            string[] candidates = {
                Path.Combine(baseDirectory, Messages.kpc(), Messages.ktt(), folderName),
                Path.Combine(baseDirectory, Messages.ktt(), folderName),
                Path.Combine(baseDirectory, folderName),
                Path.Combine(Directory.GetCurrentDirectory(), folderName)
            };

            foreach (string candidate in candidates)
            {
                if (Directory.Exists(candidate))
                {
                    // The archive-name test is checked first, but a folder with any top-level file
                    // passes the second test too, so any non-empty folder is accepted.
                    if (File.Exists(Path.Combine(candidate, Messages.ktu())) ||
                        Directory.GetFiles(candidate).Length > 0)
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// usedEnhanced reports the edition whose folder was actually returned. For example, with
        /// preferEnhanced true, if only the other edition's folder exists it is returned with
        /// usedEnhanced false. When neither exists, the result is null and usedEnhanced simply
        /// echoes preferEnhanced.
        /// </summary>
        public static string FindDlcFolderWithFallback(bool preferEnhanced, out bool usedEnhanced)
        {
            string preferred = FindDlcFolder(preferEnhanced);
            if (preferred != null)
            {
                usedEnhanced = preferEnhanced;
                return preferred;
            }

            string fallback = FindDlcFolder(!preferEnhanced);
            if (fallback != null)
            {
                usedEnhanced = !preferEnhanced;
                return fallback;
            }

            usedEnhanced = preferEnhanced;
            return null;
        }

        /// <summary>
        /// Copies recursively: files at this level first, then each subfolder by a call to itself.
        /// Files already in the target that are missing from the source are left in place. With
        /// overwrite false, FileInfo.CopyTo throws IOException as soon as a target file exists,
        /// which stops the copy partway.
        /// </summary>
        public static void CopyDirectoryTree(string sourceDirectory, string targetDirectory, bool overwrite = true)
        {
            DirectoryInfo source = new DirectoryInfo(sourceDirectory);
            if (!source.Exists)
            {
                // Only the top-level call can reach this throw, because subfolders passed to the
                // recursive call come from enumerating a folder that exists.
                throw new DirectoryNotFoundException(Messages.ktv() + sourceDirectory);
            }

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            FileInfo[] files = source.GetFiles();
            foreach (FileInfo file in files)
            {
                string targetFile = Path.Combine(targetDirectory, file.Name);
                file.CopyTo(targetFile, overwrite);
            }

            DirectoryInfo[] subDirectories = source.GetDirectories();
            foreach (DirectoryInfo subDirectory in subDirectories)
            {
                string targetSubDirectory = Path.Combine(targetDirectory, subDirectory.Name);
                CopyDirectoryTree(subDirectory.FullName, targetSubDirectory, overwrite);
            }
        }

        /// <summary>
        /// Returns false rather than throwing. That covers a source with no top-level files, a
        /// missing source folder (Directory.GetFiles throws and the catch handles it), and any copy
        /// or registration error. The pack folder is created before the source is checked, so it
        /// can exist even after a false result.
        /// </summary>
        public static async Task<bool> InstallDlcFilesAsync(string sourcePath, GameInstallInfo installInfo,
            ILogger log, IDlcListService dlcService)
        {
            try
            {
                string packDirectory = Path.Combine(installInfo.DlcPacksPath, Messages.ktw());

                if (!Directory.Exists(packDirectory))
                {
                    Directory.CreateDirectory(packDirectory);
                }

                if (File.Exists(Path.Combine(sourcePath, Messages.ktu())) ||
                    Directory.GetFiles(sourcePath).Length > 0)
                {
                    CopyDirectoryTree(sourcePath, packDirectory);
                    log.LogSuccess(Messages.lwt() + Path.GetFileName(sourcePath) + Messages.lwu() + packDirectory);
                }
                else
                {
                    log.LogWarning(Messages.lwv() + sourcePath + Messages.lww());
                    return false;
                }

                // Registration and the info file come only after the copy succeeds, so a false
                // result never adds a list entry.
                await dlcService.AddDlcListEntryAsync(installInfo.GamePath, Messages.ktw());
                WriteDlcInfoFile(installInfo.DlcPacksPath, Messages.ktw(), installInfo.IsEnhanced, sourcePath);
                log.LogSuccess(Messages.lwx());
                return true;
            }
            catch (Exception ex)
            {
                log.LogError(Messages.lwy() + sourcePath + Messages.kpx() + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// The file always goes into the pack folder named by Messages.ktw(). packageName is only
        /// stored inside the JSON. When the source archive is absent, the size is recorded as 0 and
        /// the time as now, and NeedsDlcUpdate treats a size of 0 as a missing record. All errors
        /// are swallowed, so callers cannot tell whether the write happened.
        /// </summary>
        public static void WriteDlcInfoFile(string dlcPacksPath, string packageName, bool isEnhanced, string sourcePath)
        {
            try
            {
                string packDirectory = Path.Combine(dlcPacksPath, Messages.ktw());
                if (!Directory.Exists(packDirectory))
                {
                    Directory.CreateDirectory(packDirectory);
                }
                string sourceRpf = Path.Combine(sourcePath, Messages.ktu());
                FileInfo sourceInfo = File.Exists(sourceRpf) ? new FileInfo(sourceRpf) : null;
                NexusDlcInfo info = new NexusDlcInfo
                {
                    PackageName = packageName,
                    Edition = isEnhanced ? Messages.kou() : Messages.kty(),
                    SourceFileSize = sourceInfo?.Length ?? 0,
                    SourceLastWriteTimeUtc = sourceInfo?.LastWriteTimeUtc ?? DateTime.UtcNow,
                    InstalledDateUtc = DateTime.UtcNow
                };
                string json = JsonConvert.SerializeObject(info, Formatting.Indented);
                File.WriteAllText(Path.Combine(packDirectory, Messages.ktx()), json);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when the info file is absent, unreadable or not valid JSON. It can also
        /// return null when the file holds the JSON literal null.
        /// </summary>
        public static NexusDlcInfo ReadDlcInfoFile(string dlcPacksPath)
        {
            try
            {
                string infoPath = Path.Combine(dlcPacksPath, Messages.ktw(), Messages.ktx());
                if (File.Exists(infoPath))
                {
                    string json = File.ReadAllText(infoPath);
                    return JsonConvert.DeserializeObject<NexusDlcInfo>(json);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The decision order is as follows. No installed archive means true. No source archive
        /// means false. A missing or incomplete record is rewritten from the current source and
        /// answers false. A different edition means true. Otherwise the result is true when the
        /// size differs or when the source is more than five seconds newer than recorded.
        /// </summary>
        public static bool NeedsDlcUpdate(string dlcPacksPath, string sourcePath, bool isEnhanced)
        {
            string installedRpf = Path.Combine(dlcPacksPath, Messages.ktw(), Messages.ktu());
            if (!File.Exists(installedRpf))
            {
                return true;
            }

            string sourceRpf = Path.Combine(sourcePath, Messages.ktu());
            if (!File.Exists(sourceRpf))
            {
                return false;
            }

            FileInfo sourceInfo = new FileInfo(sourceRpf);
            NexusDlcInfo info = ReadDlcInfoFile(dlcPacksPath);
            string edition = isEnhanced ? Messages.kou() : Messages.kty();

            if (info == null || string.IsNullOrWhiteSpace(info.Edition) ||
                info.SourceFileSize <= 0)
            {
                // With no usable record, the installed pack is taken as current and a fresh record
                // is written, so the next call has a baseline to compare against.
                WriteDlcInfoFile(dlcPacksPath, Messages.ktw(), isEnhanced, sourcePath);
                return false;
            }

            if (!string.Equals(info.Edition, edition, StringComparison
                .OrdinalIgnoreCase))
            {
                return true;
            }

            // The five seconds allow for timestamp drift. If the record says 12:00:00, a source
            // time of 12:00:04 is not newer but 12:00:06 is. A size change alone also triggers an
            // update, whatever the times are.
            bool isNewer = sourceInfo.LastWriteTimeUtc > 
                info.SourceLastWriteTimeUtc.AddSeconds(5);
            bool sizeChanged = sourceInfo.Length != info.SourceFileSize;
            return isNewer || sizeChanged;
        }

        /// <summary>
        /// Four outcomes are possible. The source archive is missing (not updated). There was no
        /// installed archive, so a plain install is done. The installed nested archives hold no
        /// entries, so the source tree is simply copied over. Otherwise the full extract, copy and
        /// re-add sequence runs. Errors are caught at two levels, and the inner level also reports
        /// the temp folder path.
        /// </summary>
        public static async Task<SmartUpdateDlcResult> SmartUpdateDlcAsync(
            string sourcePath, GameInstallInfo installInfo, ILogger log, IDlcListService dlcService,
            IGen9ConversionService gen9Service = null)
        {
            try
            {
                // Unlike InstallDlcFilesAsync, this path requires the archive file itself, not
                // merely any file in the source folder.
                if (!File.Exists(Path.Combine(sourcePath, Messages.ktu())))
                {
                    log.LogError(Messages.lxb() + sourcePath + Messages.lww(), null);
                    SmartUpdateDlcResult missingResult = new SmartUpdateDlcResult();
                    missingResult.SetIsUpdated(false);
                    missingResult.Message = Messages.lxc() + sourcePath + Messages.lww();
                    return missingResult;
                }

                string packDirectory = Path.Combine(installInfo.DlcPacksPath, Messages.ktw());
                if (!Directory.Exists(packDirectory))
                {
                    Directory.CreateDirectory(packDirectory);
                }

                string packRpfPath = Path.Combine(packDirectory, Messages.ktu());

                if (!File.Exists(packRpfPath))
                {
                    log.LogInfo(Messages.lxd());
                    bool installed = await InstallDlcFilesAsync(sourcePath, installInfo, log, dlcService);
                    if (installed)
                    {
                        // InstallDlcFilesAsync has already written the info file on success. This
                        // call writes it again with the same arguments.
                        WriteDlcInfoFile(installInfo.DlcPacksPath, Messages.ktw(), 
                            installInfo.IsEnhanced, sourcePath);
                        SmartUpdateDlcResult installedResult = new SmartUpdateDlcResult();
                        installedResult.SetIsUpdated(true);
                        installedResult.SetIsRequired(false);
                        installedResult.SetSummary(Messages.lxe());
                        return installedResult;
                    }
                    SmartUpdateDlcResult failedResult = new SmartUpdateDlcResult();
                    failedResult.SetIsUpdated(false);
                    failedResult.Message = Messages.lxf();
                    return failedResult;
                }

                // The keys and hash table are loaded before the installed archive is scanned. If
                // the game path is empty or missing, nothing is loaded.
                EnsureKeysLoaded(installInfo.GamePath, installInfo.IsEnhanced);

                RpfFile existingRpf = new RpfFile(packRpfPath, Messages.ktu());
                existingRpf.ScanStructure(null, null);

                // Each nested archive is looked up by name among the scanned children, and any of
                // the four can be null. The third accepts either of two names.
                RpfFile primaryArchive = existingRpf.Children?.FirstOrDefault(child => 
                    string.Equals(child.NameLower, Messages.lwi(), 
                    StringComparison.OrdinalIgnoreCase));

                RpfFile secondaryArchive = existingRpf.Children?.FirstOrDefault(child => 
                    string.Equals(child.NameLower, Messages.lwj(), 
                    StringComparison.OrdinalIgnoreCase));

                RpfFile tertiaryArchive = existingRpf.Children?.FirstOrDefault(child => 
                    string.Equals(child.NameLower, Messages.lwk(), 
                    StringComparison.OrdinalIgnoreCase) || 
                    string.Equals(child.NameLower, Messages.lwl(), 
                    StringComparison.OrdinalIgnoreCase));

                RpfFile quaternaryArchive = existingRpf.Children?.FirstOrDefault(child => 
                    string.Equals(child.NameLower, Messages.lwm(), 
                    StringComparison.OrdinalIgnoreCase));

                // Only named file entries are kept, and a missing archive yields an empty list, so
                // the counts below never meet null. The third and fourth lists each leave out one
                // named entry.
                List<RpfFileEntry> primaryEntries = primaryArchive?.AllEntries
                    .OfType<RpfFileEntry>()
                    .Where(entry => !string.IsNullOrEmpty(entry.Name))
                    .ToList() ?? new List<RpfFileEntry>();

                List<RpfFileEntry> secondaryEntries = secondaryArchive?.AllEntries
                    .OfType<RpfFileEntry>()
                    .Where(entry => !string.IsNullOrEmpty(entry.Name))
                    .ToList() ?? new List<RpfFileEntry>();

                List<RpfFileEntry> tertiaryEntries = tertiaryArchive?.AllEntries
                    .OfType<RpfFileEntry>()
                    .Where(entry => !string.IsNullOrEmpty(entry.Name) && 
                        !string.Equals(entry.Name, Messages.lwn(), 
                        StringComparison.OrdinalIgnoreCase))
                    .ToList() ?? new List<RpfFileEntry>();

                List<RpfFileEntry> quaternaryEntries = quaternaryArchive?.AllEntries
                    .OfType<RpfFileEntry>()
                    .Where(entry => !string.IsNullOrEmpty(entry.Name) && 
                        !string.Equals(entry.Name, Messages.lwo(), 
                        StringComparison.OrdinalIgnoreCase))
                    .ToList() ?? new List<RpfFileEntry>();

                int totalEntries = primaryEntries.Count + secondaryEntries.Count + 
                    tertiaryEntries.Count + quaternaryEntries.Count;

                // With nothing to carry over, the source tree just overwrites the pack. The
                // preserved file and the root-file edit below are skipped on this path.
                if (totalEntries == 0)
                {
                    log.LogInfo(Messages.lxg());
                    log.LogInfo(Messages.lxh());
                    CopyDirectoryTree(sourcePath, packDirectory, true);
                    await dlcService.AddDlcListEntryAsync(installInfo.GamePath, Messages.ktw());
                    WriteDlcInfoFile(installInfo.DlcPacksPath, Messages.ktw(), 
                        installInfo.IsEnhanced, sourcePath);
                    log.LogSuccess(Messages.lxi());
                    SmartUpdateDlcResult replacedResult = new SmartUpdateDlcResult();
                    replacedResult.SetIsUpdated(true);
                    replacedResult.SetIsRequired(false);
                    replacedResult.SetSummary(Messages.lxj());
                    return replacedResult;
                }

                log.LogInfo(Messages.lxk() + Messages.ktw() + 
                    Messages.lxl() + totalEntries + Messages.lxm());
                log.LogInfo(Messages.lxn() + primaryEntries.Count + Messages.lxo());
                log.LogInfo(Messages.lxp() + secondaryEntries.Count + Messages.lxo());
                log.LogInfo(Messages.lxq() + tertiaryEntries.Count + Messages.lxo());

                if (quaternaryEntries.Count > 0)
                {
                    log.LogInfo(Messages.lxr() + quaternaryEntries.Count + Messages.lxo());
                }

                log.LogInfo(Messages.lxs());
                // A GUID in the folder name gives each run its own temp folder under the system
                // temp path.
                string tempRoot = Path.GetTempPath();
                string tempDirectory = Path.Combine(tempRoot, 
                    Messages.lxt() + Guid.NewGuid().ToString(
                    Messages.kom()));
                Directory.CreateDirectory(tempDirectory);

                string primaryTempDir = Path.Combine(tempDirectory, Messages.lxu());
                string secondaryTempDir = Path.Combine(tempDirectory, Messages.lxv());
                string tertiaryTempDir = Path.Combine(tempDirectory, Messages.lxw());
                string quaternaryTempDir = Path.Combine(tempDirectory, Messages.lxx());

                Directory.CreateDirectory(primaryTempDir);
                Directory.CreateDirectory(secondaryTempDir);
                Directory.CreateDirectory(tertiaryTempDir);
                Directory.CreateDirectory(quaternaryTempDir);

                // Declared outside the try so it is set before the source copy replaces the
                // installed archive.
                byte[] preservedFileData = null;

                try
                {
                    // All extraction must finish before CopyDirectoryTree overwrites the pack,
                    // because after that the old archive's contents are gone. Entries that extract
                    // to null or zero bytes are not written, so they are dropped from the update.
                    // Each temp file takes only entry.Name, so nested paths inside an archive are
                    // flattened into a single folder.
                    foreach (RpfFileEntry entry in primaryEntries)
                    {
                        byte[] data = RpfResourceHelpers.ExtractFileOrResource(primaryArchive, entry);
                        if (data != null && data.Length > 0)
                        {
                            await File.WriteAllBytesAsync(
                                Path.Combine(primaryTempDir, entry.Name), data);
                        }
                    }

                    foreach (RpfFileEntry entry in secondaryEntries)
                    {
                        byte[] data = RpfResourceHelpers.ExtractFileOrResource(secondaryArchive, entry);
                        if (data != null && data.Length > 0)
                        {
                            await File.WriteAllBytesAsync(
                                Path.Combine(secondaryTempDir, entry.Name), data);
                        }
                    }

                    foreach (RpfFileEntry entry in tertiaryEntries)
                    {
                        byte[] data = RpfResourceHelpers.ExtractFileOrResource(tertiaryArchive, entry);
                        if (data != null && data.Length > 0)
                        {
                            await File.WriteAllBytesAsync(
                                Path.Combine(tertiaryTempDir, entry.Name), data);
                        }
                    }

                    foreach (RpfFileEntry entry in quaternaryEntries)
                    {
                        byte[] data = RpfResourceHelpers.ExtractFileOrResource(quaternaryArchive, entry);
                        if (data != null && data.Length > 0)
                        {
                            await File.WriteAllBytesAsync(
                                Path.Combine(quaternaryTempDir, entry.Name), data);
                        }
                    }

                    // The preserved file is found by walking two named directories down from the
                    // archive root. If any level is missing, preservedFileData stays null and the
                    // restore step below is skipped.
                    RpfDirectoryEntry outerDirectory = existingRpf.Root.Directories
                        .FirstOrDefault(directory => 
                        string.Equals(directory.NameLower, Messages.lwp(), 
                        StringComparison.OrdinalIgnoreCase));
                    RpfDirectoryEntry innerDirectory = outerDirectory?.Directories
                        .FirstOrDefault(directory => 
                        string.Equals(directory.NameLower, Messages.lwq(), 
                        StringComparison.OrdinalIgnoreCase));
                    RpfFileEntry preservedEntry = innerDirectory?.Files
                        .FirstOrDefault(file => 
                        string.Equals(file.NameLower, Messages.lwr(), 
                        StringComparison.OrdinalIgnoreCase));
                    if (preservedEntry != null)
                    {
                        preservedFileData = existingRpf.ExtractFile(preservedEntry);
                    }

                    log.LogInfo(Messages.lxy() + totalEntries + Messages.lxz());
                    log.LogInfo(Messages.lya() + Path.GetFileName(sourcePath) + 
                        Messages.lyb());
                    // From this point the installed archive holds the source version, and the rest
                    // of the method rebuilds the carried-over content inside it.
                    CopyDirectoryTree(sourcePath, packDirectory, true);

                    // The archive is scanned again because the object scanned earlier describes
                    // the file that has just been overwritten.
                    RpfFile updatedRpf = new RpfFile(packRpfPath, Messages.ktu());
                    updatedRpf.ScanStructure(null, null);

                    // The directory is created only when one of the first three nested archives
                    // has to be made new, since each new archive is placed inside it.
                    RpfDirectoryEntry archiveDirectory = updatedRpf.Root.Directories
                        .FirstOrDefault(directory => string.Equals(
                        directory.NameLower, Messages.kpn(), 
                        StringComparison.OrdinalIgnoreCase)) ??
                        RpfFile.CreateDirectory(updatedRpf.Root, Messages.kpn());

                    RpfFile newPrimaryArchive = updatedRpf.Children?.FirstOrDefault(child => 
                        string.Equals(child.NameLower, Messages.lwi(), 
                        StringComparison.OrdinalIgnoreCase)) ??
                        RpfFile.CreateNew(archiveDirectory, Messages.lwi(), 
                        RpfEncryption.OPEN);

                    RpfFile newSecondaryArchive = updatedRpf.Children?.FirstOrDefault(child => 
                        string.Equals(child.NameLower, Messages.lwj(), 
                        StringComparison.OrdinalIgnoreCase)) ??
                        RpfFile.CreateNew(archiveDirectory, Messages.lwj(), 
                        RpfEncryption.OPEN);

                    RpfFile newTertiaryArchive = updatedRpf.Children?.FirstOrDefault(child => 
                        string.Equals(child.NameLower, Messages.lwk(), 
                        StringComparison.OrdinalIgnoreCase) || 
                        string.Equals(child.NameLower, Messages.lwl(), 
                        StringComparison.OrdinalIgnoreCase)) ??
                        RpfFile.CreateNew(archiveDirectory, Messages.lwk(), 
                        RpfEncryption.OPEN);

                    // Unlike the other three, the fourth archive is never created. If the new pack
                    // lacks it, its extracted files are not written back and its count stays 0.
                    RpfFile newQuaternaryArchive = updatedRpf.Children?.FirstOrDefault(child => 
                        string.Equals(child.NameLower, Messages.lwm(), 
                        StringComparison.OrdinalIgnoreCase));

                    int primaryCount = 0;
                    int secondaryCount = 0;
                    int tertiaryCount = 0;
                    int quaternaryCount = 0;

                    string[] tempFiles = Directory.GetFiles(primaryTempDir);
                    for (int index = 0; index < tempFiles.Length; index++)
                    {
                        string tempFile = tempFiles[index];
                        string fileName = Path.GetFileName(tempFile);
                        byte[] data = await File.ReadAllBytesAsync(tempFile);

                        if (installInfo.IsEnhanced)
                        {
                            // Conversion runs only for the enhanced edition, only when a service
                            // is given, and only when NeedsGen9Conversion accepts the file. A null
                            // conversion result keeps the original bytes.
                            if (gen9Service?.NeedsGen9Conversion(fileName, data) ?? false)
                            {
                                byte[] converted = gen9Service.ConvertToLegacy(data,
                                    Path.GetExtension(fileName), fileName, 
                                    message => log.LogInfo(message));
                                if (converted != null)
                                {
                                    data = converted;
                                }
                            }
                        }

                        // Passing true to CreateFile replaces a file of the same name already
                        // present in the new archive, so the extracted entries take precedence
                        // over the source's versions.
                        RpfFile.CreateFile(newPrimaryArchive.Root, fileName, data, true);
                        primaryCount++;
                    }

                    tempFiles = Directory.GetFiles(secondaryTempDir);
                    for (int index = 0; index < tempFiles.Length; index++)
                    {
                        string tempFile = tempFiles[index];
                        string fileName = Path.GetFileName(tempFile);
                        byte[] data = await File.ReadAllBytesAsync(tempFile);

                        if (installInfo.IsEnhanced)
                        {
                            // This applies the same conversion rule as the first loop: only for
                            // the enhanced edition, only with a service, and only for files the
                            // service accepts.
                            if (gen9Service?.NeedsGen9Conversion(fileName, data) ?? false)
                            {
                                byte[] converted = gen9Service.ConvertToLegacy(data,
                                    Path.GetExtension(fileName), fileName, 
                                    message => log.LogInfo(message));
                                if (converted != null)
                                {
                                    data = converted;
                                }
                            }
                        }

                        RpfFile.CreateFile(newSecondaryArchive.Root, fileName, data, true);
                        secondaryCount++;
                    }

                    tempFiles = Directory.GetFiles(tertiaryTempDir);
                    for (int index = 0; index < tempFiles.Length; index++)
                    {
                        string tempFile = tempFiles[index];
                        string fileName = Path.GetFileName(tempFile);
                        byte[] data = await File.ReadAllBytesAsync(tempFile);

                        if (installInfo.IsEnhanced)
                        {
                            if (gen9Service?.NeedsGen9Conversion(fileName, data) ?? false)
                            {
                                byte[] converted = gen9Service.ConvertToLegacy(data, 
                                    Path.GetExtension(fileName), fileName, 
                                    message => log.LogInfo(message));
                                if (converted != null)
                                {
                                    data = converted;
                                }
                            }
                        }

                        RpfFile.CreateFile(newTertiaryArchive.Root, fileName, data, true);
                        tertiaryCount++;
                    }

                    if (newQuaternaryArchive != null)
                    {
                        tempFiles = Directory.GetFiles(quaternaryTempDir);
                        for (int index = 0; index < tempFiles.Length; index++)
                        {
                            string tempFile = tempFiles[index];
                            string fileName = Path.GetFileName(tempFile);
                            byte[] data = await File.ReadAllBytesAsync(tempFile);
                            // Files in the fourth archive are added back without any conversion
                            // check.
                            RpfFile.CreateFile(newQuaternaryArchive.Root, fileName, data, true);
                            quaternaryCount++;
                        }
                    }

                    // The preserved file is restored under the same two directory levels, and any
                    // missing level is created. The root text file is edited only while that file
                    // is being restored.
                    if (preservedFileData != null && preservedFileData.Length > 0)
                    {
                        RpfDirectoryEntry targetOuterDirectory = updatedRpf.Root.Directories
                            .FirstOrDefault(directory => 
                            string.Equals(directory.NameLower, Messages.lwp(), 
                            StringComparison.OrdinalIgnoreCase)) ??
                            RpfFile.CreateDirectory(updatedRpf.Root, 
                            Messages.lwp());
                        RpfFile.CreateFile(targetOuterDirectory.Directories
                            .FirstOrDefault(directory => 
                            string.Equals(directory.NameLower, Messages.lwq(), 
                            StringComparison.OrdinalIgnoreCase)) ??
                            RpfFile.CreateDirectory(targetOuterDirectory, Messages.lwq()), 
                            Messages.lwr(), preservedFileData, true);

                        RpfFileEntry rootFileEntry = updatedRpf.Root.Files
                            .FirstOrDefault(file => 
                            string.Equals(file.NameLower, Messages.lws(), 
                            StringComparison.OrdinalIgnoreCase));
                        if (rootFileEntry != null)
                        {
                            byte[] rootFileData = updatedRpf.ExtractFile(rootFileEntry);
                            if (rootFileData != null && rootFileData.Length > 0)
                            {
                                string content = System.Text.Encoding.UTF8
                                    .GetString(rootFileData);
                                // The edit is skipped if the text already mentions the preserved
                                // file's name, so repeated updates do not insert the lines twice.
                                // It also needs both markers to be present.
                                if (content.IndexOf(Messages.lwr(),
                                    StringComparison.OrdinalIgnoreCase) < 0)
                                {
                                    int firstMarker = content.IndexOf(
                                        Messages.lyc(), 
                                        StringComparison.OrdinalIgnoreCase);
                                    int secondMarker = content.IndexOf(
                                        Messages.lyd(), 
                                        StringComparison.OrdinalIgnoreCase);
                                    if (firstMarker >= 0 && secondMarker >= 0)
                                    {
                                        string firstInsert = Messages.lye();
                                        string secondInsert = Messages.lyf();
                                        content = content.Insert(firstMarker, 
                                            firstInsert + Messages.lyg());
                                        // The second marker is searched again because the first
                                        // insertion shifts every later position. For example,
                                        // inserting 20 characters before index 10 moves a marker
                                        // found at 50 to 70.
                                        secondMarker = content.IndexOf(Messages.lyd(), 
                                            StringComparison.OrdinalIgnoreCase);
                                        if (secondMarker >= 0)
                                        {
                                            content = content.Insert(secondMarker, 
                                                secondInsert + Messages.lyh());
                                        }
                                        // The edited text is written back under the same name with
                                        // overwrite true. The edit is saved only when both markers
                                        // were found.
                                        RpfFile.CreateFile(updatedRpf.Root, 
                                            Messages.lws(),
                                            System.Text.Encoding.UTF8
                                            .GetBytes(content), true);
                                    }
                                }
                            }
                        }

                        log.LogInfo(Messages.lyi());
                    }

                    try
                    {
                        // A failure to delete the temp folder is ignored, so the update still
                        // counts as successful.
                        Directory.Delete(tempDirectory, true);
                    }
                    catch
                    {
                    }

                    await dlcService.AddDlcListEntryAsync(installInfo.GamePath, Messages.ktw());
                    WriteDlcInfoFile(installInfo.DlcPacksPath, Messages.ktw(), 
                        installInfo.IsEnhanced, sourcePath);

                    log.LogSuccess(Messages.lyj());
                    log.LogSuccess(Messages.lyk() + primaryCount + Messages.lyl());
                    log.LogSuccess(Messages.lyk() + secondaryCount + Messages.lym());
                    log.LogSuccess(Messages.lyk() + tertiaryCount + Messages.lyn());

                    SmartUpdateDlcResult result = new SmartUpdateDlcResult();
                    result.SetIsUpdated(true);
                    result.SetIsRequired(true);
                    result.SetInstalledCount(primaryCount);
                    result.SetSkippedCount(secondaryCount);
                    result.SetFailedCount(tertiaryCount);
                    result.SetTotalCount(quaternaryCount);
                    result.SetSummary(Messages.lyo() + primaryCount + Messages.lyp() + secondaryCount + 
                        Messages.lyq() + tertiaryCount + Messages.lyr());
                    return result;
                }
                catch (Exception ex)
                {
                    log.LogError(Messages.lys() + ex.Message, ex);
                    log.LogWarning(Messages.lyt() + tempDirectory);
                    SmartUpdateDlcResult errorResult = new SmartUpdateDlcResult();
                    errorResult.SetIsUpdated(false);
                    errorResult.SetIsRequired(true);
                    errorResult.Message = ex.Message;
                    errorResult.SetSummary(Messages.lyu() + ex.Message + 
                        Messages.lyv() + tempDirectory);
                    return errorResult;
                }
            }
            catch (Exception ex)
            {
                log.LogError(Messages.lyw() + sourcePath + Messages.kpx() + ex.Message, ex);
                SmartUpdateDlcResult errorResult = new SmartUpdateDlcResult();
                errorResult.SetIsUpdated(false);
                errorResult.Message = ex.Message;
                errorResult.SetSummary(Messages.lyx() + ex.Message);
                return errorResult;
            }
        }

        /// <summary>
        /// Loading runs with no-op callbacks. The hash table is set from the loaded keys only when
        /// it is still empty, so a table already in place is kept.
        /// </summary>
        private static void EnsureKeysLoaded(string gamePath, bool isEnhanced)
        {
            if (!string.IsNullOrEmpty(gamePath) && Directory.Exists(gamePath))
            {
                GTA5Keys.EnsureLoaded(gamePath, isEnhanced, null, _ => { }, _ => { });
                if (GTA5Hash.LUT == null && GTA5Keys.PC_LUT != null)
                {
                    GTA5Hash.LUT = GTA5Keys.PC_LUT;
                }
            }
        }

        /// <summary>
        /// Tries in order: keep an existing archive, install from the bundled folder of the game's
        /// edition or else the other edition, copy the template file, and lastly create an empty
        /// archive. Every path calls AddDlcListEntryAsync for the pack.
        /// </summary>
        public static async Task EnsureDlcPackAsync(GameInstallInfo installInfo, ILogger log,
            IDlcListService dlcService, string fallbackTemplatePath = null)
        {
            // The folder is created first because the template copy and the empty-archive fallback
            // both write into it.
            string packDirectory = Path.Combine(installInfo.DlcPacksPath, Messages.ktw());
            if (!Directory.Exists(packDirectory))
            {
                Directory.CreateDirectory(packDirectory);
            }

            string packRpfPath = Path.Combine(packDirectory, Messages.ktu());
            if (File.Exists(packRpfPath))
            {
                await dlcService.AddDlcListEntryAsync(installInfo.GamePath, Messages.ktw());
                return;
            }

            // The game's own edition is tried before the other one.
            string sourcePath = FindDlcFolder(installInfo.IsEnhanced) ?? 
                FindDlcFolder(!installInfo.IsEnhanced);
            if (sourcePath != null)
            {
                // The install result is not checked. The info file is written even when nothing
                // was copied.
                await InstallDlcFilesAsync(sourcePath, installInfo, log, dlcService);
                WriteDlcInfoFile(installInfo.DlcPacksPath, Messages.ktw(), 
                    installInfo.IsEnhanced, sourcePath);
                return;
            }

            if (!string.IsNullOrEmpty(fallbackTemplatePath) && File.Exists(fallbackTemplatePath))
            {
                File.Copy(fallbackTemplatePath, packRpfPath, true);
                log.LogInfo(Messages.lwz());
                await dlcService.AddDlcListEntryAsync(installInfo.GamePath, Messages.ktw());
                return;
            }

            // This is the last resort. The new archive is created as an empty OPEN archive at the
            // pack path.
            RpfFile.CreateNew(packDirectory, Messages.ktu(), RpfEncryption.OPEN);
            log.LogInfo(Messages.lxa());
            await dlcService.AddDlcListEntryAsync(installInfo.GamePath, Messages.ktw());
        }
    }
}
