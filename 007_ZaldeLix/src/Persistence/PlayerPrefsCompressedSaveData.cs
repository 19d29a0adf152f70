/*
 * Adds Deflate compression around the PlayerPrefs storage of the base class. SaveOverwriteAsync
 * compresses the payload before handing it to the base save. LoadAsync fetches the stored bytes
 * through the base Load, decompresses them and returns a rewound stream. The header index stays
 * uncompressed, because only the payload stream passes through Deflate.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZaldeLix.Async;

namespace ZaldeLix.Persistence
{
    public class PlayerPrefsCompressedSaveData : PlayerPrefsSaveData
    {
        public PlayerPrefsCompressedSaveData(string gameName, int version) : base(gameName, version)
        {
        }
        public override AsyncResult<bool> SaveOverwriteAsync(SaveDataHeader header, MemoryStream stream)
        {
            // Half the input capacity is only a starting size, e.g. 1024 gives 512, and the stream
            // grows as needed. Copying starts at the input's current Position, so callers must
            // rewind it first.
            MemoryStream outStream = new MemoryStream(stream.Capacity / 2);

            // Disposing the DeflateStream writes the final compressed block, and leaveOpen true
            // keeps outStream usable afterwards.
            using (DeflateStream deflateStream = new DeflateStream(outStream, CompressionLevel.Fastest, true))
            {
                stream.CopyTo(deflateStream);
            }

            return base.SaveOverwriteAsync(header, outStream);
        }

        public override AsyncResult<MemoryStream> LoadAsync(string identifier)
        {
            // Waits on the RunMainThread result of Load. Null means a missing entry or undecodable
            // data.
            var stream = SemaphoreAsyncResult<MemoryStream>.RunMainThread(() => Load(identifier)).WaitResult();

            if (stream == null)
            {
                return new InstantAsyncResult<MemoryStream>(null);
            }

            MemoryStream outStream = new MemoryStream(stream.Capacity * 2);

            using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress, true))
            {
                deflateStream.CopyTo(outStream);
            }
            
            stream.Dispose();

            // Rewound so callers read the decompressed data from the start.
            outStream.Position = 0;

            return new InstantAsyncResult<MemoryStream>(outStream);
        }

        /// <summary>
        /// Round-trip check: decompresses stream, compares it byte by byte with original, and
        /// leaves stream rewound.
        /// </summary>
        private bool VerifyData(MemoryStream stream, MemoryStream original)
        {
            stream.Position = 0;
            original.Position = 0;

            MemoryStream outStream = new MemoryStream(stream.Capacity * 2);

            using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress, true))
            {
                deflateStream.CopyTo(outStream);
            }

            outStream.Position = 0;
            stream.Position = 0;

            byte[] originalBytes = original.ToArray();
            byte[] decompressedBytes = outStream.ToArray();

            return originalBytes.SequenceEqual(decompressedBytes);
        }
    }
}
