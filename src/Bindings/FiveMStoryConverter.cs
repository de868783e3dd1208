using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;
using CodeWalker.GameFiles;
using Messages = BindingMetadata.Messages;

namespace Bindings
{
    public class FiveMStoryConverter : IFiveMStoryConverter
    {
        private readonly ILogger _logger;

        public FiveMStoryConverter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs on the thread pool and throws FileNotFoundException when the path is neither a file
        /// nor a folder. The result owns a new temp folder that only DisposeStoryResult removes,
        /// and BuildStoryDlcAsync reads its sources from that folder, so dispose only after
        /// building.
        /// </summary>
        public async Task<FiveMToStoryResult> ConvertToStoryModeAsync(string sourceModPath, Action<string>? statusCallback = null)
        {
            return await Task.Run(() =>
            {
                if (!File.Exists(sourceModPath) && !Directory.Exists(sourceModPath))
                    throw new FileNotFoundException(Messages.nup() + sourceModPath);

                string tempRoot = Path.GetTempPath();
                // A fresh Guid in the folder name keeps conversions that run at the same time from
                // sharing a working folder.
                string tempWorkingDir = Path.Combine(tempRoot, Messages.nvx() + Guid.NewGuid().ToString(Messages.kom()));
                Directory.CreateDirectory(tempWorkingDir);

                string extractDir = Path.Combine(tempWorkingDir, Messages.nur());
                Directory.CreateDirectory(extractDir);

                var res = new FiveMToStoryResult
                {
                    OriginalSourcePath = sourceModPath,
                    TempWorkingDir = tempWorkingDir
                };

                statusCallback?.Invoke(Messages.nvy());
                _logger.LogInfo(Messages.nvz() + Path.GetFileName(sourceModPath));

                if (Directory.Exists(sourceModPath))
                {
                    // Copy directory files
                    CopyDirectory(sourceModPath, extractDir);
                }
                else
                {
                    // Unpack archive
                    ArchiveExtractor.ExtractArchive(sourceModPath, extractDir);
                }

                statusCallback?.Invoke(Messages.nwa());

                // This list is taken once, and every later lookup takes the first match in its
                // order. Files added to extractDir after this point are never seen.
                var allFiles = Directory.GetFiles(extractDir, Messages.klk(), SearchOption.AllDirectories);

                string decryptedSpawnName = null;
                string lockedHookKey = null;
                bool hasEscrow = false;

                // Either of two file names counts, and the first one found is used. A read or
                // regex failure is swallowed and leaves lockedHookKey null.
                var lockedHookBin = allFiles.FirstOrDefault(f =>
                    Path.GetFileName(f).ToLowerInvariant() == Messages.nvn() ||
                    Path.GetFileName(f).ToLowerInvariant() == Messages.nvv());

                if (lockedHookBin != null)
                {
                    try
                    {
                        string cjkText = File.ReadAllText(lockedHookBin);
                        var cjkMatch = Regex.Match(cjkText, Messages.nwb(), RegexOptions.IgnoreCase);
                        if (cjkMatch.Success) lockedHookKey = cjkMatch.Groups[1].Value.Trim().ToLowerInvariant();
                    }
                    catch { }
                }

                // The name match ignores case. A capture that is only whitespace counts as no
                // match, so the meta pairing below still runs.
                var fxmanifestFile = allFiles.FirstOrDefault(f => Path.GetFileName(f).Equals(Messages.mrr(), StringComparison.OrdinalIgnoreCase));
                if (fxmanifestFile != null)
                {
                    try
                    {
                        var fxContent = File.ReadAllText(fxmanifestFile);
                        var spawnMatch = Regex.Match(fxContent, Messages.nuz(), RegexOptions.IgnoreCase);
                        if (spawnMatch.Success && !string.IsNullOrWhiteSpace(spawnMatch.Groups[1].Value))
                        {
                            decryptedSpawnName = spawnMatch.Groups[1].Value.Trim().ToLowerInvariant();
                        }
                    }
                    catch { }
                }

                // The spawn name falls back in this order: manifest capture, then meta pairing,
                // then lockedHookKey, then the filtered source name, then a fixed default. Each
                // step runs only while the name is still empty.
                if (string.IsNullOrEmpty(decryptedSpawnName))
                {
                    var metaCandidates = allFiles.Where(f => Path.GetExtension(f).Equals(Messages.kuc(), StringComparison.OrdinalIgnoreCase)).ToList();
                    // A candidate wins only if a sibling with the same extension has its base name
                    // plus the mvp suffix. For example, "abc" with a sibling "abc"+mvp gives
                    // "abc". A name that already ends in the suffix is never picked.
                    var bestMeta = metaCandidates.FirstOrDefault(f =>
                    {
                        string baseName = Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
                        if (baseName.EndsWith(Messages.mvp())) return false;
                        return metaCandidates.Any(other => Path.GetFileNameWithoutExtension(other).Equals(baseName + Messages.mvp(), StringComparison.OrdinalIgnoreCase));
                    });

                    if (bestMeta != null)
                    {
                        decryptedSpawnName = Path.GetFileNameWithoutExtension(bestMeta).ToLowerInvariant();
                    }
                    else if (metaCandidates.Count > 0)
                    {
                        // With no such pair, the first candidate is used. Every occurrence of the
                        // suffix is replaced, not just a trailing one.
                        var firstMeta = metaCandidates.Select(m => Path.GetFileNameWithoutExtension(m).Replace(Messages.mvp(), Messages.kll()).ToLowerInvariant()).FirstOrDefault();
                        if (!string.IsNullOrEmpty(firstMeta)) decryptedSpawnName = firstMeta;
                    }
                }

                if (string.IsNullOrEmpty(decryptedSpawnName))
                {
                    // If the pattern and the underscore trim strip the whole file name, the fixed
                    // default applies.
                    decryptedSpawnName = lockedHookKey ?? Regex.Replace(Path.GetFileNameWithoutExtension(sourceModPath).ToLowerInvariant(), Messages.nvf(), Messages.mvr()).Trim('_');
                    if (string.IsNullOrEmpty(decryptedSpawnName)) decryptedSpawnName = Messages.nwc();
                }

                // Both start out equal. BuildStoryDlcAsync may rename the DLC but always keeps
                // SpawnName for the vehicle archive and the default meta.
                res.SpawnName = decryptedSpawnName;
                res.DlcName = decryptedSpawnName;

                statusCallback?.Invoke(Messages.nwd());

                // Классифицируем файлы
                foreach (var f in allFiles)
                {
                    string onlyName = Path.GetFileName(f);
                    string lowerName = onlyName.ToLowerInvariant();
                    string ext = Path.GetExtension(lowerName);
                    var fInfo = new FileInfo(f);

                    // This check comes before all the others, so matching files are never packed.
                    // They only raise the escrow flag.
                    if (ext == Messages.nwe() || lowerName.Contains(Messages.nwf()))
                    {
                        hasEscrow = true;
                        continue;
                    }

                    // These files and endings are dropped from every list and so never reach
                    // either archive.
                    if (lowerName == Messages.nvn() || lowerName == Messages.nvv()
                        || lowerName.EndsWith(Messages.nwg()) || lowerName.EndsWith(Messages.neh())
                        || lowerName.EndsWith(Messages.nwh()) || lowerName.EndsWith(Messages.nwi())
                        || lowerName.EndsWith(Messages.nwj()) || lowerName.EndsWith(Messages.nwk()))
                        continue;

                    // IsGameFile is tested first, and the kuk extension appears in both tests, so
                    // files ending in kuk always become data files.
                    if (IsGameFile(lowerName))
                    {
                        // Only the file name is kept, so files from different subfolders end up
                        // side by side in one flat set.
                        var gameFileItem = new FiveMConvertedFile
                        {
                            RelativePath = Messages.nwl() + onlyName,
                            TargetFolder = Messages.lwq(),
                            FileSizeBytes = fInfo.Length,
                            FileType = Messages.nuy(),
                            SourceFilePath = f
                        };

                        res.DataFiles.Add(gameFileItem);
                        res.MetasCount++;
                    }
                    else if (IsStreamFile(ext))
                    {
                        var streamItem = new FiveMConvertedFile
                        {
                            RelativePath = onlyName,
                            TargetFolder = Messages.nus(),
                            FileSizeBytes = fInfo.Length,
                            SourceFilePath = f
                        };

                        // Every stream item, vehicle mod or not, is also added to StreamFiles
                        // further down.
                        if (IsVehicleModFile(onlyName, decryptedSpawnName))
                        {
                            streamItem.FileType = Messages.nvh();
                            res.VehicleModFiles.Add(streamItem);
                            res.VehicleModsCount++;
                        }
                        else
                        {
                            // Extensions not named below keep this default type and add to no
                            // counter.
                            string type = Messages.nva();
                            if (ext == Messages.kuc())
                            {
                                type = Messages.jtj();
                                res.ModelsCount++;
                            }
                            else if (ext == Messages.kue())
                            {
                                type = Messages.nvc();
                                res.TexturesCount++;
                            }
                            else if (ext == Messages.kuj() || ext == Messages.kuk() || ext == Messages.kuh())
                            {
                                type = Messages.nvd();
                                res.MapsCount++;
                            }
                            else if (ext == Messages.kuf() || ext == Messages.kug())
                            {
                                type = Messages.jtj();
                                res.ModelsCount++;
                            }

                            streamItem.FileType = type;
                            res.VehicleBaseFiles.Add(streamItem);
                        }

                        res.StreamFiles.Add(streamItem);
                    }
                }

                // === АВТОМАТИЧЕСКОЕ ОПРЕДЕЛЕНИЕ ТИПА МОДА ===
                if (res.ModelsCount > 0 || res.VehicleModsCount > 0 || res.DataFiles.Any(df => df.RelativePath.Contains(Messages.nun()) || df.RelativePath.Contains(Messages.num())))
                {
                    res.ModType = Messages.kqo();
                }
                else if (res.MapsCount > 0)
                {
                    res.ModType = Messages.mya();
                }
                else if (res.StreamFiles.Any(sf => sf.RelativePath.EndsWith(Messages.kug(), StringComparison.OrdinalIgnoreCase)) ||
                         res.DataFiles.Any(df => df.RelativePath.Contains(Messages.nvw())))
                {
                    res.ModType = Messages.myb();
                }
                else if (res.DataFiles.Any(df => df.RelativePath.Contains(Messages.nuo())) ||
                         res.StreamFiles.Any(sf => sf.RelativePath.EndsWith(Messages.kuf(), StringComparison.OrdinalIgnoreCase)))
                {
                    res.ModType = Messages.myc();
                }
                else
                {
                    res.ModType = Messages.nwm();
                }

                res.HasEscrowProtection = hasEscrow;
                if (hasEscrow)
                {
                    res.EscrowWarningMessage = Messages.nwn();
                    _logger.LogWarning(Messages.nwo() + res.EscrowWarningMessage);
                }

                // --- Генерация контента для предварительного просмотра в UI ---
                statusCallback?.Invoke(Messages.nwp());

                // The previews use res.DlcName. BuildStoryDlcAsync rebuilds both files with its
                // final, filtered name.
                res.Setup2XmlPreview = BuildSetup2Xml(res.DlcName);
                res.ContentXmlPreview = BuildContentXml(res, null);

                _logger.LogSuccess($"{Messages.nwq()}{res.ModelsCount}{Messages.nwr()}{res.VehicleModsCount}{Messages.nws()}{res.TexturesCount}{Messages.nwt()}{res.MetasCount}{Messages.nwu()}");

                return res;
            });
        }

