/*
 * Reads, edits, repairs and imports into the game's DLC list, each call taking the game path.
 * Single-name calls return a bool, removing several names returns an int, and reading gives
 * entries or raw text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IDlcListService
{
    Task<List<DlcEntry>> GetDlcEntriesAsync(string gamePath);
    Task<string> ReadDlcListTextAsync(string gamePath);
    Task<bool> EnableDlcAsync(string gamePath, string dlcName);
    Task<bool> AddDlcListEntryAsync(string gamePath, string dlcName);
    Task<bool> RemoveDlcListEntryAsync(string gamePath, string dlcName);
    Task<int> RemoveDlcListEntriesAsync(string gamePath, IEnumerable<string> dlcNames);
    Task<bool> ImportDlcAsync(string gamePath, string sourcePath, bool overwrite);
    Task<bool> RepairDlcListAsync(string gamePath);
}
