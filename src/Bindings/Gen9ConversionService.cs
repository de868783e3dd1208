using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;
using CodeWalker.GameFiles;
using CodeWalker.Core.Utils;

namespace Bindings
{
    /// <summary>
    /// Service for handling Gen9 (Enhanced Edition) to Legacy format conversions.
    /// This enables seamless use of Enhanced-optimized mods on Legacy GTA V installations.
    /// </summary>
    public class Gen9ConversionService : IGen9ConversionService
    {
        private readonly ILogger _loggingService;
        
        // Static lock and one-time initialization guard for shader conversion data.
        private static readonly object _conversionLock = new object();
        private static bool _conversionDataLoaded = false;
        
        public Gen9ConversionService(ILogger loggingService)
        {
            _loggingService = loggingService;
        }
        
        /// <summary>
        /// Ensures Gen9-to-Legacy conversion data is loaded.
        /// Loaded once per process.
        /// </summary>
        private void EnsureConversionDataLoaded(string gameDirectory = null)
        {
            // Double-checked locking: the fast path (already loaded) only reads the flag.
            if (_conversionDataLoaded)
            {
                return;
            }

            lock (_conversionLock)
            {
                if (_conversionDataLoaded)
                {
                    return;
                }

                try
                {
                    GameFileCache.EnsureShadersGen9ConversionData();
                    _conversionDataLoaded = true;
                    // A null data set after a successful load is logged as 0 paths.
                    _loggingService.LogInfo($"[Gen9 Converter] Loaded {GameFileCache.ShadersGen9ConversionData?.Count ?? 0} shader conversion paths");
                }
                catch (Exception ex)
                {
                    // The failure is only logged. Callers go on and convert without the shader
                    // data.
                    _loggingService.LogWarning($"[Gen9 Converter] Could not load conversion data: {ex.Message}");
                }
            }
        }
        
        /// <summary>
        /// Detects if a directory contains Gen9 Enhanced Edition content.
        /// </summary>
        public bool IsGen9Folder(string directoryPath)
        {
            // Null, blank or missing directories are never reported. The last two checks match the
            // path text itself, so any existing directory whose path contains either word counts.
            if (string.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath))
                return false;
            
