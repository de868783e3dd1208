/*
 * Starts game executables through the shell after making sure none of four named processes is
 * already running. The first LaunchAsync overload picks an executable from a priority list of
 * candidates. The second uses a custom path or one fixed file name. Both do the file checks and
 * the start on a thread-pool task and report progress through the injected logger. They return
 * false on a conflict, a missing file, a null process or an exception, instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using BindingMetadata;
using GTA5ModInstaller.Models;
namespace Bindings;

public class GameLauncher : IGameLauncher
{
    private readonly ILogger logger;

    public GameLauncher(ILogger logger)
    {
        this.logger = logger;
    }

    // Kontrola běžících herních procesů
    public bool IsConflictingProcessRunning()
    {
        return Process.GetProcessesByName(Messages.nbf()).Length != 0 || Process.GetProcessesByName(Messages.nbg()).Length != 0 || Process.GetProcessesByName(Messages.nbh()).Length != 0 || Process.GetProcessesByName(Messages.mlo()).Length != 0;
    }

    /// <summary>
    /// Passing ignoreInstallerRunning as true skips the running-process check entirely.
    /// </summary>
    public async Task<bool> LaunchAsync(GameInstallInfo gameInfo, bool ignoreInstallerRunning = false, bool releaseLogOnClose = false, bool saveLogging = false)
    {
        if (!ignoreInstallerRunning && IsConflictingProcessRunning())
        {
            logger.LogWarning(Messages.oiy());
            return false;
        }
        // Any exception inside, including from a null gameInfo, is caught and logged, so the task
        // yields false rather than faulting.
        return await Task.Run(() =>
        {
            try
            {
                // Order: an existing custom path; then a fixed file in GamePath; then
                // SelectedExeName; then an alternative file when IsEnhanced is set; otherwise a
                // last fixed name.
                string path;
                if (!string.IsNullOrWhiteSpace(gameInfo.CustomLaunchExePath) && File.Exists(gameInfo.CustomLaunchExePath))
                {
                    path = gameInfo.CustomLaunchExePath;
                    logger.LogInfo(Messages.oik() + Path.GetFileName(path));
                }
                else
                {
                    string text = Path.Combine(gameInfo.GamePath, Messages.ksw());
                    if (File.Exists(text))
                    {
                        path = text;
                        logger.LogInfo(Messages.oil());
                    }
                    else if (!string.IsNullOrEmpty(gameInfo.SelectedExeName) && File.Exists(Path.Combine(gameInfo.GamePath, gameInfo.SelectedExeName)))
                    {
                        path = Path.Combine(gameInfo.GamePath, gameInfo.SelectedExeName);
                        logger.LogInfo(Messages.oim() + Path.GetFileName(path));
                    }
                    else if (gameInfo.IsEnhanced && File.Exists(Path.Combine(gameInfo.GamePath, Messages.kor())))
                    {
                        path = Path.Combine(gameInfo.GamePath, Messages.kor());
                        logger.LogInfo(Messages.oin() + Path.GetFileName(path));
                    }
                    else
                    {
                        // This fallback is not checked here; the File.Exists test below catches it
                        // when it is missing.
                        path = Path.Combine(gameInfo.GamePath, Messages.kta());
                    }
                }
                if (!File.Exists(path))
                {
                    // The message reports GamePath rather than the file that was tried.
                    logger.LogError(Messages.oio() + gameInfo.GamePath, null);
                    return false;
                }
                // Process.Start can return null without throwing; that path returns false and logs
                // no success.
                if (Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    WorkingDirectory = gameInfo.GamePath,
                    UseShellExecute = true
                }) != null)
                {
                    logger.LogSuccess(Messages.oip() + Path.GetFileName(path) + Messages.oiq());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                logger.LogError(Messages.oir() + ex.Message, ex);
                return false;
            }
        });
    }

    /// <summary>
    /// This overload always runs the conflict check. It uses CustomLspdfrExePath only if that file
    /// exists, otherwise a fixed file name in GamePath.
    /// </summary>
    public async Task<bool> LaunchAsync(GameInstallInfo gameInfo)
    {
        if (IsConflictingProcessRunning())
        {
            logger.LogWarning(Messages.oiy());
            return false;
        }
        return await Task.Run(() =>
        {
            try
            {
                string path;
                if (!string.IsNullOrWhiteSpace(gameInfo.CustomLspdfrExePath) && File.Exists(gameInfo.CustomLspdfrExePath))
                {
                    path = gameInfo.CustomLspdfrExePath;
                    logger.LogInfo(Messages.ois() + Path.GetFileName(path));
                }
                else
                {
                    path = Path.Combine(gameInfo.GamePath, Messages.krn());
                }
                if (!File.Exists(path))
                {
                    // The error names both the missing file and the folder searched.
                    logger.LogError(Messages.oit() + Path.GetFileName(path) + Messages.oiu() + gameInfo.GamePath, null);
                    return false;
                }
                logger.LogInfo(Messages.oiv() + Path.GetFileName(path) + Messages.kvn());
                if (Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    WorkingDirectory = gameInfo.GamePath,
                    UseShellExecute = true
                }) != null)
                {
                    logger.LogSuccess(Messages.oiw() + Path.GetFileName(path) + Messages.oiq());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Errors are logged with the exception as details, so the full exception text
                // reaches the log file.
                logger.LogError(Messages.oix() + ex.Message, ex);
                return false;
            }
        });
    }
}
