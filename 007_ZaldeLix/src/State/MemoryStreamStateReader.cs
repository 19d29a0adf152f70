/*
 * Builds a BinaryStateReader over an in-memory stream filled from a byte array or a Base64 string.
 */
using System;
using System.IO;

namespace ZaldeLix.State {

	public class MemoryStreamStateReader : BinaryStateReader {

		public MemoryStreamStateReader() : this(new MemoryStream()) { }

		public MemoryStreamStateReader(byte[] data) : this(FromByteArray(data)) { }

		public MemoryStreamStateReader(MemoryStream memoryStream) : base(new BinaryReader(memoryStream)) {}

		private static MemoryStream FromByteArray(byte[] data) {
			var stream = new MemoryStream();
			stream.Write(data, 0, data.Length);
			// Rewinds after copying so reading starts at the first byte rather than at the end of
			// the data.
			stream.Position = 0;
			return stream;
		}

		public static MemoryStreamStateReader FromBase64String(string data) {
			return new MemoryStreamStateReader(Convert.FromBase64String(data));
		}

	}

}
