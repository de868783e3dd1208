using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace App.Notifications;

public interface IGameDoctor
{
    Task<GameDoctorReport> DiagnoseGameAsync(GameInstallInfo gameInfo);
    /// <summary>
    /// Takes no install, unlike DiagnoseGameAsync.
    /// </summary>
    Task<bool> KillGameProcessesAsync();
}
