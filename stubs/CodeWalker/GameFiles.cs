// Replacement for the outside archive library CodeWalker.GameFiles (resource headers, hashes, keys),
// written from the program's calls. ResourceBuilder and JenkHash are real; GTA5Keys loads no keys
// (this machine has none: only OPEN/unencrypted archives are used) and says so through its callback.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CodeWalker.GameFiles
{
    public static class ResourceBuilder
    {
        /// <summary>Raw deflate (no zlib header), as resource payloads are stored.</summary>
        public static byte[] Compress(byte[] data) => RpfFile.Deflate(data);

        /// <summary>Prepends the 16-byte RSC7 header (magic, version, system flags, graphics flags) of the entry.</summary>
        public static byte[] AddResourceHeader(RpfResourceFileEntry entry, byte[] data)
        {
            var b = new byte[16 + data.Length];
            BitConverter.TryWriteBytes(b.AsSpan(0), RpfFile.Rsc7Magic);
            BitConverter.TryWriteBytes(b.AsSpan(4), (uint)entry.Version);
            BitConverter.TryWriteBytes(b.AsSpan(8), entry.SystemFlags);
            BitConverter.TryWriteBytes(b.AsSpan(12), entry.GraphicsFlags);
            Buffer.BlockCopy(data, 0, b, 16, data.Length);
            return b;
        }
    }

    public static class JenkHash
    {
        /// <summary>Jenkins one-at-a-time hash over the string's chars taken as bytes; no lower-casing.</summary>
        public static uint GenHash(string text)
        {
            uint h = 0;
            foreach (char c in text ?? string.Empty)
            {
                h += (byte)c;
                h += h << 10;
                h ^= h >> 6;
            }
            h += h << 3;
            h ^= h >> 11;
            h += h << 15;
            return h;
        }
    }

    /// <summary>Hash-to-name index used to recover names from hashes.</summary>
    public static class JenkIndex
    {
        private static readonly ConcurrentDictionary<uint, string> Index = new();

        public static uint Ensure(string str)
        {
            if (str == null) return 0;
            uint h = JenkHash.GenHash(str);
            Index.TryAdd(h, str);
            return h;
        }

        /// <summary>The name registered for the hash, or an empty string.</summary>
        public static string TryGetString(uint hash) => Index.TryGetValue(hash, out var s) ? s : string.Empty;
    }

    public static class GTA5Keys
    {
        public static byte[]? PC_LUT { get; set; }

        /// <summary>Loads no keys (none are available here) and reports that through the log callback.</summary>
        public static void EnsureLoaded(string gamePath, bool isGen9, string? keysPath, Action<string>? updateStatus, Action<string>? errorLog)
        {
            try
            {
                updateStatus?.Invoke("[CodeWalker] No GTA5 keys are loaded by this replacement: only OPEN (unencrypted) RPF archives can be read and written.");
            }
            catch
            {
            }
        }
    }

    public static class GTA5Hash
    {
        public static byte[]? LUT { get; set; }
    }

    public static class RpfManager
    {
        public static bool IsGen9 { get; set; }
    }

    /// <summary>Stand-in: no shader conversion data exists in this replacement.</summary>
    public static class GameFileCache
    {
        public static Dictionary<uint, uint>? ShadersGen9ConversionData { get; private set; }

        public static void EnsureShadersGen9ConversionData() => ShadersGen9ConversionData ??= new Dictionary<uint, uint>();
    }
}