        /// <summary>
        /// A custom name is trimmed and lowercased, then filtered like the fallback spawn name. If
        /// nothing is left, the fixed default applies. Any existing content archive in the target
        /// folder is deleted first.
        /// </summary>
        public async Task<string> BuildStoryDlcAsync(FiveMToStoryResult sourceFiles, string outputDir, string? customDlcName = null, Action<string>? statusCallback = null)
        {
            return await Task.Run(() =>
            {
                string dlcName = string.IsNullOrWhiteSpace(customDlcName) ? sourceFiles.DlcName : customDlcName.Trim().ToLowerInvariant();
                dlcName = Regex.Replace(dlcName, Messages.nvf(), Messages.mvr()).Trim('_');
                if (string.IsNullOrEmpty(dlcName)) dlcName = Messages.nwc();

                string dlcDir = Path.Combine(outputDir, dlcName);
                Directory.CreateDirectory(dlcDir);

                string finalContentRpfPath = Path.Combine(dlcDir, Messages.ktu());
                if (File.Exists(finalContentRpfPath)) File.Delete(finalContentRpfPath);

                statusCallback?.Invoke(Messages.nwv() + dlcName + Messages.lyb());
                _logger.LogInfo(Messages.nww() + finalContentRpfPath);

                // Создаем временную папку для паковки RPF
                string tempPackDir = Path.Combine(sourceFiles.TempWorkingDir, Messages.nwx());
                // The pack folder sits inside TempWorkingDir and is removed in the finally block
                // whether packing succeeds or fails.
                Directory.CreateDirectory(tempPackDir);

                try
                {
                    bool isVehicleOverride = sourceFiles.ModType == Messages.kqo();
                    bool hasVehicleModFiles = isVehicleOverride && sourceFiles.VehicleModFiles.Count > 0;

                    // This type-to-name chain is repeated twice in BuildContentXml. All three must
                    // map each type to the same name, or the manifest will point at an archive
                    // that was never packed.
                    string baseRpfName = sourceFiles.ModType == Messages.kqo() ? Messages.lwi()
                        : sourceFiles.ModType == Messages.mya() ? Messages.myd()
                        : sourceFiles.ModType == Messages.myb() ? Messages.mye()
                        : sourceFiles.ModType == Messages.myc() ? Messages.myf()
                        : Messages.myg();

                    statusCallback?.Invoke(Messages.nwy() + baseRpfName + Messages.kvn());
                    string baseRpfPath = Path.Combine(tempPackDir, baseRpfName);
                    // Stale output is removed before CreateNew writes to the same path.
                    if (File.Exists(baseRpfPath)) File.Delete(baseRpfPath);

                    var baseRpfFile = RpfFile.CreateNew(tempPackDir, baseRpfName, RpfEncryption.OPEN);

                    // For the vehicle type, the base archive takes only non-mod files because the
                    // mod parts get their own archive. If there are no base files, it falls back
                    // to all of StreamFiles, mod parts included.
                    var baseToPack = (isVehicleOverride && sourceFiles.VehicleBaseFiles.Count > 0)
                        ? sourceFiles.VehicleBaseFiles
                        : sourceFiles.StreamFiles;

                    foreach (var sf in baseToPack)
                    {
                        // Source files that no longer exist are skipped without a message.
                        if (File.Exists(sf.SourceFilePath))
                        {
                            string fileName = Path.GetFileName(sf.SourceFilePath);
                            byte[] bytes = File.ReadAllBytes(sf.SourceFilePath);
                            bytes = RpfResourceHelpers.WrapAsResource(fileName, bytes);
                            RpfFile.CreateFile(baseRpfFile.Root, fileName, bytes, true);
                        }
                    }

                    // This is read only after every file has been added, because the bytes are
                    // nested inside the content archive below.
                    byte[] dlcRpfBinaryData = File.ReadAllBytes(baseRpfPath);

                    // ВТОРИЧНЫЙ ДОПОЛНИТЕЛЬНЫЙ RPF ДЛЯ РЕДАКТИРУЕМОГО ТРАНСПОРТА
                    string vehicleRpfName = (!string.IsNullOrWhiteSpace(sourceFiles.SpawnName) ? sourceFiles.SpawnName : dlcName) + Messages.mxl();
                    byte[] vehicleRpfBinaryData = null;

                    if (hasVehicleModFiles)
                    {
                        statusCallback?.Invoke($"{Messages.nwz()}{sourceFiles.VehicleModFiles.Count}{Messages.nxa()}{vehicleRpfName}{Messages.kvn()}");

                        string vehicleRpfPath = Path.Combine(tempPackDir, vehicleRpfName);
                        if (File.Exists(vehicleRpfPath)) File.Delete(vehicleRpfPath);

                        var vehicleRpfFile = RpfFile.CreateNew(tempPackDir, vehicleRpfName, RpfEncryption.OPEN);
                        foreach (var vf in sourceFiles.VehicleModFiles)
                        {
                            if (File.Exists(vf.SourceFilePath))
                            {
                                string fileName = Path.GetFileName(vf.SourceFilePath);
                                byte[] bytes = File.ReadAllBytes(vf.SourceFilePath);
                                bytes = RpfResourceHelpers.WrapAsResource(fileName, bytes);
                                RpfFile.CreateFile(vehicleRpfFile.Root, fileName, bytes, true);
                            }
                        }
                        vehicleRpfBinaryData = File.ReadAllBytes(vehicleRpfPath);
                        _logger.LogInfo($"{Messages.nxb()}{vehicleRpfName}{Messages.nxc()}{sourceFiles.VehicleModFiles.Count}{Messages.nxd()}");
                    }

                    statusCallback?.Invoke(Messages.nxe());
                    var contentRpfFile = RpfFile.CreateNew(dlcDir, Messages.ktu(), RpfEncryption.OPEN);

                    string setup2Xml = BuildSetup2Xml(dlcName);
                    RpfFile.CreateFile(contentRpfFile.Root, Messages.nes(), Encoding.UTF8.GetBytes(setup2Xml), true);
                    string contentXml = BuildContentXml(sourceFiles, dlcName);
                    RpfFile.CreateFile(contentRpfFile.Root, Messages.lws(), Encoding.UTF8.GetBytes(contentXml), true);

                    statusCallback?.Invoke(Messages.nxf());
                    // Data files go two folders deep. The vehicle-only subfolders below are
                    // created under this same folder.
                    var appDataDir = RpfFile.CreateDirectory(RpfFile.CreateDirectory(contentRpfFile.Root, Messages.lwp()), Messages.lwq());

                    RpfDirectoryEntry ydrDir = null;
                    RpfDirectoryEntry ydrLobbyDir = null;
                    if (isVehicleOverride)
                    {
                        ydrDir = RpfFile.CreateDirectory(RpfFile.CreateDirectory(appDataDir, Messages.nxg()), Messages.nxh());
                        ydrLobbyDir = RpfFile.CreateDirectory(appDataDir, Messages.nxi());
                    }

                    bool foundMeta = false;
                    foreach (var df in sourceFiles.DataFiles)
                    {
                        if (File.Exists(df.SourceFilePath))
                        {
                            string fileName = Path.GetFileName(df.SourceFilePath);
                            string lowerFileName = fileName.ToLowerInvariant();
                            // This mirrors hasMeta in BuildContentXml. When it stays false for the
                            // vehicle type, a default file is generated here and the manifest adds
                            // a matching entry.
                            if (lowerFileName == Messages.mrs()) foundMeta = true;

                            byte[] bytes = File.ReadAllBytes(df.SourceFilePath);

                            // These two files are routed to subfolders only for the vehicle type.
                            // The paths must match the filename tags built in BuildContentXml.
                            if (isVehicleOverride && lowerFileName == Messages.mrr() && ydrDir != null)
                                RpfFile.CreateFile(ydrDir, fileName, bytes, true);
                            else if (isVehicleOverride && lowerFileName == Messages.mru() && ydrLobbyDir != null)
                                RpfFile.CreateFile(ydrLobbyDir, fileName, bytes, true);
                            else
                                RpfFile.CreateFile(appDataDir, fileName, bytes, true);
                        }
                    }

                    if (isVehicleOverride && !foundMeta && !string.IsNullOrEmpty(sourceFiles.SpawnName))
                    {
                        byte[] vehiclesMetaData = Encoding.UTF8.GetBytes(GetDefaultRawVehiclesMeta(sourceFiles.SpawnName));
                        RpfFile.CreateFile(appDataDir, Messages.mrs(), vehiclesMetaData, true);
                        _logger.LogInfo(Messages.nxj() + sourceFiles.SpawnName + Messages.kni());
                    }

                    var commonDir = RpfFile.CreateDirectory(contentRpfFile.Root, Messages.kpn());

                    if (isVehicleOverride)
                    {
                        statusCallback?.Invoke(Messages.nxk());
                        var lobbyDir = RpfFile.CreateDirectory(RpfFile.CreateDirectory(commonDir, Messages.nxg()), Messages.nxh());

                        // For the vehicle type, baseRpfName equals this fixed name, so the stored
                        // name matches the manifest entry.
                        RpfFile.CreateFile(RpfFile.CreateDirectory(lobbyDir, Messages.lxu()), Messages.lwi(), dlcRpfBinaryData, true);

                        // This is non-null only when hasVehicleModFiles was true, matching the
                        // second archive entry the manifest adds when VehicleModFiles is not
                        // empty.
                        if (vehicleRpfBinaryData != null)
                        {
                            statusCallback?.Invoke(Messages.nxl() + vehicleRpfName + Messages.nxm());
                            RpfFile.CreateFile(RpfFile.CreateDirectory(lobbyDir, Messages.nxn()), vehicleRpfName, vehicleRpfBinaryData, true);
                        }
                    }
                    else
                    {
                        statusCallback?.Invoke(Messages.nxo() + baseRpfName + Messages.nxm());
                        RpfFile.CreateFile(commonDir, baseRpfName, dlcRpfBinaryData, true);
                    }

                    sourceFiles.ExportedDlcRpfPath = finalContentRpfPath;
                    _logger.LogSuccess(Messages.nxp() + finalContentRpfPath);

                    return finalContentRpfPath;
                }
                finally
                {
                    // Delete errors are swallowed so a locked temp file cannot hide the result or
                    // the original exception.
                    try { Directory.Delete(tempPackDir, true); } catch {}
                }
            });
        }

