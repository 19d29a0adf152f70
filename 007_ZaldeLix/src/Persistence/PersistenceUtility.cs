using System.IO;

namespace ZaldeLix.Persistence
{
    /// <summary>
    /// Stream helpers shared by the save data and config backends.
    /// </summary>
    public static class PersistenceUtility
    {
        private const int COPY_BUFFER_SIZE = 4096;

        /// <summary>
        /// Copies from the source's current position to its end; neither stream is disposed.
        /// </summary>
        public static void CopyStream(Stream from, Stream to)
        {
            byte[] buffer = new byte[COPY_BUFFER_SIZE];
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320), as used by zip and PNG.
        /// </summary>
        public static class CRC32
        {
            private const uint POLYNOMIAL = 0xEDB88320;
            private static readonly uint[] table = CreateTable();

            private static uint[] CreateTable()
            {
                uint[] result = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint value = i;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        value = (value & 1) != 0 ? (value >> 1) ^ POLYNOMIAL : value >> 1;
                    }
                    result[i] = value;
                }
                return result;
            }

            /// <summary>
            /// Feeds bytes into a running CRC; start with Begin() and close with End().
            /// </summary>
            public static uint Update(uint crc, byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    crc = table[(crc ^ buffer[offset + i]) & 0xFF] ^ (crc >> 8);
                }
                return crc;
            }

            public static uint Begin()
            {
                return 0xFFFFFFFF;
            }

            public static uint End(uint crc)
            {
                return crc ^ 0xFFFFFFFF;
            }

            /// <summary>
            /// Checksums up to length bytes from the stream's current position, leaving the
            /// position after them.
            /// </summary>
            public static uint GetCheckSum(Stream stream, int length)
            {
                uint crc = Begin();
                byte[] buffer = new byte[COPY_BUFFER_SIZE];
                int read;
                while (length > 0 && (read = stream.Read(buffer, 0, System.Math.Min(buffer.Length, length))) > 0)
                {
                    crc = Update(crc, buffer, 0, read);
                    length -= read;
                }
                return End(crc);
            }
        }
    }
}
