/*
 * Holds one archive entry's parsed fields, name and raw record bytes; all are init-only, so they
 * are fixed once the object is built.
 */
using System;

namespace GTA5ModInstaller.Avalonia.Preview.Rpf
{
    public sealed class RpfEntry
    {
        public int Index { get; init; }
        public bool IsDir { get; init; }
        public int FirstChild { get; init; }
        public int ChildCount { get; init; }
        public int NameOffset { get; init; }
        public long Offset { get; init; }
        public long TocSize { get; init; }
        public long Size { get; init; }
        public bool IsResource { get; init; }
        public uint SystemFlags { get; init; }
        public uint EncryptionFlag { get; init; }
        public long TocPos { get; init; }

        /// <summary>
        /// True only for a non-resource entry whose TocSize is zero; a resource entry never counts
        /// as raw.
        /// </summary>
        public bool StoredRaw => !IsResource && TocSize == 0L;

        /// <summary>
        /// Directories and resources always give false; for files, EncryptionFlag must be exactly
        /// 1, so any other nonzero value also gives false.
        /// </summary>
        public bool IsEncrypted => !IsDir && !IsResource && EncryptionFlag == 1u;

        public string Name { get; init; } = "";

        public byte[] Record { get; init; } = Array.Empty<byte>();
    }
}
