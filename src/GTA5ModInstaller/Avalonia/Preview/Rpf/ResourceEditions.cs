using System;
using System.IO;
using System.IO.Compression;
using CodeWalker.GameFiles;

namespace GTA5ModInstaller.Avalonia.Preview.Rpf;

/// <summary>
/// Opens a resource file as stored on disk (RSC7 header, then deflated data) and hands its
/// payload with a matching resource entry to a format loader.
/// </summary>
public static class ResourceEditions
{
    private const uint Rsc7Magic = 0x37435352;

    public static T Read<T>(byte[] data, string name, Func<byte[], RpfFileEntry, T> load)
    {
        if (data == null || data.Length < 16 || data.ReadUInt32At(0) != Rsc7Magic)
            throw new RpfFormatException($"{name} is not a resource file");
        using var inflater = new DeflateStream(new MemoryStream(data, 16, data.Length - 16), CompressionMode.Decompress);
        var payload = new MemoryStream();
        inflater.CopyTo(payload);
        var fileName = Path.GetFileName(name);
        var entry = new RpfResourceFileEntry
        {
            Name = fileName,
            NameLower = fileName.ToLowerInvariant(),
            SystemFlags = data.ReadUInt32At(8),
            GraphicsFlags = data.ReadUInt32At(12),
            FileSize = (uint)data.Length,
        };
        return load(payload.ToArray(), entry);
    }
}
