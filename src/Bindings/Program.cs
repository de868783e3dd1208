/*
 * Sets up crash logging for the whole process, deletes a fixed set of leftover native libraries
 * from the application folder, runs two startup checks that can end the process, and then starts
 * the Avalonia desktop app. Both unhandled-exception hooks and the catch block in Main append to
 * the same CRITICAL_CRASH_LOG.txt in the base directory. startup.log is rewritten on every run,
 * and a second line is appended only after the window lifetime returns normally.
 */
using Avalonia;
using System;
using App.Notifications;

namespace Bindings;

class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Registered before anything else runs, so failures during cleanup or the checks are also
        // recorded. The empty catch keeps a failed log write from throwing inside the handler.
        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            var ex = e.ExceptionObject as Exception;
            try { System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CRITICAL_CRASH_LOG.txt"), $"\n[{DateTime.Now:HH:mm:ss}] AppDomain Unhandled Exception:\n{ex?.ToString() ?? "Unknown"}\n"); } catch { }
        };

        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            try { System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CRITICAL_CRASH_LOG.txt"), $"\n[{DateTime.Now:HH:mm:ss}] Unobserved Task Exception:\n{e.Exception?.ToString() ?? "Unknown"}\n"); } catch { }
            // Marks the task exception as observed once it has been written to the crash log.
            e.SetObserved();
        };

        try
        {
            CleanupInstallerTempFiles();

            // If this returns false, an error dialog is shown and the process exits with code 1
            // before any window or builder is created.
            if (!NexusGuardNative.VerifyAndStartGuard())
            {
                MessageDialog.Show("GTA V installation not found. Please ensure GTA V is installed and restart the app.", "GTA V Not Found", MessageButtons.OK, MessageIcon.Error);
                System.Environment.Exit(1);
            }
            // This exit is silent, with no dialog and no log line.
            if (!EnvironmentGuard.IsEnvironmentSafe())
            {
                System.Environment.Exit(1);
            }

            // Log startup
            var startupLog = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "startup.log");
            // WriteAllText replaces the previous run's contents, so the file only ever holds the
            // current session.
            System.IO.File.WriteAllText(startupLog, $"\n[{DateTime.Now:HH:mm:ss}] Starting Avalonia app...\n");

            // Blocks until the desktop lifetime ends, so the append below runs only after the app
            // shuts down without throwing.
            CreateAppBuilder().StartWithClassicDesktopLifetime(args);
            
            System.IO.File.AppendAllText(startupLog, $"\n[{DateTime.Now:HH:mm:ss}] App exited normally\n");
        }
        catch (Exception ex)
        {
            // Catches exceptions thrown directly inside Main's try block. The write here has no
            // guard of its own, so if it fails the exception escapes Main.
            var crashLog = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CRITICAL_CRASH_LOG.txt");
            System.IO.File.AppendAllText(crashLog, $"\n[{DateTime.Now:HH:mm:ss}] Main Exception:\n{ex}\n");
        }
    }

    /// <summary>
    /// Deletes each listed file that exists, and every top-level file matching bass*.dll, in the
    /// base directory. Each delete is wrapped on its own, so a locked file is skipped and the rest
    /// are still removed. The outer catch covers failures in the directory listing itself.
    /// </summary>
    private static void CleanupInstallerTempFiles()
    {
        try
        {
            var uninstallerDir = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(uninstallerDir) || !System.IO.Directory.Exists(uninstallerDir))
                return;

            var staleTopLevelDlls = new[]
            {
                "avcodec-61.dll",
                "avcodec-62.dll",
                "avformat-61.dll",
                "avformat-62.dll",
                "avutil-59.dll",
                "avutil-60.dll",
                "swscale-8.dll",
                "swresample-5.dll",
                "abseil_dll.dll",
                "libEGL.dll",
                "libGLESv2.dll",
                "libHarfBuzzSharp.dll",
                "dxcompiler.dll",
                "av_libglesv2.dll",
                "openh264.dll",
                "libSkiaSharp.dll",
                "libTunet.dll",
                "PenumbraLib.dll"
            };

            foreach (var fileName in staleTopLevelDlls)
            {
                var filePath = System.IO.Path.Combine(uninstallerDir, fileName);
                if (System.IO.File.Exists(filePath))
                {
                    try { System.IO.File.Delete(filePath); } catch { }
                }
            }

            // TopDirectoryOnly limits the wildcard to the base folder, so files with the same name
            // in subfolders are left alone.
            foreach (var filePath in System.IO.Directory.GetFiles(uninstallerDir, "bass*.dll", System.IO.SearchOption.TopDirectoryOnly))
            {
                try { System.IO.File.Delete(filePath); } catch { }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Public so the same builder setup can be reused outside Main. Platform detection picks the
    /// native backend, WithInterFont registers the Inter font, and LogToTrace sends Avalonia's logs
    /// to Trace.
    /// </summary>
    public static AppBuilder CreateAppBuilder()
        => AppBuilder.Configure<GTA5ModInstaller.Avalonia.App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
