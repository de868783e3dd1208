/*
 * Loads a mod package file into an OivManifest, installs that manifest into a chosen game folder,
 * and records a successful install in a history store. LoadOivManifestAsync picks one of two
 * readers by file suffix: OivsPackage for the suffix from lfi(), and PackageLoader for any other
 * file. It copies metadata into the manifest with fallbacks. Only the PackageLoader path expands
 * its items into Archives and RootFiles through AddManifestActions. InstallOivSelectionAsync
 * resolves the manifest to a PackageLoader plan, runs a ModInstallSession on a background thread
 * and then writes a ModHistoryItem. InstallOivAsync chains loading and installing, and every
 * public method logs failures and returns null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using GTA5ModInstaller.Models;
using App.Notifications;
using App.Installer;

namespace Bindings
{
    public class OivInstallService : IOivService
    {
        private readonly ILogger logger;
        private readonly IModHistoryStore historyStore;
        private readonly IGen9ConversionService gen9Service;

        public OivInstallService(ILogger logger, IModHistoryStore historyStore, IGen9ConversionService gen9Service)
        {
            this.logger = logger;
            this.historyStore = historyStore;
            this.gen9Service = gen9Service;
        }

        /// <summary>
        /// Runs the whole read on a thread-pool thread. A missing file and any exception while
        /// opening or reading both end as a null result, so callers only need a null check.
        /// </summary>
        public async Task<OivManifest?> LoadOivManifestAsync(string filePath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    if (!File.Exists(filePath))
                    {
                        logger.LogError($"{BindingMetadata.Messages.ooh()}{filePath}", null);
                        return null;
                    }

                    // The suffix check ignores case, so the suffix from lfi() matches in any
                    // letter casing; every other file goes to the PackageLoader branch.
                    if (filePath.EndsWith(BindingMetadata.Messages.lfi(), StringComparison.OrdinalIgnoreCase))
                    {
                        logger.LogInfo($"{BindingMetadata.Messages.ooi()}{Path.GetFileName(filePath)}");

                        OivsPackage package = OivsPackage.Open(filePath);
                        
                        // Name, Version and Author fall back when the package value is null, empty
                        // or whitespace. For example, a blank name in "C:\mods\car.pkg" gives the
                        // Name "car", a blank version takes lzk() and a blank author takes ooj().
                        var manifest = new OivManifest
                        {
                            IsOivs = true,
                            Name = !string.IsNullOrWhiteSpace(package.Options.GetName()) ? package.Options.GetName() : Path.GetFileNameWithoutExtension(filePath),
                            Version = !string.IsNullOrWhiteSpace(package.Options.VersionText) ? package.Options.VersionText : BindingMetadata.Messages.lzk(),
                            Author = !string.IsNullOrWhiteSpace(package.Options.GetAuthor()) ? package.Options.GetAuthor() : BindingMetadata.Messages.ooj(),
                            Description = package.Options.GetDescription(),
                            LargeDescription = package.Options.LargeDescription,
                            License = package.Options.License,
                            HeaderBackground = package.Options.HeaderBackground,
                            IconBackground = package.Options.IconBackground,
                            UseBlackTextColor = package.Options.UseBlackTextColor,
                            AuthorWeb = package.Options.AuthorWeb,
                            AuthorYoutube = package.Options.AuthorYoutube,
                            IconBytes = package.PackageBytes,
                            IconPath = package.PackagePath,
                            Metadata = package.Options,
                            OivsPackage = package
                        };

                        // AddManifestActions is not called on this branch, so this manifest's
                        // Archives and RootFiles are not filled here. The log reports component
                        // and group counts instead.
                        logger.LogSuccess($"{BindingMetadata.Messages.ook()}{manifest.Name}{BindingMetadata.Messages.kqd()}{package.Components.Count}{BindingMetadata.Messages.ool()}{package.Groups.Count}{BindingMetadata.Messages.oom()}");
                        return manifest;
                    }
                    else
                    {
                        logger.LogInfo($"{BindingMetadata.Messages.oon()}{Path.GetFileName(filePath)}");

                        PackageLoader package = PackageLoader.Open(filePath);
                        
                        // IsNexusPackage is true when the loader reports IsUpdate or when the path
                        // ends with the kzn() suffix, compared without case. The author fallback
                        // here is ooo(), not the ooj() used for the other branch.
                        var manifest = new OivManifest
                        {
                            IsOivs = false,
                            IsNexusPackage = package.IsUpdate || filePath.EndsWith(BindingMetadata.Messages.kzn(), StringComparison.OrdinalIgnoreCase),
                            Name = !string.IsNullOrWhiteSpace(package.Meta.GetName()) ? package.Meta.GetName() : Path.GetFileNameWithoutExtension(filePath),
                            Version = !string.IsNullOrWhiteSpace(package.Meta.VersionText) ? package.Meta.VersionText : BindingMetadata.Messages.lzk(),
                            Author = !string.IsNullOrWhiteSpace(package.Meta.GetAuthor()) ? package.Meta.GetAuthor() : BindingMetadata.Messages.ooo(),
                            Description = package.Meta.GetDescription(),
                            LargeDescription = package.Meta.LargeDescription,
                            License = package.Meta.License,
                            HeaderBackground = package.Meta.HeaderBackground,
                            IconBackground = package.Meta.IconBackground,
                            UseBlackTextColor = package.Meta.UseBlackTextColor,
                            AuthorWeb = package.Meta.AuthorWeb,
                            AuthorYoutube = package.Meta.AuthorYoutube,
                            IconBytes = package.IconData,
                            IconPath = package.IconPath,
                            Metadata = package.Meta,
                            OivPackage = package
                        };

                        // Runs before the success log, which reports manifest.TotalActionsCount.
                        AddManifestActions(manifest, package.Items);

                        logger.LogSuccess($"{BindingMetadata.Messages.oop()}{manifest.Name}{BindingMetadata.Messages.kqd()}{manifest.TotalActionsCount}{BindingMetadata.Messages.ooq()}");
                        return manifest;
                    }
                }
                catch (Exception ex)
                {
                    // One catch covers both branches, so an exception from either reader returns
                    // null after the error is logged with the path.
                    logger.LogError($"{BindingMetadata.Messages.oor()}{filePath}{BindingMetadata.Messages.kwr()}{ex.Message}", ex);
                    return null;
                }
            });
        }

        public async Task<bool> InstallOivSelectionAsync(GameInstallInfo selectedGame, OivManifest manifest, SelectionState? oivsSelection = null, bool createBackups = true, IProgress<OivProgressReport>? progress = null)
        {
            return await Task.Run(() =>
            {
                try
                {
                    PackageLoader? action;

                    if (manifest.IsOivs && manifest.OivsPackage != null)
                    {
                        // When the caller passes no selection, the package's current selection is
                        // captured and used.
                        var selection = oivsSelection ?? manifest.OivsPackage.CaptureCurrentSelection();
                        logger.LogInfo($"{BindingMetadata.Messages.oos()}{selection.SelectedNames.Count}{BindingMetadata.Messages.oot()}{selection.Choices.Count}{BindingMetadata.Messages.oou()}");
                        // The plan is a PackageLoader, so both package kinds go through the same
                        // install session below.
                        action = manifest.OivsPackage.CreateInstallPlan(selection);
                    }
                    else if (manifest.OivPackage != null)
                    {
                        // A plain package installs exactly as it was loaded, and any selection
                        // argument is ignored.
                        action = manifest.OivPackage;
                    }
                    else
                    {
                        // Reached when neither package reference is set. For example, IsOivs true
                        // with a null OivsPackage falls to the OivPackage check and ends here if
                        // that is also null.
                        logger.LogError(BindingMetadata.Messages.oov(), null);
                        return false;
                    }

                    // LogInstallMessage is passed as the session's message callback, so its
                    // messages reach the logger at info level.
                    var installer = new ModInstallSession(
                        selectedGame.GamePath, 
                        action, 
                        createBackups, 
                        LogInstallMessage, 
                        gen9Service
                    );

                    // The installation runs synchronously inside this background task; progress
                    // reports go straight to the session.
                    bool success = installer.RunInstallation(progress);

                    // History is written only after a successful run, so a failed install returns
                    // false with no record.
                    if (success)
                    {
                        try
                        {
                            // Id joins the oow() prefix with the first 8 characters of a new GUID
                            // formatted by kom(). InstalledFiles drops duplicates ignoring case,
                            // so "a.rpf" and "A.RPF" keep only the first one. ExtraNotes uses
                            // Description and falls back to LargeDescription.
                            var item = new ModHistoryItem
                            {
                                Id = BindingMetadata.Messages.oow() + Guid.NewGuid().ToString(BindingMetadata.Messages.kom()).Substring(0, 8),
                                ModName = manifest.Name,
                                Author = !string.IsNullOrWhiteSpace(manifest.Author) ? manifest.Author : BindingMetadata.Messages.oox(),
                                Version = !string.IsNullOrWhiteSpace(manifest.Version) ? manifest.Version : BindingMetadata.Messages.lzk(),
                                InstalledAt = DateTime.UtcNow,
                                ModType = GTA5ModInstaller.Models.Enums.ModType.OivPackage,
                                InstalledFiles = installer.GetWrittenPaths().Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                                BackupEntries = installer.GetBackupEntries(),
                                XmlModifications = installer.GetXmlModifications(),
                                ExtraNotes = !string.IsNullOrWhiteSpace(manifest.Description) ? manifest.Description : manifest.LargeDescription
                            };

                            // Blocks this background thread until the history write completes, so
                            // any failure in it is caught just below.
                            historyStore.RecordHistoryAsync(selectedGame.GamePath, item).GetAwaiter().GetResult();
                            logger.LogSuccess($"{BindingMetadata.Messages.ooy()}{manifest.Name}{BindingMetadata.Messages.ooz()}");
                        }
                        catch (Exception historyEx)
                        {
                            // A history failure only logs a warning; the method still returns the
                            // success value from the install.
                            logger.LogWarning($"{BindingMetadata.Messages.opa()}{historyEx.Message}");
                        }
                    }

                    return success;
                }
                catch (Exception ex)
                {
                    logger.LogError($"{BindingMetadata.Messages.opb()}{ex.Message}", ex);

                    // On an unexpected exception, progress receives a final report of 100 percent
                    // with IsError set, so a listener sees a finished, failed state. The ?. skips
                    // this step when no progress sink was given.
                    progress?.Report(new OivProgressReport
                    {
                        Percentage = 100,
                        CurrentStep = BindingMetadata.Messages.kvl(),
                        DetailLog = ex.Message,
                        IsError = true
                    });

                    return false;
                }
            });
        }

        /// <summary>
        /// With a null selection, an OIVS package installs with whatever selection it holds after
        /// loading. A false result from the load step has already been logged there.
        /// </summary>
        public async Task<bool> InstallOivAsync(GameInstallInfo selectedGame, string filePath, bool createBackups = true, IProgress<OivProgressReport>? progress = null)
        {
            var manifest = await LoadOivManifestAsync(filePath);
            if (manifest == null)
            {
                return false;
            }

            return await InstallOivSelectionAsync(selectedGame, manifest, null, createBackups, progress);
        }

        /// <summary>
        /// Maps the loader's top-level entries into manifest action lists. An ArchiveEntry becomes
        /// an OivArchiveEntry with its children, a top-level BinaryFileEntry becomes a root file,
        /// and any other entry type is skipped.
        /// </summary>
        private static void AddManifestActions(OivManifest manifest, List<ManifestEntry> entries)
        {
            foreach (var entry in entries)
            {
                if (entry is ArchiveEntry archiveEntry)
                {
                    var archive = new OivArchiveEntry
                    {
                        Path = archiveEntry.GetTitle(),
                        CreateIfNotExist = archiveEntry.IsEnabled()
                    };

                    // Each child is matched by the first type check that fits. A BinaryFileEntry
                    // becomes a file copy, a ContainerBase becomes an XML edit with action lbi(),
                    // and a RecordNode becomes one with action lbl(). Unmatched children are
                    // dropped.
                    foreach (var child in archiveEntry.GetEntries())
                    {
                        if (child is BinaryFileEntry fileEntry)
                        {
                            archive.Files.Add(new OivFileEntry
                            {
                                SourcePath = fileEntry.GetSource(),
                                DestinationPath = fileEntry.GetTarget()
                            });
                        }
                        else if (child is ContainerBase container)
                        {
                            archive.XmlEdits.Add(new OivXmlEntry
                            {
                                Path = container.GetTitle(),
                                Action = BindingMetadata.Messages.lbi()
                            });
                        }
                        else if (child is RecordNode record)
                        {
                            archive.XmlEdits.Add(new OivXmlEntry
                            {
                                Path = record.GetTitle(),
                                Action = BindingMetadata.Messages.lbl()
                            });
                        }
                    }

                    manifest.Archives.Add(archive);
                }
                else if (entry is BinaryFileEntry rootFile)
                {
                    manifest.RootFiles.Add(new OivFileEntry
                    {
                        SourcePath = rootFile.GetSource(),
                        DestinationPath = rootFile.GetTarget()
                    });
                }
            }
        }

        /// <summary>
        /// Adapts the logger to the plain string callback that ModInstallSession takes.
        /// </summary>
        private void LogInstallMessage(string message)
        {
            logger.LogInfo(message);
        }
    }
}
