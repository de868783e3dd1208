/*
 * Defines saving a named ModProfile for an install. Loading by name returns only success, not the
 * profile.
 */
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace Bindings;

public interface IModProfileService
{
    Task<bool> SaveModProfileAsync(GameInstallInfo gameInfo, string name, ModProfile profile);
    Task<bool> LoadModProfileAsync(GameInstallInfo gameInfo, string name);
}
