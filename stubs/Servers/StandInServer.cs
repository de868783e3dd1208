// Stand-in for the sign-in/licence server and the update host, on loopback only. It speaks the licence
// protocol through the same BindingMetadata.Messages members as Bindings.LicenseClient: the free sign-in is
// accepted (the client keeps it on the Free tier), every licence activation is refused, and no key is ever
// made or accepted. The profiles call (notices) is answered with the content of a given JSON file, else {}.
// The update host answers GitHub-style releases built from a folder and serves its files.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Messages = BindingMetadata.Messages;

namespace Servers;

/// <summary>
/// HttpListener on 127.0.0.1 answering LicenseClient's GET calls (recognised by the Messages query pieces
/// the request contains), UpdateChecker's releases calls, and plain file downloads from the release folder.
/// </summary>
public sealed class StandInServer : IDisposable
{
    /// <summary>The file in the release folder that holds the release (tag_name, body, html_url, published_at).</summary>
    public const string ReleaseFileName = "release.json";

    private static readonly Regex ReleasesPath = new Regex("^/+repos/[^/]+/[^/]+/releases(?<latest>/latest)?/?$", RegexOptions.IgnoreCase);

    private readonly HttpListener _listener = new HttpListener();

    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}/";
    public string? ReleaseFolder { get; }
    /// <summary>A JSON file whose content answers the profiles (notices) call; null: {}.</summary>
    public string? NoticesFile { get; }

    private StandInServer(int port, string? releaseFolder, string? noticesFile)
    {
        Port = port;
        ReleaseFolder = releaseFolder == null ? null : Path.GetFullPath(releaseFolder);
        NoticesFile = noticesFile == null ? null : Path.GetFullPath(noticesFile);
    }

    /// <summary>Starts listening on 127.0.0.1:<paramref name="port"/> (0 picks a free port). Without a release folder there is no release.</summary>
    public static StandInServer Start(int port, string? releaseFolder, string? noticesFile = null)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        var server = new StandInServer(port, releaseFolder, noticesFile);
        server._listener.Prefixes.Add(server.BaseUrl);
        server._listener.Start();
        _ = server.AcceptLoopAsync();
        return server;
    }

    public void Dispose() => _listener.Close();

    private async Task AcceptLoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        string rawTarget = request.RawUrl ?? "/";
        string host = request.Url!.GetLeftPart(UriPartial.Authority);
        int status = 200;
        string contentType = "application/json";
        byte[] body;

        try
        {
            var releases = ReleasesPath.Match(request.Url.AbsolutePath);
            if (releases.Success)
            {
                var release = LoadRelease(host);
                if (release == null)
                {
                    status = 404;
                    body = Json(new JsonObject { ["message"] = "Not Found" });
                }
                else
                {
                    body = releases.Groups["latest"].Success ? Json(release) : Json(new JsonArray(release));
                }
            }
            else if (AnswerLicenceCall(rawTarget) is { } answer)
            {
                body = Json(answer);
            }
            else if (FindFile(request.Url.AbsolutePath) is { } file)
            {
                contentType = "application/octet-stream";
                body = File.ReadAllBytes(file);
            }
            else
            {
                status = 404;
                body = Json(new JsonObject { ["message"] = "Not Found" });
            }
        }
        catch (Exception ex)
        {
            status = 500;
            body = Json(new JsonObject { ["message"] = ex.Message });
        }

        Console.WriteLine($"{request.HttpMethod} {rawTarget} -> {status}");
        try
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
            // The client went away; nothing to answer.
        }
    }

    private static byte[] Json(JsonNode node) => Encoding.UTF8.GetBytes(node.ToJsonString());

    // ---- Licence server -------------------------------------------------------------------------

    private enum LicenceCall { Activate, SignIn, Attempts, Entitlement, Plans, Seat, Profiles }

    /// <summary>The query pieces each LicenseClient call puts into its URL, in order (values go between them).</summary>
    private static readonly (LicenceCall Call, string[] Pieces)[] LicenceCalls =
    {
        (LicenceCall.Activate, new[] { Messages.KeyQuery(), Messages.EmailQuery(), Messages.ChannelQuery(), Messages.HwidQuery(), Messages.BetaQuery(), Messages.QueueQuery() }),
        (LicenceCall.SignIn, new[] { Messages.SignInKeyQuery(), Messages.ChannelQuery(), Messages.SignInQuerySuffix() }),
        (LicenceCall.Attempts, new[] { Messages.AttemptsKeyQuery(), Messages.EmailQuery(), Messages.AttemptsCountQuery() }),
        (LicenceCall.Entitlement, new[] { Messages.EntitlementKeyQuery(), Messages.SecondQuery(), Messages.EntitlementHwidQuery(), Messages.EntitlementChannelQuery() }),
        (LicenceCall.Plans, new[] { Messages.PlansQuery() }),
        (LicenceCall.Seat, new[] { Messages.SeatQuery() }),
        (LicenceCall.Profiles, new[] { Messages.ProfilesQuery(), Messages.SecondQuery() }),
    };

    /// <summary>The JSON answer for a licence call, or null when the target is none of them.</summary>
    private JsonNode? AnswerLicenceCall(string rawTarget)
    {
        foreach (var target in new[] { Uri.UnescapeDataString(rawTarget), rawTarget })
        {
            // The call whose pieces all appear in order, and cover the most text, is the one sent: a
            // piece of one call may lie inside a longer piece of another.
            var best = LicenceCalls
                .Select(c => (c.Call, c.Pieces, Positions: FindPieces(target, c.Pieces), Length: c.Pieces.Sum(p => p.Length)))
                .Where(c => c.Positions != null)
                .OrderByDescending(c => c.Length)
                .FirstOrDefault();
            if (best.Positions == null)
                continue;

            switch (best.Call)
            {
                case LicenceCall.SignIn:
                    return AnswerFreeSignIn(ValueAfter(target, best.Positions, best.Pieces, 0));
                case LicenceCall.Activate:
                    return AnswerActivation();
                case LicenceCall.Profiles when NoticesFile != null:
                    // The notices as given, read on each call; the stand-in makes none up.
                    return JsonNode.Parse(File.ReadAllText(NoticesFile));
                default:
                    // Notices (no file), feedback/entitlement, seat, plans and attempts: nothing to report.
                    return new JsonObject();
            }
        }

        return null;
    }

    /// <summary>Start index of each piece found in order, or null when one is missing.</summary>
    private static int[]? FindPieces(string target, string[] pieces)
    {
        var positions = new int[pieces.Length];
        int from = 0;
        for (int i = 0; i < pieces.Length; i++)
        {
            int at = target.IndexOf(pieces[i], from, StringComparison.Ordinal);
            if (at < 0)
                return null;
            positions[i] = at;
            from = at + pieces[i].Length;
        }
        return positions;
    }

    /// <summary>The text between piece <paramref name="index"/> and the next one.</summary>
    private static string ValueAfter(string target, int[] positions, string[] pieces, int index)
    {
        int start = positions[index] + pieces[index].Length;
        int end = index + 1 < positions.Length ? positions[index + 1] : target.Length;
        return Uri.UnescapeDataString(target.Substring(start, Math.Max(0, end - start)));
    }

    /// <summary>
    /// The free sign-in (the machine id as its key): an accepted status, the session label and reference
    /// made the way LicenseClient makes its own defaults, and the free daily limit of 5. No plan is sent:
    /// the client keeps a sign-in on the Free tier.
    /// </summary>
    private static JsonObject AnswerFreeSignIn(string machineKey)
    {
        return new JsonObject
        {
            [Messages.StatusField()] = Messages.StatusActive(),
            [Messages.SessionLabelField()] = Messages.SessionLabelPrefix() + machineKey.Substring(0, Math.Min(8, machineKey.Length)) + Messages.SessionLabelSuffix(),
            [Messages.SessionRefField()] = Messages.SessionRefPrefix() + machineKey,
            [Messages.SlotsField()] = 5,
        };
    }

    /// <summary>Every licence activation is refused: a status that is not an accepted one, and a text. No plan, slots or expiry.</summary>
    private static JsonObject AnswerActivation()
    {
        return new JsonObject
        {
            [Messages.StatusField()] = Messages.StatusInvalid(),
            [Messages.MessageField()] = "This stand-in server accepts no licence keys.",
        };
    }

    // ---- Update and download host ---------------------------------------------------------------

    /// <summary>
    /// The release from <see cref="ReleaseFileName"/> in the release folder, with assets[] made from the
    /// folder's other top-level files (unless the file lists its own); null when there is none.
    /// </summary>
    private JsonObject? LoadRelease(string host)
    {
        if (ReleaseFolder == null)
            return null;
        string releaseFile = Path.Combine(ReleaseFolder, ReleaseFileName);
        if (!File.Exists(releaseFile))
            return null;

        var release = JsonNode.Parse(File.ReadAllText(releaseFile)) as JsonObject ?? new JsonObject();
        if (!release.ContainsKey("assets"))
        {
            var assets = new JsonArray();
            foreach (var file in Directory.GetFiles(ReleaseFolder).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(file);
                if (name == ReleaseFileName)
                    continue;
                assets.Add(new JsonObject
                {
                    ["name"] = name,
                    ["size"] = new FileInfo(file).Length,
                    ["browser_download_url"] = $"{host}/{Uri.EscapeDataString(name)}",
                });
            }
            release["assets"] = assets;
        }
        return release;
    }

    /// <summary>A file under the release folder named by the request path, or null.</summary>
    private string? FindFile(string absolutePath)
    {
        if (ReleaseFolder == null)
            return null;
        string relative = Uri.UnescapeDataString(absolutePath).TrimStart('/');
        if (relative.Length == 0)
            return null;
        string full = Path.GetFullPath(Path.Combine(ReleaseFolder, relative));
        return full.StartsWith(ReleaseFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full) ? full : null;
    }
}
