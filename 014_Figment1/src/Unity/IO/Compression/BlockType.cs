/*
 * Compressed-block kinds numbered as in DEFLATE: 0 stored, 1 fixed codes, 2 dynamic codes.
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        Uncompressed = 0,
        Static = 1,
        Dynamic = 2,
    }
}
