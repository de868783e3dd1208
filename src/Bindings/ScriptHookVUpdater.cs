using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Notifications;
using BindingMetadata;
using GTA5ModInstaller;
using GTA5ModInstaller.Models;

namespace Bindings;

/// <summary>
/// The ScriptHookV updater: compares the file version of the game's ScriptHookV.dll with the copy
/// kept in the tool's core-mod store beside the program (the folder ModInstallService keeps its
/// mod files in), and copies the newer files of that copy into the game folder.
/// </summary>
public class ScriptHookVUpdater : IScriptHookUpdater
{
    private readonly ILogger _logger;
    private readonly StringBuilder _updateLog = new StringBuilder();
    private GameInstallInfo? _lastGame;
    private ShvVersionComparison _lastComparison = new ShvVersionComparison();
    private bool _autoUpdate;
    private volatile bool _updating;

    public ScriptHookVUpdater(ILogger logger)
    {
        _logger = logger;
    }

    private static string RepoFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Messages.mcw());

    /// <summary>
    /// RepoIsNewer only when both copies exist and carry a version and the tool's is higher. A
    /// missing copy shows as "Unknown". The install is kept for the check and update calls.
    /// </summary>
    public ShvVersionComparison CompareScriptHookVersions(GameInstallInfo gameInfo)
    {
        _lastGame = gameInfo;
        string? repoFile = FindRepoScriptHook();
        Version? repo = repoFile != null ? ReadVersion(repoFile) : null;
        Version? installed = null;
        if (gameInfo != null && !string.IsNullOrWhiteSpace(gameInfo.GamePath))
        {
            string installedFile = Path.Combine(gameInfo.GamePath, Messages.ScriptHookVFileName());
            if (File.Exists(installedFile)) installed = ReadVersion(installedFile);
        }

        var comparison = new ShvVersionComparison
        {
            RepoIsNewer = repo != null && installed != null && repo > installed,
            InstalledVersionString = installed?.ToString() ?? AppConstants.DefaultValues.Unknown,
            RepoVersionString = repo?.ToString() ?? AppConstants.DefaultValues.Unknown
        };
        _lastComparison = comparison;
        return comparison;
    }

    public async Task<ShvUpdateCheckResult> CheckScriptHookUpdateAsync()
    {
        var comparison = await Task.Run(() => CompareScriptHookVersions(_lastGame));
        Note($"[ScriptHookV] Bản trong game: {comparison.InstalledVersionString}. Kho Tool hiện tại: {comparison.RepoVersionString}", null);
        return new ShvUpdateCheckResult();
    }

    /// <summary>
    /// Copies ScriptHookV.dll and, when the game lacks it or has an older one, dinput8.dll from
    /// the tool's copy into the last install checked. False when there is nothing newer, no
    /// install, an update already running, or a copy fails.
    /// </summary>
    public async Task<bool> UpdateScriptHookAsync(IProgress<string>? progress = null)
    {
        if (_updating) return false;
        _updating = true;
        try
        {
            var game = _lastGame;
            if (game == null || string.IsNullOrWhiteSpace(game.GamePath) || !Directory.Exists(game.GamePath))
            {
                Note("[ScriptHookV] Chưa chọn thư mục game để cập nhật.", progress);
                return false;
            }
            var comparison = await Task.Run(() => CompareScriptHookVersions(game));
            if (!comparison.RepoIsNewer)
            {
                Note($"[ScriptHookV] Không có bản mới hơn ({comparison.InstalledVersionString}).", progress);
                return false;
            }

            string repoDir = Path.GetDirectoryName(FindRepoScriptHook())!;
            await Task.Run(() =>
            {
                foreach (var name in new[] { Messages.ScriptHookVFileName(), Messages.Dinput8FileName() })
                {
                    string source = Path.Combine(repoDir, name);
                    string target = Path.Combine(game.GamePath, name);
                    if (!File.Exists(source)) continue;
                    if (File.Exists(target) && name != Messages.ScriptHookVFileName())
                    {
                        Version? have = ReadVersion(target), offered = ReadVersion(source);
                        if (have == null || offered == null || offered <= have) continue;
                    }
                    File.Copy(source, target, true);
                    Note($"[ScriptHookV] Đã chép {name} vào thư mục game.", progress);
                }
            });

            CompareScriptHookVersions(game);
            Note("[ScriptHookV] Đã cập nhật ScriptHookV lên bản mới nhất.", progress);
            return true;
        }
        catch (Exception ex)
        {
            Note("[ScriptHookV] Cập nhật thất bại: " + ex.Message, progress);
            return false;
        }
        finally
        {
            _updating = false;
        }
    }

    /// <summary>Where updates come from: the tool's store folder.</summary>
    public string GetUpdateChannel() => RepoFolder;

    public bool IsUpdateInProgress() => _updating;

    public string GetUpdateLog()
    {
        lock (_updateLog) return _updateLog.ToString();
    }

    /// <summary>Marked by SetAutoUpdate(true) while the last comparison found a newer copy.</summary>
    public bool HasPendingUpdate() => _autoUpdate && _lastComparison.RepoIsNewer;

    public void SetAutoUpdate(bool enabled) => _autoUpdate = enabled;

    /// <summary>The tool's ScriptHookV.dll with the highest version, searched in its store and sub-folders.</summary>
    private static string? FindRepoScriptHook()
    {
        if (!Directory.Exists(RepoFolder)) return null;
        return Directory.GetFiles(RepoFolder, Messages.ScriptHookVFileName(), SearchOption.AllDirectories)
            .Select(f => (File: f, Version: ReadVersion(f)))
            .Where(x => x.Version != null)
            .OrderByDescending(x => x.Version)
            .Select(x => x.File)
            .FirstOrDefault();
    }

    /// <summary>The file version, null when the file carries none (0.0.0.0) or cannot be read.</summary>
    private static Version? ReadVersion(string path)
    {
        try
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            var version = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            return version == new Version(0, 0, 0, 0) ? null : version;
        }
        catch
        {
            return null;
        }
    }

    private void Note(string message, IProgress<string>? progress)
    {
        lock (_updateLog) _updateLog.AppendLine(message);
        progress?.Report(message);
        _logger.LogInfo(message);
    }
}
