/*
 * Chooses decompressing or compressing, with Decompress as the zero default.
 */
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1,
    }
}