        /// <summary>
        /// This deletes the whole working folder, extracted sources included. Any failure,
        /// including a null result, is swallowed.
        /// </summary>
        public void DisposeStoryResult(FiveMToStoryResult result)
        {
            try
            {
                if (!string.IsNullOrEmpty(result.TempWorkingDir) && Directory.Exists(result.TempWorkingDir))
                {
                    Directory.Delete(result.TempWorkingDir, true);
                }
            }
            catch { }
        }

        // === ХЕЛПЕРЫ ===

        private bool IsVehicleModFile(string filename, string decryptedSpawnName)
        {
            // Only the two extensions checked below can count as mod parts. The key is never null
            // here, because the caller always ends with a non-empty spawn name.
            string fileNameNoExt = Path.GetFileNameWithoutExtension(filename).ToLowerInvariant();
            string ext = Path.GetExtension(filename).ToLowerInvariant();
            string key = decryptedSpawnName.ToLowerInvariant();

            if (ext != Messages.kuc() && ext != Messages.kue()) return false;

            // The key alone, or the key plus the mvp or mvq suffix, is a base part and never a mod
            // part.
            bool isOriginal = fileNameNoExt == key ||
                              fileNameNoExt == key + Messages.mvp() ||
                              fileNameNoExt == key + Messages.mvq();

            if (isOriginal) return false;

            if (fileNameNoExt.StartsWith(key + Messages.mvr()) && fileNameNoExt != key + Messages.mvp()) return true;

            string[] suffixes = new string[] { Messages.mvs(), Messages.mvt(), Messages.mvu(), Messages.mvv(), Messages.mvw(), Messages.mvx(), Messages.mvy(), Messages.mvz(), Messages.mwa(), Messages.mwb(), Messages.mwc(), Messages.mwd(), Messages.mwe(), Messages.mwf(), Messages.mwg(), Messages.mwh(), Messages.mwi(), Messages.mwj() };
            if (suffixes.Any(suff => fileNameNoExt.Contains(suff))) return true;

            // For the kuc extension, any remaining name that differs from the key is treated as a
            // mod part. For example, with key "abc", "xyz" counts. Files with the kue extension
            // need a prefix or suffix match instead.
            if (ext == Messages.kuc() && fileNameNoExt != key && fileNameNoExt != key + Messages.mvp()) return true;

            return false;
        }

