/*
 * Installs a packaged mod into a game's DLC folder and records it. InstallArchiveAsync unpacks an
 * archive into a throwaway temp folder and hands it to InstallFolderAsync. That method finds the
 * first file matching a fixed pattern, picks a lowercase DLC name and copies the file into
 * DlcPacksPath under that name. It then registers the name through the injected list service and
 * in an XML list file written by RegisterDlcInList, and saves a history record. ComputeJoaatHash
 * supplies the hash attribute for the XML entry, and failures are logged and returned as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using App.Notifications;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace Bindings;

public class ModInstaller : IDlcService
{
    private readonly ILogger _logger;
    private readonly IRpfArchiveSync _archiveSync;
    private readonly IDlcListService _dlcService;
    private readonly IModHistoryStore _historyStore;

    public ModInstaller(ILogger logger, IRpfArchiveSync archiveSync, IDlcListService dlcService, IModHistoryStore historyStore)
    {
        _logger = logger;
        _archiveSync = archiveSync;
        _dlcService = dlcService;
        _historyStore = historyStore;
    }

    /// <summary>
    /// Returns false when the folder is missing, when no matching file is found, or when any step
    /// throws; steps already finished, such as the copy, are not undone.
    /// </summary>
    public async Task<bool> InstallFolderAsync(GameInstallInfo gameInfo, string folderPath, string customDlcName = null)
    {
        _logger.LogInfo(BindingMetadata.Messages.nox() + folderPath + BindingMetadata.Messages.kvn());
        if (!Directory.Exists(folderPath))
        {
            _logger.LogError(BindingMetadata.Messages.ktv() + folderPath, null);
            return false;
        }

        // Runs the disk work on the thread pool; the lambda is async, so the returned task
        // completes only after history is recorded.
        return await Task.Run(async () =>
        {
            try
            {
                // Searches recursively and takes only the first match, so a folder holding several
                // such files installs just one.
                var sourceRpf = Directory.GetFiles(folderPath, BindingMetadata.Messages.ktu(), SearchOption.AllDirectories).FirstOrDefault();
                if (sourceRpf == null)
                {
                    _logger.LogError(BindingMetadata.Messages.owe(), null);
                    return false;
                }

                var dlcName = customDlcName;
                // The name falls back to the folder holding the found file: a file found in
                // mods\cars\MyCar yields "mycar". If that folder's name equals the kpn() value or
                // is blank, the name of folderPath itself is used.
                if (string.IsNullOrWhiteSpace(dlcName))
                {
                    var parentDir = Path.GetDirectoryName(sourceRpf);
                    dlcName = Path.GetFileName(parentDir);
                    if (string.Equals(dlcName, BindingMetadata.Messages.kpn(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(dlcName))
                    {
                        dlcName = Path.GetFileName(folderPath);
                    }
                }
                // Normalizing here means every later path, list entry, hash and history record
                // uses the same trimmed, lowercase name.
                dlcName = dlcName.Trim().ToLowerInvariant();

                _logger.LogInfo(string.Concat(BindingMetadata.Messages.owf(), dlcName, BindingMetadata.Messages.mki()));
                await _archiveSync.EnsureStagingFoldersAsync(gameInfo.GamePath);

                var targetDir = Path.Combine(gameInfo.DlcPacksPath, dlcName);
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
                var targetRpf = Path.Combine(targetDir, BindingMetadata.Messages.ktu());
                // Overwrites any existing file, so reinstalling the same DLC name replaces it in
                // place.
                File.Copy(sourceRpf, targetRpf, true);
                _logger.LogSuccess(string.Concat(BindingMetadata.Messages.owg(), dlcName, BindingMetadata.Messages.owh()));

                await _dlcService.AddDlcListEntryAsync(gameInfo.GamePath, dlcName);
                // The name is registered twice. RegisterDlcInList logs its own failures instead of
                // throwing, so history is still recorded if it fails.
                RegisterDlcInList(gameInfo.GamePath, dlcName);

                var installedFile = string.Concat(BindingMetadata.Messages.okn(), dlcName, BindingMetadata.Messages.oko());
                // The history entry lists a path built from dlcName and one XML change entry whose
                // added line also embeds dlcName.
                var historyItem = new ModHistoryItem
                {
                    ModName = string.Concat(BindingMetadata.Messages.owi(), dlcName, BindingMetadata.Messages.kqe()),
                    ModType = ModType.AddonDlc,
                    InstalledAt = DateTime.UtcNow,
                    InstalledFiles = new List<string> { installedFile },
                    XmlModifications = new List<XmlModificationEntry>
                    {
                        new XmlModificationEntry
                        {
                            TargetRpf = BindingMetadata.Messages.nye(),
                            InternalPath = BindingMetadata.Messages.owj(),
                            AddedLine = string.Concat(BindingMetadata.Messages.nds(), dlcName, BindingMetadata.Messages.ndt())
                        }
                    }
                };
                await _historyStore.RecordHistoryAsync(gameInfo.GamePath, historyItem);

                _logger.LogSuccess(string.Concat(BindingMetadata.Messages.owk(), dlcName, BindingMetadata.Messages.owl()));
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(string.Concat(BindingMetadata.Messages.owm(), ex.Message), ex);
                return false;
            }
        });
    }

    public async Task<bool> InstallArchiveAsync(GameInstallInfo gameInfo, string archivePath, string customDlcName = null)
    {
        _logger.LogInfo(string.Concat(BindingMetadata.Messages.noy(), Path.GetFileName(archivePath), BindingMetadata.Messages.kvn()));
        var tempDir = Path.Combine(Path.GetTempPath(), BindingMetadata.Messages.noz() + Guid.NewGuid().ToString(BindingMetadata.Messages.kom()));

        try
        {
            Directory.CreateDirectory(tempDir);
            ArchiveExtractor.ExtractArchive(archivePath, tempDir);
            // ?? replaces only null. A blank customDlcName passes through, and InstallFolderAsync
            // then derives the name from the extracted folders, which can end with the temp
            // folder's GUID-based name.
            return await InstallFolderAsync(gameInfo, tempDir, customDlcName ?? Path.GetFileNameWithoutExtension(archivePath));
        }
        catch (Exception ex)
        {
            _logger.LogError(string.Concat(BindingMetadata.Messages.npa(), ex.Message), ex);
            return false;
        }
        finally
        {
            try
            {
                // Runs after the awaited install has finished, so the extracted files are removed
                // only once copied; cleanup errors are ignored.
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Adds or updates one entry for dlcName in an XML list under the game folder and rewrites the
    /// whole file; blank arguments make it a no-op.
    /// </summary>
    private void RegisterDlcInList(string gamePath, string dlcName)
    {
        if (string.IsNullOrWhiteSpace(dlcName) || string.IsNullOrWhiteSpace(gamePath))
        {
            return;
        }

        try
        {
            var listDir = Path.Combine(gamePath, BindingMetadata.Messages.kqi());
            if (!Directory.Exists(listDir))
            {
                Directory.CreateDirectory(listDir);
            }
            var listPath = Path.Combine(listDir, BindingMetadata.Messages.lyz());

            var doc = new XmlDocument();
            if (File.Exists(listPath))
            {
                try
                {
                    doc.Load(listPath);
                }
                catch
                {
                    // An unreadable file is replaced by an empty list, so the entries it held are
                    // lost on save.
                    doc = CreateDefaultDocument();
                }
            }
            else
            {
                doc = CreateDefaultDocument();
            }

            var root = doc.DocumentElement ?? doc.CreateElement(BindingMetadata.Messages.lza());
            if (doc.DocumentElement == null)
            {
                doc.AppendChild(root);
            }

            var hashName = BindingMetadata.Messages.lzb() + ComputeJoaatHash(dlcName);
            XmlElement existing = null;
            foreach (XmlNode node in root.ChildNodes)
            {
                // Every matching element is visited; if several match by name or label
                // (case-insensitive), only the last one is updated.
                if (node is XmlElement element && element.Name == BindingMetadata.Messages.lzc())
                {
                    // Clearing IsEmpty makes each entry be written with an explicit closing tag
                    // rather than self-closed.
                    element.IsEmpty = false;
                    var name = element.GetAttribute(BindingMetadata.Messages.lzd());
                    var label = element.GetAttribute(BindingMetadata.Messages.lze());
                    if (string.Equals(name, dlcName, StringComparison.OrdinalIgnoreCase) || string.Equals(label, dlcName, StringComparison.OrdinalIgnoreCase))
                    {
                        existing = element;
                    }
                }
            }

            if (existing != null)
            {
                existing.SetAttribute(BindingMetadata.Messages.lzd(), dlcName);
                existing.SetAttribute(BindingMetadata.Messages.lzf(), hashName);
                existing.SetAttribute(BindingMetadata.Messages.lze(), dlcName);
                existing.IsEmpty = false;
            }
            else
            {
                var item = doc.CreateElement(BindingMetadata.Messages.lzc());
                item.SetAttribute(BindingMetadata.Messages.lzd(), dlcName);
                item.SetAttribute(BindingMetadata.Messages.lzf(), hashName);
                item.SetAttribute(BindingMetadata.Messages.lze(), dlcName);
                item.IsEmpty = false;
                root.AppendChild(item);
            }

            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = BindingMetadata.Messages.kul(),
                Encoding = Encoding.UTF8,
                OmitXmlDeclaration = false
            };
            using (var writer = XmlWriter.Create(listPath, settings))
            {
                doc.Save(writer);
            }

            _logger.LogSuccess($"{BindingMetadata.Messages.lzg()}{dlcName}{BindingMetadata.Messages.lzh()}{hashName}{BindingMetadata.Messages.lzi()}");
        }
        catch (Exception ex)
        {
            // Failures only warn, so InstallFolderAsync carries on to the history step.
            _logger.LogWarning(BindingMetadata.Messages.lzj() + ex.Message);
        }
    }

    private static XmlDocument CreateDefaultDocument()
    {
        var doc = new XmlDocument();
        var declaration = doc.CreateXmlDeclaration(BindingMetadata.Messages.lzk(), BindingMetadata.Messages.lzl(), null);
        doc.AppendChild(declaration);
        var root = doc.CreateElement(BindingMetadata.Messages.lza());
        doc.AppendChild(root);
        return doc;
    }

    /// <summary>
    /// For each byte, adds it, adds the value shifted left 10 and XORs in the value shifted right
    /// 6, then finishes with a shift-add-xor mix. Null and empty text both give 0, and "Foo" and
    /// "foo" hash alike.
    /// </summary>
    private static string ComputeJoaatHash(string text)
    {
        if (text == null)
        {
            text = string.Empty;
        }

        // Encoding.ASCII turns each non-ASCII character into '?', so names that differ only there
        // hash alike.
        byte[] bytes = Encoding.ASCII.GetBytes(text.ToLowerInvariant());
        uint hash = 0u;
        foreach (byte b in bytes)
        {
            hash += b;
            hash += hash << 10;
            hash ^= hash >> 6;
        }
        hash += hash << 3;
        hash ^= hash >> 11;
        hash += hash << 15;
        return hash.ToString(BindingMetadata.Messages.lzm());
    }
}
