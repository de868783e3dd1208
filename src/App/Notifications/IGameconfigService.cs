/*
 * Defines reading and writing gameconfig text and parsing it into a model. A model is serialized
 * back either into a template or into a numbered slot. Lookups map a patch number or a version
 * folder to a gameconfig name or path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IGameconfigService
{
    Task<string> ReadGameconfigAsync(string path, bool useCache = true);
    Task<bool> WriteGameconfigAsync(string path, string content);
    GameconfigModel ParseGameconfig(string content);
    string SerializeGameconfig(string template, GameconfigModel model);
    string SerializeGameconfigSlot(int slot, GameconfigModel model);
    IReadOnlyList<string> GetGameconfigNames();
    string GetGameconfigNameForPatch(int installedPatch);
    Task<string> ReadGameconfigForVersionAsync(string folder);
    string GetGameconfigPathForVersion(string folder);
    Task<List<GameconfigVariant>> LoadVariantsAsync(string modPath);
}