        /// <summary>
        /// dlcName is inserted as is, three times, with no XML escaping.
        /// </summary>
        private string BuildSetup2Xml(string dlcName)
        {
            var sb2x = new StringBuilder();
            sb2x.AppendLine(Messages.mqu());
            sb2x.AppendLine(Messages.mwk());
            sb2x.AppendLine($"{Messages.mwl()}{dlcName}{Messages.mwm()}");
            sb2x.AppendLine(Messages.mwn());
            sb2x.AppendLine(Messages.mwo());
            sb2x.AppendLine($"{Messages.mwp()}{dlcName}{Messages.mwq()}");
            sb2x.AppendLine(Messages.mwr());
            sb2x.AppendLine(Messages.mws());
            sb2x.AppendLine(Messages.mwt());
            sb2x.AppendLine(Messages.mwu());
            sb2x.AppendLine(Messages.mwv());
            sb2x.AppendLine($"{Messages.mww()}{dlcName}{Messages.mwx()}");
            sb2x.AppendLine(Messages.mwy());
            sb2x.AppendLine(Messages.mwz());
            sb2x.AppendLine(Messages.mxa());
            sb2x.AppendLine(Messages.mxb());
            sb2x.AppendLine(Messages.mxc());
            sb2x.AppendLine(Messages.mxd());
            sb2x.AppendLine(Messages.mxe());
            sb2x.AppendLine(Messages.mxf());
            sb2x.AppendLine(Messages.mxg());
            sb2x.AppendLine(Messages.mxh());
            sb2x.AppendLine(Messages.mxi());
            sb2x.AppendLine(Messages.mxj());
            sb2x.AppendLine(Messages.mxk());
            return sb2x.ToString();
        }

