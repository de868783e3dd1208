using CodeWalker.GameFiles;
using System;
using System.IO;
using System.Linq;

namespace App.Notifications
{
    public static class RpfResourceHelpers
    {
        // Resource header magic ("RSC7", little-endian)
        public const uint ResourceMagic = 0x37435352;

        /// <summary>
        /// Extracts an entry from an RPF archive. Resource entries are recompressed
        /// and given a resource header.
        /// </summary>
        public static byte[] ExtractFileOrResource(this RpfFile rpf, RpfFileEntry entry)
        {
            // ExtractFile yields decompressed data for resource entries. It is recompressed and
            // given a header rebuilt from the entry so the bytes stand alone as a resource.
            if (entry is RpfResourceFileEntry resourceEntry)
            {
                // Resource file: Use CodeWalker's native decompression first
                byte[] decompressedData = rpf.ExtractFile(resourceEntry);
                // A failed extraction passes through as null.
                if (decompressedData == null) return null;

                // Recompress and add the resource header
                byte[] compressedData = ResourceBuilder.Compress(decompressedData);
                return ResourceBuilder.AddResourceHeader(resourceEntry, compressedData);
            }
            else
            {
                // Regular file (non-resource): Extract as-is
                return rpf.ExtractFile(entry);
            }
        }

        /// <summary>
        /// Checks if the given byte array starts with the 16-byte resource header.
        /// </summary>
        public static bool HasResourceHeader(byte[] data)
        {
            // BitConverter follows host byte order, so the magic compares correctly on
            // little-endian hosts. The 16-byte minimum requires a whole header, not just the
            // magic.
            return data != null && data.Length >= 16 && BitConverter.ToUInt32(data, 0) == ResourceMagic;
        }

        /// <summary>
        /// Checks if a file path has a resource file extension.
        /// </summary>
        public static bool IsResourceExtension(string path)
        {
            // GetExtension keeps the leading dot, and lowercasing makes the match
            // case-insensitive. A path with no extension gives an empty string and falls to false.
            // A null path throws here.
            string extension = Path.GetExtension(path).ToLowerInvariant();
            return extension switch
            {
                var e when e == BindingMetadata.Messages.kuc() => true,
                var e when e == BindingMetadata.Messages.kud() || e == BindingMetadata.Messages.kue() => true,
                var e when e == BindingMetadata.Messages.kuf() || e == BindingMetadata.Messages.kug() => true,
                var e when e == BindingMetadata.Messages.kuh() => true,
                var e when e == BindingMetadata.Messages.kui() => true,
                var e when e == BindingMetadata.Messages.kuj() => true,
                var e when e == BindingMetadata.Messages.kuk() => true,
                _ => false,
            };
        }

        /// <summary>
        /// Gets the resource type code for a file extension (written after the magic in the 16-byte resource header).
        /// </summary>
        public static uint GetResourceTypeCode(string path)
        {
            // Unknown extensions get type code 0. Keep this list in step with IsResourceExtension,
            // because WrapAsResource only calls this for extensions that list accepts.
            string extension = Path.GetExtension(path).ToLowerInvariant();
            return extension switch
            {
                var e when e == BindingMetadata.Messages.kuc() => 0xA5,
                var e when e == BindingMetadata.Messages.kud() => 0xA5,
                var e when e == BindingMetadata.Messages.kue() => 0xD,
                var e when e == BindingMetadata.Messages.kuf() => 0xA5,
                var e when e == BindingMetadata.Messages.kug() => 0xA5,
                var e when e == BindingMetadata.Messages.kuh() => 43,
                var e when e == BindingMetadata.Messages.kui() => 0x43,
                var e when e == BindingMetadata.Messages.kuj() => 2,
                var e when e == BindingMetadata.Messages.kuk() => 2,
                _ => 0,
            };
        }

        /// <summary>
        /// Compresses a custom/modified file and adds a standard 16-byte CodeWalker resource header.
        /// </summary>
        public static byte[] WrapAsResource(string filePath, byte[] fileData)
        {
            // Null input comes back as an empty array and empty input is returned unchanged, with
            // nothing compressed.
            if (fileData == null || fileData.Length == 0) return fileData ?? System.Array.Empty<byte>();
            if (!IsResourceExtension(filePath)) return fileData;
            
            // If the file already has the resource header, return it directly
            if (HasResourceHeader(fileData)) return fileData;

            try
            {
                uint magic = GetResourceTypeCode(filePath);
                
                // 1. Compress the file data using CodeWalker's compression
                byte[] compressed = ResourceBuilder.Compress(fileData);

                // 2. Build the standard 16-byte GTA V Resource Header
                byte[] outBytes = new byte[compressed.Length + 16];
                // Header layout: bytes 0-3 magic, 4-7 type code, 8-11 and 12-15 the two flag
                // words, payload from 16. For example, a 1,000-byte compressed payload gives a
                // 1,016-byte result.
                Buffer.BlockCopy(BitConverter.GetBytes(ResourceMagic), 0, outBytes, 0, 4); // Magic
                Buffer.BlockCopy(BitConverter.GetBytes(magic), 0, outBytes, 4, 4);     // Type code
                
                // Encode RSC7 flags using CodeWalker's native helper
                uint physicalFlags = RpfResourceFileEntry.GetFlagsFromSize(fileData.Length, 0);
                uint virtualFlags = RpfResourceFileEntry.GetFlagsFromSize(0, magic);
                
                Buffer.BlockCopy(BitConverter.GetBytes(physicalFlags), 0, outBytes, 8, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(virtualFlags), 0, outBytes, 12, 4);
                
                // 3. Copy compressed payload right after the 16-byte header
                Buffer.BlockCopy(compressed, 0, outBytes, 16, compressed.Length);
                
                return outBytes;
            }
            catch
            {
                // On any exception the original bytes come back without a header. Calling
                // HasResourceHeader on the result tells the two cases apart.
                return fileData; // Silent fallback
            }
        }
    }
}