            // Check for Gen9-specific markers
            return File.Exists(Path.Combine(directoryPath, "GTA5_Enhanced.exe")) ||
                   File.Exists(Path.Combine(directoryPath, "GTA5Enhanced.exe")) ||
                   File.Exists(Path.Combine(directoryPath, "content.rpf")) ||
                   File.Exists(Path.Combine(directoryPath, "update.rpf")) ||
                   directoryPath.Contains("Enhanced", StringComparison.OrdinalIgnoreCase) ||
                   directoryPath.Contains("RedM", StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Checks if a game installation is Gen9 (Enhanced Edition).
        /// </summary>
        public bool IsGen9Install(GameInstallInfo installInfo)
        {
            if (installInfo == null)
                return false;
                
            return installInfo.IsEnhanced;
        }
        
        /// <summary>
        /// Checks if a file extension/content indicates a Gen9 archive that might cause issues.
        /// </summary>
        public bool NeedsGen9Conversion(string fileName, byte[] data)
        {
            // The header reads need 8 bytes, but anything shorter than 16 is rejected outright.
            if (data == null || data.Length < 16)
                return false;
            
            // The extension is lower-cased, so ".YFF" and ".yff" match the same case.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            
            // Header signature check, then the version field.
            uint sig = BitConverter.ToUInt32(data, 0);
            if (sig != RpfResourceHelpers.ResourceMagic)
                return false;
                
            int version = BitConverter.ToInt32(data, 4);
            
            // True means the version differs from the one expected for that extension. Unlisted
            // extensions are never flagged.
            return extension switch
            {
                ".gxt2" => version != 5,
                ".yff" or ".yma" => version != 159,
                ".ynf" => version != 171,
                ".yvr" => version != 71,
                _ => false
            };
        }
        
        /// <summary>
        /// Converts Gen9 data to Legacy format.
        /// </summary>
        public byte[] ConvertToLegacy(byte[] data, string filePath, string outputPath = "", Action<string> log = null)
        {
            if (data == null || data.Length == 0)
                return null;
            
            EnsureConversionDataLoaded();
            
            // The path is lower-cased and given an "x64/" prefix when it lacks one, e.g.
            // "Props/A.ydr" becomes "x64/props/a.ydr". The prefix check runs before lower-casing.
            string fileName = filePath.StartsWith("x64/") ? filePath.ToLowerInvariant() : "x64/" + filePath.ToLowerInvariant();
            // This name is used only for logging and as the name passed to the converter.
            string name = string.IsNullOrEmpty(outputPath) ? fileName : outputPath;
            
            // RpfManager.IsGen9 is process-wide static state. It is saved here and restored in
            // finally, even when conversion throws.
            bool prevGen9 = RpfManager.IsGen9;
            RpfManager.IsGen9 = true; // Force Gen9 mode to read source data correctly

            try
            {
                bool wasGen9;
                var converted = CodeWalker.Core.Utils.Gen9Converter.TryConvert(data, fileName, (msg) => log?.Invoke(msg), name, false, out wasGen9);
                if (wasGen9 && converted != null)
                {
                    log?.Invoke($"[Gen9 Converter] Success: {name} ({converted.Length} bytes)");
                    return converted;
                }
                // Null means "leave the original bytes as they are". It covers both non-Gen9 input
                // and a failed conversion.
                return null;
            }
            catch (Exception ex)
            {
                log?.Invoke($"[Gen9 Converter] Failed to convert {name}: {ex.Message}");
                _loggingService.LogWarning($"[Gen9 Converter] Failed to convert {name}: {ex.Message}");
                return null;
            }
            finally
            {
                RpfManager.IsGen9 = prevGen9; // Restore original state
            }
        }

        /// <summary>
        /// Batch converts a folder of files using the native Gen9Converter.
        /// </summary>
        public async Task<bool> ConvertFolderToLegacyAsync(string inputFolder, string outputFolder, bool overwriteExisting = true, Action<string> log = null, Action<float> progress = null)
        {
            EnsureConversionDataLoaded();

            // Run on background thread so UI stays responsive
            return await Task.Run(() =>
            {
                // Task.Run unwraps the inner Task<bool>, so the caller awaits this source. The
                // task finishes only when one of the callbacks below fires.
                var completion = new TaskCompletionSource<bool>();
                var converter = new CodeWalker.Core.Utils.Gen9Converter
                {
                    InputFolder = inputFolder,
                    OutputFolder = outputFolder,
                    ProcessSubfolders = true,
                    OverwriteExisting = overwriteExisting,
                    CopyUnconverted = true,
                    LogAction = msg => log?.Invoke(msg),
                    ProgressAction = p => progress?.Invoke(p),
                    StartStopAction = started =>
                    {
                        // The converter reports a stop (started == false) when it finishes, which
                        // resolves the result as success.
                        if (!started)
                            completion.TrySetResult(true);
                    },
                    ErrorAction = err =>
                    {
                        log?.Invoke($"[Gen9 Converter Error] {err}");
                        // TrySetResult lets only the first outcome count. An error after the stop
                        // callback, or a stop after an error, does not change the result.
                        completion.TrySetResult(false);
                    }
                };
                converter.Convert();
                return completion.Task;
            });
        }

        /// <summary>
        /// Directly converts a Gen9 RPF archive (on disk) to a Legacy format incrementally in place.
        /// This method recursively scans nested RPFs and modifies them so they no longer require Gen9.
        /// </summary>
        public async Task<bool> ConvertRpfToLegacyAsync(string rpfPath, Action<string> log = null, Action<float> progress = null)
        {
            if (!File.Exists(rpfPath))
            {
                log?.Invoke($"[Gen9 RPF Converter] RPF file not found: {rpfPath}");
                return false;
            }

            EnsureConversionDataLoaded();

            // Run conversion on background thread
            return await Task.Run(() =>
            {
                bool prevGen9 = RpfManager.IsGen9;
                RpfManager.IsGen9 = true; // Gen9 scanning mode
                
                try
                {
                    var fileName = Path.GetFileName(rpfPath);
                    log?.Invoke($"[Gen9 RPF Converter] Scanning structure of {fileName}...");

                    var rpfFile = new RpfFile(rpfPath, fileName);
                    rpfFile.ScanStructure(msg => log?.Invoke(msg), msg => log?.Invoke($"[Gen9 Converter] {msg}"));

                    if (rpfFile.AllEntries == null || rpfFile.AllEntries.Count == 0)
                    {
                        log?.Invoke($"[Gen9 RPF Converter] No entries found in {fileName}. Already converted or empty.");
                        // An archive with no entries counts as success. The finally block still
                        // restores IsGen9.
                        return true;
                    }

                    // Recursively traverse and flatten nested RPF children
                    var allRpfs = new System.Collections.Generic.List<RpfFile>();
                    var stack = new System.Collections.Generic.Stack<RpfFile>();
                    stack.Push(rpfFile);
                    // Depth-first walk. A node is added only after being popped, so every child is
                    // added after its parent.
                    while (stack.Count > 0)
                    {
                        var node = stack.Pop();
                        if (node == null) continue;
                        if (node.Children != null)
                        {
                            foreach (var child in node.Children)
                            {
                                stack.Push(child);
                            }
                        }
                        allRpfs.Add(node);
                    }
                    // After the reversal every nested RPF comes before the archive that contains
                    // it. The modified-parent marking below relies on this order.
                    allRpfs.Reverse(); // Process deeper nested RPFs first.

                    var modifiedRpfs = new System.Collections.Generic.HashSet<RpfFile>();
                    int totalConverted = 0;

                    float totalProcessed = 0f;
                    // Progress is reported before each archive is processed. With 4 archives it
                    // goes 0.25, 0.5, 0.75, 1.0, reaching 1.0 as the last one starts. Max(1, …)
                    // guards the division.
                    float totalCount = Math.Max(1, allRpfs.Count);

                    foreach (var r in allRpfs)
                    {
                        totalProcessed += 1f;
                        progress?.Invoke(totalProcessed / totalCount);

                        if (r == null || r.AllEntries == null) continue;

                        // A child processed earlier may already have marked this archive. It is
                        // then defragmented even if none of its own entries convert.
                        bool wasModified = modifiedRpfs.Contains(r);

                        // Sort entries by file offset
                        var resources = r.AllEntries.OfType<RpfResourceFileEntry>().ToList();
                        // ToList takes a snapshot, so writing entries back with CreateFile does
                        // not disturb this loop.
                        resources.Sort((a, b) => a.FileOffset.CompareTo(b.FileOffset));

                        foreach (var entry in resources)
                        {
                            if (!Gen9Converter.RequiresConversion(entry))
                                continue;

                            string ext = Path.GetExtension(entry.NameLower);
                            var parent = entry.Parent;
                            string entName = entry.Name;

                            // Extract and decompress
                            byte[] data = r.ExtractFile(entry);
                            
                            // Extracted data is raw, we must compress it and add the resource header so it can be written and read correctly!
                            data = ResourceBuilder.Compress(data);
                            // After these two steps the bytes have the same shape TryConvert
                            // receives from ConvertToLegacy.
                            data = ResourceBuilder.AddResourceHeader(entry, data);

                            // Convert
                            byte[] converted = Gen9Converter.TryConvert(data, ext, msg => log?.Invoke(msg), entry.Path, false, out bool wasConv);

                            if (wasConv && converted != null)
                            {
                                // Write via CreateFile (update in place) so the RPF index stays valid.
                                RpfFile.CreateFile(parent, entName, converted, true);
                                // The archive is marked for defragmenting only when at least one
                                // entry was actually written back.
                                wasModified = true;
                                totalConverted++;
                                log?.Invoke($"[Gen9 RPF Converter] ✓ Successfully converted & injected {entry.Path}");
                            }
                            else
                            {
                                log?.Invoke($"[Gen9 RPF Converter] . Skipped converting {entry.Path}");
                            }
                        }

                        // Compact/defragment each modified RPF so that next update starts on safe ground, 
                        // eliminating any unused gaps left from the conversion size differences.
                        if (wasModified)
                        {
                            log?.Invoke($"[Gen9 RPF Converter] Defragmenting {r.Name}...");
                            // This runs once per archive, after all its entries are written.
                            // Because children come first, each child is compacted before its
                            // parent is processed.
                            RpfFile.Defragment(r, null, false);
                            if (r.Parent != null)
                            {
                                // The root has no parent, so marking stops there.
                                modifiedRpfs.Add(r.Parent); // Mark parent as modified so the nested RPF is properly reinjected
                            }
                        }
                    }

                    log?.Invoke($"[Gen9 RPF Converter] ✓ {fileName} conversion finished ({totalConverted} files converted)");
                    return true;
                }
                catch (Exception ex)
                {
                    log?.Invoke($"[Gen9 RPF Converter] Failed on {rpfPath}: {ex.Message}");
                    // Any exception aborts the whole archive and returns false. Entries already
                    // written before the failure stay written.
                    _loggingService.LogError($"[Gen9 RPF Converter] ConvertGen9RpfInPlace failed: {ex.Message}", ex);
                    return false;
                }
                finally
                {
                    RpfManager.IsGen9 = prevGen9;
                }
            });
        }
    }
}