        /// <summary>
        /// A null override uses res.DlcName, as for the preview. The build passes its filtered
        /// final name.
        /// </summary>
        private string BuildContentXml(FiveMToStoryResult res, string? overrideDlcName = null)
        {
            string dlcName = overrideDlcName ?? res.DlcName;
            bool isVehicleOverride = res.ModType == Messages.kqo();
            // This must match vehicleRpfName in BuildStoryDlcAsync.
            string vehicleBaseName = (!string.IsNullOrWhiteSpace(res.SpawnName) ? res.SpawnName : dlcName) + Messages.mxl();

            var sbContent = new StringBuilder();
            sbContent.AppendLine(Messages.mxm());
            sbContent.AppendLine(Messages.mxn());
            sbContent.AppendLine(Messages.mxo());
            sbContent.AppendLine(Messages.mxp());
            sbContent.AppendLine(Messages.mxq());

            // For the vehicle type, the manifest lists one archive, or two when mod parts exist,
            // matching what BuildStoryDlcAsync packs.
            if (isVehicleOverride)
            {
                sbContent.AppendLine(Messages.mwt());
                sbContent.AppendLine($"{Messages.mxr()}{dlcName}{Messages.mxs()}");
                sbContent.AppendLine(Messages.mxt());
                sbContent.AppendLine(Messages.mxu());
                sbContent.AppendLine(Messages.mxv());
                sbContent.AppendLine(Messages.mxw());
                sbContent.AppendLine(Messages.mxx());
                sbContent.AppendLine(Messages.mwz());
                if (res.VehicleModFiles.Count > 0)
                {
                    sbContent.AppendLine(Messages.mwt());
                    sbContent.AppendLine($"{Messages.mxr()}{dlcName}{Messages.mxy()}{vehicleBaseName}{Messages.mxz()}");
                    sbContent.AppendLine(Messages.mxt());
                    sbContent.AppendLine(Messages.mxu());
                    sbContent.AppendLine(Messages.mxv());
                    sbContent.AppendLine(Messages.mxw());
                    sbContent.AppendLine(Messages.mxx());
                    sbContent.AppendLine(Messages.mwz());
                }
            }
            else
            {
                string dataTypeStr = res.ModType == Messages.mya() ? Messages.myd()
                    : res.ModType == Messages.myb() ? Messages.mye()
                    : res.ModType == Messages.myc() ? Messages.myf()
                    : Messages.myg();

                sbContent.AppendLine(Messages.mwt());
                sbContent.AppendLine($"{Messages.mxr()}{dlcName}{Messages.myh()}{dataTypeStr}{Messages.mxz()}");
                sbContent.AppendLine(Messages.mxt());
                sbContent.AppendLine(Messages.mxu());
                sbContent.AppendLine(Messages.mxv());
                sbContent.AppendLine(Messages.mxw());
                sbContent.AppendLine(Messages.mxx());
                sbContent.AppendLine(Messages.mwz());
            }

            bool hasMeta = false;
            foreach (var df in res.DataFiles)
            {
                // The file name comes from RelativePath, which holds a prefix plus the bare name,
                // so the tag matches the flat file layout in the archive.
                string fileName = Path.GetFileName(df.RelativePath);
                string lowerFileName = fileName.ToLowerInvariant();
                if (lowerFileName == Messages.mrs()) hasMeta = true;

                string type = GetGameFileType(lowerFileName);

                string filenameTag;
                // The two vehicle-only routes must match the subfolders used in
                // BuildStoryDlcAsync.
                if (isVehicleOverride && lowerFileName == Messages.mrr())
                    filenameTag = Messages.myi() + dlcName + Messages.myj();
                else if (isVehicleOverride && lowerFileName == Messages.mru())
                    filenameTag = Messages.myi() + dlcName + Messages.myk();
                else
                    filenameTag = Messages.myi() + dlcName + Messages.myl() + fileName;

                sbContent.AppendLine(Messages.mwt());
                sbContent.AppendLine($"{Messages.mym()}{filenameTag}{Messages.mxz()}");
                sbContent.AppendLine($"{Messages.myn()}{type}{Messages.myo()}");
                sbContent.AppendLine(Messages.mwz());
            }

            // Here hasMeta looks at DataFiles without checking whether each file exists on disk.
            if (isVehicleOverride && !hasMeta)
            {
                sbContent.AppendLine(Messages.mwt());
                sbContent.AppendLine($"{Messages.mxr()}{dlcName}{Messages.myp()}");
                sbContent.AppendLine(Messages.myq());
                sbContent.AppendLine(Messages.mwz());
            }

            sbContent.AppendLine(Messages.myr());
            sbContent.AppendLine(Messages.mys());
            sbContent.AppendLine(Messages.mwt());
            sbContent.AppendLine($"{Messages.myt()}{dlcName}{Messages.myu()}");
            sbContent.AppendLine(Messages.myv());

            // The enabled list must name the same archives as the data file entries above.
            if (isVehicleOverride)
            {
                sbContent.AppendLine($"{Messages.myw()}{dlcName}{Messages.myx()}");
                if (res.VehicleModFiles.Count > 0)
                {
                    sbContent.AppendLine($"{Messages.myw()}{dlcName}{Messages.mxy()}{vehicleBaseName}{Messages.mqy()}");
                }
            }
            else
            {
                string enabledRpfName = res.ModType == Messages.mya() ? Messages.myd()
                    : res.ModType == Messages.myb() ? Messages.mye()
                    : res.ModType == Messages.myc() ? Messages.myf()
                    : Messages.myg();

                sbContent.AppendLine($"{Messages.myw()}{dlcName}{Messages.myh()}{enabledRpfName}{Messages.mqy()}");
            }

            sbContent.AppendLine(Messages.myy());
            sbContent.AppendLine(Messages.mwz());
            sbContent.AppendLine(Messages.myz());
            sbContent.AppendLine(Messages.mza());

            return sbContent.ToString();
        }

