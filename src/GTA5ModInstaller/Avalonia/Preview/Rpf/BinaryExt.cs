/*
 * Reads little-endian unsigned 32-bit values from byte arrays at given offsets.
 */
using System;
using System.Buffers.Binary;

namespace GTA5ModInstaller.Avalonia.Preview.Rpf;

internal static class BinaryExt
{
    /// <summary>
    /// Throws when fewer than four bytes follow off.
    /// </summary>
    public static uint ReadUInt32At(this byte[] b, int off) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(off));
}
