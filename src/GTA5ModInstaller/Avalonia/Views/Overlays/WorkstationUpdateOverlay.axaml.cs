/*
 * Shows a release's title, date and notes in an overlay, then downloads the release asset into a
 * temp folder with live progress and hands it to a generated batch script that replaces the
 * running app. The caller awaits ShowAndWaitAsync, which completes only when the cancel handler
 * sets the shared TaskCompletionSource. The update handler never completes it: on success the
 * process exits via Environment.Exit, and on failure the overlay stays open with an error and
 * re-enabled buttons. A downloaded .exe is run as a silent installer, while a zip is extracted and
 * copied over the app folder before a restart.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using GTA5ModInstaller.Models;

namespace GTA5ModInstaller.Avalonia.Views.Overlays;

public partial class WorkstationUpdateOverlay : UserControl
{
    /// <summary>
    /// One static client shared by every overlay instance.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient();
    /// <summary>
    /// Replaced on each ShowAndWaitAsync call, so a cancel only releases the most recent wait.
    /// </summary>
    private TaskCompletionSource<bool>? _tcs;
    /// <summary>
    /// Set by ShowAndWaitAsync; the update handler returns at once while this is still null.
    /// </summary>
    private UpdateInfo? _updateInfo;

    private TextBlock? _txtTitle;
    private TextBlock? _txtSubtitle;
    private TextBlock? _txtChangelog;
    private StackPanel? _progressPanel;
    private TextBlock? _txtStatus;
    private TextBlock? _txtPercent;
    private ProgressBar? _progressBar;
    private Button? _btnUpdate;
    private Button? _btnCancel;
    private Button? _btnCloseTop;

    public WorkstationUpdateOverlay()
    {
        InitializeComponent();
    }

    /// <summary>
    /// FindControl returns null when a name is absent from the markup, which is why every later
    /// access to these fields is null-checked.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);

        _txtTitle = this.FindControl<TextBlock>("TxtTitle");
        _txtSubtitle = this.FindControl<TextBlock>("TxtSubtitle");
        _txtChangelog = this.FindControl<TextBlock>("TxtChangelog");
        _progressPanel = this.FindControl<StackPanel>("ProgressPanel");
        _txtStatus = this.FindControl<TextBlock>("TxtStatus");
        _txtPercent = this.FindControl<TextBlock>("TxtPercent");
        _progressBar = this.FindControl<ProgressBar>("ProgressBar");
        _btnUpdate = this.FindControl<Button>("BtnUpdate");
        _btnCancel = this.FindControl<Button>("BtnCancel");
        _btnCloseTop = this.FindControl<Button>("BtnCloseTop");
    }

    public async Task ShowAndWaitAsync(UpdateInfo updateInfo)
    {
        _updateInfo = updateInfo;
        _tcs = new TaskCompletionSource<bool>();

        if (_txtTitle != null)
            _txtTitle.Text = $"CẬP NHẬT PHIÊN BẢN MỚI ({updateInfo.TagName})";

        if (_txtSubtitle != null)
            _txtSubtitle.Text = !string.IsNullOrWhiteSpace(updateInfo.PublishedAt)
                ? $"Phát hành: {updateInfo.PublishedAt}"
                : "Đã tìm thấy phiên bản mới trên GitHub";

        if (_txtChangelog != null)
            _txtChangelog.Text = string.IsNullOrWhiteSpace(updateInfo.ReleaseNotes)
                ? "Bản cập nhật tối ưu hóa hiệu năng, cải tiến tính năng và sửa các lỗi quan trọng."
                : updateInfo.ReleaseNotes;

        // Resets progress state left from an earlier failed attempt, since the same instance can
        // be shown again.
        if (_progressPanel != null) _progressPanel.IsVisible = false;
        if (_progressBar != null) _progressBar.Value = 0;
        if (_txtPercent != null) _txtPercent.Text = "0%";

        if (_btnUpdate != null) _btnUpdate.IsEnabled = true;
        if (_btnCancel != null) _btnCancel.IsEnabled = true;
        if (_btnCloseTop != null) _btnCloseTop.IsEnabled = true;

        this.IsVisible = true;
        // Within this class only BtnCancel_Click completes this task, so the line below runs only
        // after a cancel.
        await _tcs.Task;
        this.IsVisible = false;
    }

    private void BtnCancel_Click(object? sender, RoutedEventArgs e)
    {
        // TrySetResult does not throw if the task is already completed, and the null-conditional
        // covers a click before any show.
        _tcs?.TrySetResult(true);
    }

    /// <summary>
    /// Disables the controls, downloads, then calls ExecuteSelfReplaceAndRestart; any exception
    /// thrown on the way lands in the catch, which reports the message and re-enables the buttons.
    /// </summary>
    private async void BtnUpdate_Click(object? sender, RoutedEventArgs e)
    {
        if (_updateInfo == null) return;

        // Vô hiệu hóa nút khi đang tải
        if (_btnUpdate != null) _btnUpdate.IsEnabled = false;
        if (_btnCancel != null) _btnCancel.IsEnabled = false;
        if (_btnCloseTop != null) _btnCloseTop.IsEnabled = false;
        if (_progressPanel != null) _progressPanel.IsVisible = true;

        try
        {
            // 1. Chuẩn bị thư mục tạm
            string tempDir = Path.Combine(Path.GetTempPath(), "Nexus_ModMaster_Avalonia_Update");
            // A leftover folder from an earlier run is removed; if deletion fails, CreateDirectory
            // still succeeds on the existing folder and FileMode.Create below overwrites the
            // download.
            if (Directory.Exists(tempDir))
            {
                try { Directory.Delete(tempDir, true); } catch { }
            }
            Directory.CreateDirectory(tempDir);

            // GetFileName strips directory parts, so "sub/pkg.zip" becomes "pkg.zip"; empty, "."
            // or ".." fall back to the fixed zip name.
            string? releaseFileName = Path.GetFileName(_updateInfo.FileName);
            string fileName = !string.IsNullOrWhiteSpace(releaseFileName) && releaseFileName != "." && releaseFileName != ".."
                ? releaseFileName
                : "Nexus_ModMaster_Update.zip";
            string downloadFilePath = Path.Combine(tempDir, fileName);

            if (_txtStatus != null) _txtStatus.Text = "Đang kết nối tới máy chủ GitHub Releases...";
            if (_txtPercent != null) _txtPercent.Text = "0%";

            // 2. Tải file cập nhật với cơ chế báo cáo tiến độ
            var request = new HttpRequestMessage(HttpMethod.Get, _updateInfo.DownloadUrl);
            request.Headers.UserAgent.ParseAdd("NexusModMaster-AutoUpdater");

            // ResponseHeadersRead returns once headers arrive, so the body is streamed chunk by
            // chunk and progress can be reported instead of buffering the whole file.
            using (var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
            {
                // A non-success status throws here and is shown by the catch below.
                response.EnsureSuccessStatusCode();
                // Null when the server sends no Content-Length, which selects the size-unknown
                // branch in the loop.
                var totalBytes = response.Content.Headers.ContentLength;

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(downloadFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var buffer = new byte[8192];
                    long totalRead = 0;
                    int bytesRead;

                    while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalRead += bytesRead;

                        if (totalBytes.HasValue && totalBytes.Value > 0)
                        {
                            // For example, 5,242,880 of 20,971,520 bytes gives 25, shown as "25%"
                            // and "5.0 MB / 20.0 MB".
                            double progress = (double)totalRead / totalBytes.Value * 100.0;
                            double mbRead = totalRead / (1024.0 * 1024.0);
                            double mbTotal = totalBytes.Value / (1024.0 * 1024.0);

                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                if (_progressBar != null) _progressBar.Value = progress;
                                if (_txtPercent != null) _txtPercent.Text = $"{progress:0}%";
                                if (_txtStatus != null) _txtStatus.Text = $"Đang tải: {mbRead:0.0} MB / {mbTotal:0.0} MB";
                            });
                        }
                        else
                        {
                            // Without a known total, only the running size is shown and the bar
                            // keeps its value.
                            double mbRead = totalRead / (1024.0 * 1024.0);
                            await Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                if (_txtStatus != null) _txtStatus.Text = $"Đang tải: {mbRead:0.0} MB...";
                            });
                        }
                    }
                }
            }

            if (_txtStatus != null) _txtStatus.Text = "Tải hoàn tất! Đang chuẩn bị cập nhật...";
            if (_txtPercent != null) _txtPercent.Text = "100%";

            await Task.Delay(500); // Cho người dùng thấy thanh 100%

            // 3. Thực thi cập nhật tự động ngay lập tức
            ExecuteSelfReplaceAndRestart(tempDir, downloadFilePath);
        }
        catch (Exception ex)
        {
            if (_txtStatus != null) _txtStatus.Text = $"Lỗi tải cập nhật: {ex.Message}";
            if (_btnUpdate != null) _btnUpdate.IsEnabled = true;
            if (_btnCancel != null) _btnCancel.IsEnabled = true;
            if (_btnCloseTop != null) _btnCloseTop.IsEnabled = true;
        }
    }

    /// <summary>
    /// Doubles percent signs so cmd does not treat them as variable expansion inside the script;
    /// "C:\100%\app" becomes "C:\100%%\app".
    /// </summary>
    private static string EscapeForBatch(string value)
    {
        return value.Replace("%", "%%");
    }

    /// <summary>
    /// Writes a batch script into tempDir, starts it, and exits this process so its files are
    /// unlocked; the script force-kills every process with this image name, waits about two seconds
    /// via ping, then installs or copies and relaunches.
    /// </summary>
    private void ExecuteSelfReplaceAndRestart(string tempDir, string downloadedFile)
    {
        // Khai thác đường dẫn thực thi của app
        string currentExe = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName ?? "";

        // Chống lỗi Single-File Assembly bundles
        if (string.IsNullOrEmpty(currentExe))
        {
            // Last-resort path when neither ProcessPath nor MainModule yields a file name.
            currentExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Nexus_ModMaster_Avalonia.exe");
        }

        // The fallback trims trailing separators so the script's "appDir\" does not end up with a
        // doubled slash.
        string appDir = Path.GetDirectoryName(currentExe) ?? AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        string exeName = Path.GetFileName(currentExe);
        string updateScriptPath = Path.Combine(tempDir, "CapNhat_Nexus_ModMaster.bat");

        // Nếu là bản cài đặt Setup (.exe), chạy trực tiếp file cài đặt ghi đè
        if (downloadedFile.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            // Installer branch: runs the downloaded setup with /SILENT after the kill; nothing
            // here relaunches the app.
            string setupBatScript = $@"@echo off
chcp 65001 >nul
title DANG CAP NHAT NEXUS MODMASTER...
echo ===================================================================
echo     HE THONG TU DONG CAP NHAT NEXUS MODMASTER 2026
echo ===================================================================
echo [1/2] Dang dong tien trinh cu...
taskkill /F /IM ""{EscapeForBatch(exeName)}"" >nul 2>&1
ping 127.0.0.1 -n 3 >nul

echo [2/2] Khoi chay trinh cai dat phien ban moi...
start """" ""{EscapeForBatch(downloadedFile)}"" /SILENT
exit
";
            // The same script file name serves both branches; the most recent write wins.
            File.WriteAllText(updateScriptPath, setupBatScript, System.Text.Encoding.UTF8);

            var psiSetup = new ProcessStartInfo
            {
                FileName = updateScriptPath,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // The script must start before Environment.Exit, and the exit lets taskkill and the
            // installer find the image already gone or stoppable.
            Process.Start(psiSetup);
            Environment.Exit(0);
            return;
        }

        // Nếu là gói nén ZIP, giải nén và chép đè mã nguồn
        string tempExtractDir = Path.Combine(tempDir, "extracted");
        try
        {
            if (Directory.Exists(tempExtractDir)) Directory.Delete(tempExtractDir, true);
            Directory.CreateDirectory(tempExtractDir);

            // Overwrite is true so files left from an earlier extraction do not make this throw.
            ZipFile.ExtractToDirectory(downloadedFile, tempExtractDir, true);

            // Copies from the folder that holds the main executable, so an archive that nests
            // everything under a top folder such as "release/" is copied from "extracted/release".
            // It tries the exact name first, then any matching name, and otherwise uses the
            // extraction root.
            string sourceUpdateDir = tempExtractDir;
            var extractedFiles = Directory.GetFiles(tempExtractDir, "Nexus_ModMaster_Avalonia.exe", SearchOption.AllDirectories);
            if (extractedFiles.Length > 0)
            {
                sourceUpdateDir = Path.GetDirectoryName(extractedFiles[0]) ?? tempExtractDir;
            }
            else
            {
                var extractedOtherExe = Directory.GetFiles(tempExtractDir, "Nexus_ModMaster*.exe", SearchOption.AllDirectories);
                if (extractedOtherExe.Length > 0)
                {
                    sourceUpdateDir = Path.GetDirectoryName(extractedOtherExe[0]) ?? tempExtractDir;
                }
            }

            // Zip branch: xcopy flags copy subfolders including empty ones, overwrite without
            // prompting, and include hidden and read-only files while keeping attributes; the app
            // is started again afterwards.
            string batScript = $@"@echo off
chcp 65001 >nul
title DANG CAP NHAT NEXUS MODMASTER...
echo ===================================================================
echo     HE THONG TU DONG CAP NHAT NEXUS MODMASTER 2026
echo ===================================================================
echo [1/3] Dang dong tien trinh cu...
taskkill /F /IM ""{EscapeForBatch(exeName)}"" >nul 2>&1
ping 127.0.0.1 -n 3 >nul

echo [2/3] Dang ghi de phien ban moi...
xcopy /s /e /y /h /r /k ""{EscapeForBatch(sourceUpdateDir)}\*"" ""{EscapeForBatch(appDir)}\"" >nul 2>&1

echo [3/3] Khoi dong lai Nexus ModMaster...
ping 127.0.0.1 -n 2 >nul
start """" ""{EscapeForBatch(currentExe)}""
exit
";
            File.WriteAllText(updateScriptPath, batScript, System.Text.Encoding.UTF8);

            var psi = new ProcessStartInfo
            {
                FileName = updateScriptPath,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // Started before the exit below so the copy runs after this process has released its
            // files.
            Process.Start(psi);

            // Thoát tiến trình chính
            Environment.Exit(0);
        }
        catch (Exception)
        {
            // If extraction or script setup fails, the temp folder is opened in Explorer so the
            // downloaded files stay reachable.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"\"{tempDir}\"",
                UseShellExecute = true
            });
        }
    }
}