        /// <summary>
        /// Exact names are checked before the kuk ending, so a listed name ending in kuk keeps its
        /// own type. Unlisted names get the last type.
        /// </summary>
        private string GetGameFileType(string lowerFileName)
        {
            if (lowerFileName == Messages.mrr()) return Messages.mzb();
            if (lowerFileName == Messages.mrq()) return Messages.mzc();
            if (lowerFileName == Messages.mrt()) return Messages.mzd();
            if (lowerFileName == Messages.mrs()) return Messages.mze();
            if (lowerFileName == Messages.mru()) return Messages.mzf();
            if (lowerFileName == Messages.mzg()) return Messages.mzh();
            if (lowerFileName == Messages.lwr()) return Messages.mzi();
            if (lowerFileName == Messages.mrv() || lowerFileName == Messages.mrw()) return Messages.mzj();
            if (lowerFileName == Messages.mrx()) return Messages.mzk();
            if (lowerFileName == Messages.mry()) return Messages.mzl();
            if (lowerFileName.EndsWith(Messages.kuk())) return Messages.mzm();
            return Messages.mzn();
        }

        private string GetDefaultRawVehiclesMeta(string spawnName)
        {
            return Messages.mzo() + spawnName + Messages.mzp();
        }

        /// <summary>
        /// Names accepted here become data files, and their type comes from GetGameFileType. Keep
        /// both lists in step.
        /// </summary>
        private bool IsGameFile(string lowerFileName)
        {
            return lowerFileName.EndsWith(Messages.mrp()) ||
                   lowerFileName.EndsWith(Messages.kuk()) ||
                   lowerFileName == Messages.mrq() ||
                   lowerFileName == Messages.mrr() ||
                   lowerFileName == Messages.mrs() ||
                   lowerFileName == Messages.mrt() ||
                   lowerFileName == Messages.mru() ||
                   lowerFileName == Messages.mrv() ||
                   lowerFileName == Messages.mrw() ||
                   lowerFileName == Messages.lwr();
        }

        private bool IsStreamFile(string ext)
        {
            return ext == Messages.kuc() || ext == Messages.msb() || ext == Messages.kue() || ext == Messages.kuf() || ext == Messages.kug() || ext == Messages.kuh() || ext == Messages.mrz() || ext == Messages.msc() || ext == Messages.msa() || ext == Messages.mzq() || ext == Messages.msd() || ext == Messages.mse() || ext == Messages.kuk() || ext == Messages.kuj();
        }

        /// <summary>
        /// Copies recursively and overwrites existing files, keeping the subfolder layout.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            }
            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                CopyDirectory(subDir, Path.Combine(destDir, Path.GetFileName(subDir)));
            }
        }
    }
}
