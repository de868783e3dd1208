/*
 * Reads an RPF7 archive's table of contents into a flat list of entries once, in the constructor,
 * then serves listings and file bytes from it by seeking in one stream. Open owns its file stream.
 * OpenNested builds a second instance over the same stream at the nested archive's offset and
 * leaves that stream open, so the outer archive must stay undisposed while nested ones are in use.
 * Tree walks folder records from entry 0 and joins names into slash paths. ReadContent uses an
 * entry's offset and sizes to return raw or inflated bytes, with every position taken relative to
 * _start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace GTA5ModInstaller.Avalonia.Preview.Rpf;

/// <summary>
/// The preview's own read-only RPF7 walker: reads the table of contents of an archive with an open
/// (unencrypted) header, lists its entries with their paths, opens nested archives and reads
/// files. Encrypted headers throw <see cref="RpfEncryptedException"/>, anything malformed
/// <see cref="RpfFormatException"/>.
/// </summary>
public sealed class RpfArchive : IDisposable
{
    private const uint Magic = 0x52504637;      // "RPF7"
    private const uint OpenEncryption = 0x4E45504F;

    private readonly Stream _stream;
    /// <summary>
    /// Byte position of this archive's header within _stream: 0 for a file opened directly, or the
    /// entry's offset for a nested archive. Every Read adds it.
    /// </summary>
    private readonly long _start;
    /// <summary>
    /// False for nested archives, so Dispose leaves the shared stream to its owner.
    /// </summary>
    private readonly bool _ownsStream;
    /// <summary>
    /// Indexed by TOC record number. A folder's FirstChild and ChildCount are indices into this
    /// list, and index 0 is the root folder.
    /// </summary>
    private readonly List<RpfEntry> _entries = new();

    private RpfArchive(Stream stream, long start, bool ownsStream)
    {
        _stream = stream;
        _start = start;
        _ownsStream = ownsStream;
        ReadToc();
    }

    public static RpfArchive Open(string path) => new(File.OpenRead(path), 0, true);

    /// <summary>A nested archive, read in place from this archive's file.</summary>
    public RpfArchive OpenNested(RpfEntry entry) => new(_stream, _start + entry.Offset, false);

    /// <summary>Every entry under its path inside the archive (folders first in each folder).</summary>
    public IEnumerable<RpfTreeItem> Tree()
    {
        if (_entries.Count == 0) yield break;
        var pending = new Stack<(RpfEntry Dir, string Path)>();
        // The root starts with an empty path so its children get bare names, for example "x64",
        // and deeper items get "x64/data".
        pending.Push((_entries[0], string.Empty));
        while (pending.Count > 0)
        {
            var (dir, path) = pending.Pop();
            // The bound on _entries.Count stops a folder whose child range runs past the table
            // from indexing out of range.
            for (int i = dir.FirstChild; i < dir.FirstChild + dir.ChildCount && i < _entries.Count; i++)
            {
                var child = _entries[i];
                var childPath = path.Length == 0 ? child.Name : path + "/" + child.Name;
                yield return new RpfTreeItem(childPath, child);
                // Each folder's children are yielded together. Its subfolders are walked
                // afterwards, and the one pushed last is popped first.
                if (child.IsDir) pending.Push((child, childPath));
            }
        }
    }

    /// <summary>
    /// A file's bytes as they would be extracted: binary files inflated, resources as an RSC7 file
    /// (header and compressed data), nested archives raw.
    /// </summary>
    public byte[] ReadContent(RpfEntry entry)
    {
        if (entry.IsDir) throw new RpfFormatException($"{entry.Name} is a folder");
        if (entry.IsEncrypted) throw new RpfEncryptedException($"{entry.Name} is encrypted");
        // Resources and raw entries are read at their full Size. Compressed binaries read TocSize
        // bytes, which is their stored length.
        long length = entry.IsResource || entry.StoredRaw ? entry.Size : entry.TocSize;
        var data = Read(_start + entry.Offset, (int)length);
        if (entry.IsResource || entry.StoredRaw) return data;
        // Reads raw deflate data with no zlib header. The output buffer starts at Size, the
        // expected inflated length.
        using var inflater = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress);
        var output = new MemoryStream((int)entry.Size);
        inflater.CopyTo(output);
        return output.ToArray();
    }

    private void ReadToc()
    {
        // The header is four 32-bit words at offsets 0, 4, 8 and 12: magic, entry count, names
        // table length and encryption word.
        var header = Read(_start, 16);
        if (header.ReadUInt32At(0) != Magic) throw new RpfFormatException("Not an RPF7 archive");
        uint count = header.ReadUInt32At(4), namesLength = header.ReadUInt32At(8), encryption = header.ReadUInt32At(12);
        if (encryption != 0 && encryption != OpenEncryption) throw new RpfEncryptedException("The archive's header is encrypted");
        // These limits keep a corrupt header from asking for a huge buffer. At the most, 1,000,000
        // entries make a 16,000,000-byte TOC.
        if (count == 0 || count > 1_000_000 || namesLength > 64 * 1024 * 1024) throw new RpfFormatException("Bad RPF7 header");
        var toc = Read(_start + 16, (int)(count * 16));
        // Names follow the 16-byte records. With count 3, the TOC spans bytes 16 to 63 and the
        // names start at 64.
        var names = Read(_start + 16 + count * 16, (int)namesLength);
        for (int i = 0; i < count; i++)
        {
            var record = toc.AsSpan(i * 16, 16).ToArray();
            uint second = record.ReadUInt32At(4);
            // Entry 0 is the root and is read at name offset 0. Every other entry takes its name
            // offset from the record's first two bytes.
            string name = NameAt(names, i == 0 ? 0 : BitConverter.ToUInt16(record, 0));
            // This second-word value marks a folder record. Otherwise the top bit splits binary
            // files (bit clear) from resources (bit set).
            if (second == 0x7FFFFF00)
            {
                _entries.Add(new RpfEntry { Index = i, IsDir = true, NameOffset = (int)record.ReadUInt32At(0), FirstChild = (int)record.ReadUInt32At(8), ChildCount = (int)record.ReadUInt32At(12), Name = name, Record = record, TocPos = 16 + i * 16 });
            }
            else if ((second & 0x80000000) == 0)
            {
                ulong bits = BitConverter.ToUInt64(record, 0);
                // The first eight bytes hold the name offset (bits 0-15), the stored size (bits
                // 16-39) and the offset in 512-byte blocks (bits 40-63). A block field of 3 gives
                // byte offset 1536.
                _entries.Add(new RpfEntry { Index = i, NameOffset = (int)(bits & 0xFFFF), TocSize = (long)((bits >> 16) & 0xFFFFFF), Offset = (long)((bits >> 40) & 0xFFFFFF) * 512, Size = record.ReadUInt32At(8), EncryptionFlag = record.ReadUInt32At(12), Name = name, Record = record, TocPos = 16 + i * 16 });
            }
            else
            {
                long size = record[2] | (record[3] << 8) | (record[4] << 16);
                // The three-byte size sits at bytes 2-4 and the block offset at bytes 5-7. The
                // offset's top bit is masked off because that bit is the resource flag.
                long offset = (record[5] | (record[6] << 8) | (record[7] << 16)) & 0x7FFFFF;
                if (size == 0xFFFFFF)
                {
                    // Sizes that do not fit in three bytes are kept in the RSC7 header.
                    var rsc = Read(_start + offset * 512, 16);
                    // The 16 bytes at the resource's offset are read, and bytes 7, 14, 5 and 2
                    // give the size from its lowest byte to its highest.
                    size = (rsc[7] << 0) | (rsc[14] << 8) | (rsc[5] << 16) | (rsc[2] << 24);
                }
                _entries.Add(new RpfEntry { Index = i, IsResource = true, NameOffset = BitConverter.ToUInt16(record, 0), TocSize = size, Size = size, Offset = offset * 512, SystemFlags = record.ReadUInt32At(8), Name = name, Record = record, TocPos = 16 + i * 16 });
            }
        }
    }

    private static string NameAt(byte[] names, int offset)
    {
        // A name offset past the table gives an empty name. A name with no terminator runs to the
        // table's end.
        if (offset >= names.Length) return string.Empty;
        int end = Array.IndexOf(names, (byte)0, offset);
        return System.Text.Encoding.UTF8.GetString(names, offset, (end < 0 ? names.Length : end) - offset);
    }

    private byte[] Read(long position, int length)
    {
        var buffer = new byte[length];
        // Every call seeks first, so instances sharing one stream must not read at the same time.
        // ReadExactly throws if the stream ends early.
        _stream.Position = position;
        _stream.ReadExactly(buffer);
        return buffer;
    }

    public void Dispose()
    {
        if (_ownsStream) _stream.Dispose();
    }
}
