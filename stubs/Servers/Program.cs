// Stand-in for the sign-in/licence server and the update host: starts StandInServer on 127.0.0.1 and
// runs until Ctrl+C.
using System;
using System.Threading;

namespace Servers;

/// <summary>Command line: Servers [port] [release folder]; or GTA5MI_SERVERS_PORT / GTA5MI_RELEASE_DIR. Notices: GTA5MI_NOTICES_FILE.</summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string? portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GTA5MI_SERVERS_PORT");
        int port = int.TryParse(portText, out var p) ? p : 5199;
        string? releaseFolder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GTA5MI_RELEASE_DIR");

        string? noticesFile = Environment.GetEnvironmentVariable("GTA5MI_NOTICES_FILE");

        using var server = StandInServer.Start(port, string.IsNullOrWhiteSpace(releaseFolder) ? null : releaseFolder,
            string.IsNullOrWhiteSpace(noticesFile) ? null : noticesFile);
        Console.WriteLine($"Stand-in licence server and update host on {server.BaseUrl}");
        Console.WriteLine($"  GTA5MI_LICENSE_URL={server.BaseUrl}");
        Console.WriteLine($"  GTA5MI_UPDATE_URL={server.BaseUrl.TrimEnd('/')}");
        Console.WriteLine(server.ReleaseFolder == null ? "  no release folder: the update check sees no update" : $"  releases and files from {server.ReleaseFolder}");
        Console.WriteLine(server.NoticesFile == null ? "  no notices file: no notices" : $"  notices from {server.NoticesFile}");

        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
    }
}
