using System;
using System.IO;

namespace ZaldeLix.Persistence
{
    /// <summary>
    /// A write-only stream that passes every byte on to an inner stream and keeps a CRC-32 of all
    /// bytes written so far. Disposing it disposes the inner stream.
    /// </summary>
    public class Crc32WriteStream : Stream
    {
        private readonly Stream stream;
        private uint crc = PersistenceUtility.CRC32.Begin();

        public Crc32WriteStream(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The checksum of the bytes written up to now.
        /// </summary>
        public uint Value
        {
            get { return PersistenceUtility.CRC32.End(crc); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            crc = PersistenceUtility.CRC32.Update(crc, buffer, offset, count);
            stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return stream.Length; } }

        public override long Position
        {
            get { return stream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
