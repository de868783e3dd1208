/*
 * Backs up game files into a "nexus_backups" folder under the game directory and copies them back
 * on request. Each backup goes into a subfolder named by the local time to the second, mirroring
 * the file's relative path. The returned BackupEntry holds paths relative to the game directory,
 * which RestoreBackupAsync joins back onto it. Size and delete act on the whole backup folder at
 * once. Each method logs its failures and returns null, false or 0 instead of throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using App.Notifications;
using GTA5ModInstaller.Models;

namespace Bindings
{
    public class BackupManager : IBackupStore
    {
        private readonly ILogger _logger;

        public BackupManager(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns null when the source file does not exist or any step throws. Two backups of the
        /// same relative path within one second share a folder, and the later copy overwrites the
        /// earlier one.
        /// </summary>
        public async Task<BackupEntry?> CreateBackupAsync(string gameDir, string relativePath)
        {
            try 
            {
                return await Task.Run(() => 
                {
                    var sourceFile = Path.Combine(gameDir, relativePath);
                    if (!File.Exists(sourceFile)) return null;

                    var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    var backupRoot = Path.Combine(gameDir, "nexus_backups");
                    var backupDestDir = Path.Combine(backupRoot, timestamp);

                    if (!Directory.Exists(backupDestDir)) Directory.CreateDirectory(backupDestDir);

                    // The path is kept relative to gameDir so the entry can be resolved against it
                    // on restore; e.g. "x64\a.rpf" becomes "nexus_backups\<timestamp>\x64\a.rpf".
                    var relPathBackup = Path.Combine("nexus_backups", timestamp, relativePath);
                    var backupDestPath = Path.Combine(gameDir, relPathBackup);
                    var backupParent = Path.GetDirectoryName(backupDestPath);
                    // A nested relative path needs its subfolders under the timestamp folder, or
                    // File.Copy would fail with a missing-directory error.
                    if (!string.IsNullOrEmpty(backupParent) && !Directory.Exists(backupParent)) Directory.CreateDirectory(backupParent);

                    File.Copy(sourceFile, backupDestPath, true);
                    
                    _logger.LogInfo($"Backup created: {relativePath} -> {relPathBackup}");

                    return new BackupEntry
                    {
                        OriginalPath = relativePath,
                        BackupPath = relPathBackup
                    };
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the Task.Run lambda surface at the await and are caught
                // here.
                _logger.LogError($"Backup failed for {relativePath}: {ex.Message}", ex);
                return null;
            }
        }
        
        /// <summary>
        /// Overwrites whatever is at the original path. Returns false when the backup file is gone,
        /// e.g. after DeleteBackupAsync, or when the copy throws.
        /// </summary>
        public async Task<bool> RestoreBackupAsync(string gameDir, BackupEntry entry)
        {
             try
             {
                 return await Task.Run(() => 
                 {
                    var source = Path.Combine(gameDir, entry.BackupPath);
                    var dest = Path.Combine(gameDir, entry.OriginalPath);
                    
                    if (File.Exists(source))
                    {
                        var destDir = Path.GetDirectoryName(dest);
                        // The original folder may have been removed since the backup, so it is
                        // recreated before copying.
                        if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir)) Directory.CreateDirectory(destDir);
                        
                        File.Copy(source, dest, true);
                        _logger.LogSuccess($"Restored: {entry.OriginalPath}");
                        return true;
                    }
                    return false;
                 });
             }
             catch (Exception ex)
             {
                  _logger.LogError($"Restore failed for {entry.OriginalPath}: {ex.Message}", ex);
                  return false;
             }
        }
        /// <summary>
        /// Runs synchronously and totals the bytes of every file in every timestamp folder. A
        /// missing folder or any exception yields 0.
        /// </summary>
        public long GetBackupSize(string gameDir)
        {
            try
            {
                var backupDir = Path.Combine(gameDir, "nexus_backups");
                if (!Directory.Exists(backupDir)) return 0;
                
                var di = new DirectoryInfo(backupDir);
                return di.EnumerateFiles("*", SearchOption.AllDirectories).Sum(p => p.Length);
            }
            catch 
            {
                return 0;
            }
        }

        /// <summary>
        /// Removes every backup at once, after which existing BackupEntry values can no longer be
        /// restored. Returns true also when there was nothing to delete.
        /// </summary>
        public async Task<bool> DeleteBackupAsync(string gameDir)
        {
            try
            {
                return await Task.Run(() => 
                {
                    var backupDir = Path.Combine(gameDir, "nexus_backups");
                    if (Directory.Exists(backupDir))
                    {
                        Directory.Delete(backupDir, true);
                        _logger.Log("All backups cleared.");
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to clear backups: {ex.Message}");
                return false;
            }
        }
    }
}
