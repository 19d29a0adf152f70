/*
 * Adapts a System.IO.BinaryReader to the Reader base class, so state is read as the primitives
 * that BinaryReader decodes from the stream. Each typed ReadXxxInternal override forwards straight
 * to the matching BinaryReader call, while the byte and char array overloads defer to the base
 * implementation. CanRead and Position give exact answers only for seekable streams, and Dispose
 * disposes the underlying stream.
 */
using System;
using System.IO;
using System.Text;

namespace ZaldeLix.State
{
    public class BinaryStateReader : Reader, IDisposable
    {
        /// <summary>
        /// The reader's base stream, kept so that Position, CanRead and Dispose can query it
        /// directly.
        /// </summary>
        protected Stream baseStream;
        protected BinaryReader reader;

        public override long Position
        {
            get
            {
                if (baseStream.CanSeek)
                {
                    return baseStream.Position;
                }
                // -1 marks an unknown position on a stream that cannot seek.
                return -1;
            }
        }

        /// <summary>
        /// Defaults to UTF-8, which governs how ReadChar and ReadString decode text.
        /// </summary>
        public BinaryStateReader(Stream stream) : this(new BinaryReader(stream, Encoding.UTF8)) { }

        public BinaryStateReader(Stream stream, Encoding encoding) : this(new BinaryReader(stream, encoding)) { }

        public BinaryStateReader(BinaryReader reader)
        {
            this.reader = reader;
            this.baseStream = reader.BaseStream;
        }

        protected override bool CanRead(int byteCount)
        {
            // On a seekable stream this checks that byteCount more bytes exist: at position 10 of
            // length 12, 2 bytes can be read but 4 cannot. A readable stream that cannot seek
            // always answers true, so a short read surfaces later as an EndOfStreamException from
            // BinaryReader.
            return baseStream.CanRead && (!baseStream.CanSeek || baseStream.Position + byteCount <= baseStream.Length);
        }

        protected override bool ReadBooleanInternal()
        {
            return reader.ReadBoolean();
        }

        protected override byte ReadByteInternal()
        {
            return reader.ReadByte();
        }

        protected override char ReadCharInternal()
        {
            return reader.ReadChar();
        }

        protected override decimal ReadDecimalInternal()
        {
            return reader.ReadDecimal();
        }

        protected override double ReadDoubleInternal()
        {
            return reader.ReadDouble();
        }

        protected override short ReadInt16Internal()
        {
            return reader.ReadInt16();
        }

        protected override int ReadInt32Internal()
        {
            return reader.ReadInt32();
        }

        protected override long ReadInt64Internal()
        {
            return reader.ReadInt64();
        }

        protected override sbyte ReadSByteInternal()
        {
            return reader.ReadSByte();
        }

        protected override float ReadSingleInternal()
        {
            return reader.ReadSingle();
        }

        protected override string ReadStringInternal()
        {
            // BinaryReader strings carry a 7-bit encoded length prefix, so the data must have been
            // written in the matching BinaryWriter format.
            return reader.ReadString();
        }

        protected override ushort ReadUInt16Internal()
        {
            return reader.ReadUInt16();
        }

        protected override uint ReadUInt32Internal()
        {
            return reader.ReadUInt32();
        }

        protected override ulong ReadUInt64Internal()
        {
            return reader.ReadUInt64();
        }

        protected override void ReadInternal(byte[] buffer)
        {
            // Array reads use the base class's implementation rather than BinaryReader.
            base.ReadInternal(buffer);
        }

        protected override int ReadInternal(byte[] buffer, int index, int count)
        {
            return base.ReadInternal(buffer, index, count);
        }

        protected override int ReadInternal(char[] buffer, int index, int count)
        {
            return base.ReadInternal(buffer, index, count);
        }

        public void Dispose()
        {
            // Disposes the stream rather than the BinaryReader, which closes the stream for any
            // other holder as well.
            baseStream.Dispose();
        }
    }
}
