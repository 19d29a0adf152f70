/*
 * Adapts the abstract Writer to a BinaryWriter. Each typed WriteInternal override passes its value
 * straight to the wrapped BinaryWriter, so the byte layout is BinaryWriter's own: little-endian
 * numbers and length-prefixed strings. The underlying stream is taken from that writer at
 * construction and serves both Position and Dispose.
 */
using System;
using System.IO;
using System.Text;

namespace ZaldeLix.State {

	public class BinaryStateWriter : Writer, IDisposable {

		/// <summary>
		/// Strings and chars are encoded as UTF-8 unless the other constructor supplies an
		/// encoding.
		/// </summary>
		public BinaryStateWriter(Stream output)
			: this(new BinaryWriter(output, Encoding.UTF8)) { }

		public BinaryStateWriter(Stream output, Encoding encoding)
			: this(new BinaryWriter(output, encoding)) { }

		public BinaryStateWriter(BinaryWriter writer) {
			this.writer = writer;
			baseStream = writer.BaseStream;
		}

		protected override void WriteInternal(uint value) => writer.Write(value);
		/// <summary>
		/// The string goes out as a 7-bit encoded byte length followed by its encoded bytes, the
		/// layout BinaryReader.ReadString expects.
		/// </summary>
		protected override void WriteInternal(string value) => writer.Write(value);
		protected override void WriteInternal(sbyte value) => writer.Write(value);
		protected override void WriteInternal(int value) => writer.Write(value);
		protected override void WriteInternal(decimal value) => writer.Write(value);
		protected override void WriteInternal(byte[] buffer) => writer.Write(buffer);
		protected override void WriteInternal(bool value) => writer.Write(value);
		protected override void WriteInternal(short value) => writer.Write(value);
		protected override void WriteInternal(byte value) => writer.Write(value);
		protected override void WriteInternal(char value) => writer.Write(value);
		protected override void WriteInternal(char[] buffer) => writer.Write(buffer);
		protected override void WriteInternal(long value) => writer.Write(value);
		protected override void WriteInternal(float value) => writer.Write(value);
		protected override void WriteInternal(ushort value) => writer.Write(value);
		protected override void WriteInternal(ulong value) => writer.Write(value);
		protected override void WriteInternal(double value) => writer.Write(value);
		protected override void WriteInternal(byte[] buffer, int index, int count)
			=> writer.Write(buffer, index, count);
		protected override void WriteInternal(char[] buffer, int index, int count)
			=> writer.Write(buffer, index, count);

		public void Dispose() => baseStream.Dispose();

		/// <summary>
		/// Yields -1 for a stream that cannot seek, instead of reading Stream.Position, which would
		/// throw.
		/// </summary>
		protected override long Position =>
			baseStream.CanSeek ? baseStream.Position : -1;

		Stream baseStream;
		BinaryWriter writer;

	}
}
