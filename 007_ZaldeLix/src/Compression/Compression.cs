/*
 * Converts strings to UTF-8 bytes and back. CompressAsync runs the same Compress call through
 * SemaphoreAsyncResult and hands back its AsyncResult, so both paths produce identical bytes.
 */
using System.Text;
using ZaldeLix.Async;
using UnityEngine;

namespace ZaldeLix.Compression {
    public static class Compression
    {
        public static AsyncResult<byte[]> CompressAsync(string value)
        {
            return SemaphoreAsyncResult<byte[]>.Run(() => { return Compress(value); });
        }

        public static byte[] Compress(string value)
        {
            return System.Text.Encoding.UTF8.GetBytes(value);
        }

        public static string Decompress(byte[] value)
        {
            return System.Text.Encoding.UTF8.GetString(value);
        }
    }
}
