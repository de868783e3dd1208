/*
 * Defines creating a labelled backup from a source path, restoring from the returned BackupEntry,
 * and deleting or sizing a backup by id.
 */
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IBackupStore
{
    Task<BackupEntry> CreateBackupAsync(string sourcePath, string label);
    Task<bool> RestoreBackupAsync(string targetPath, BackupEntry entry);
    Task<bool> DeleteBackupAsync(string backupId);
    long GetBackupSize(string backupId);
}
