/*
 * Writes state into a MemoryStream and returns its entire contents as bytes or as Base64, the form
 * MemoryStreamStateReader accepts.
 */
using System;
using System.IO;

namespace ZaldeLix.State {

	public class MemoryStreamStateWriter : BinaryStateWriter {

		public MemoryStreamStateWriter() : this(new MemoryStream()) { }

		public MemoryStreamStateWriter(MemoryStream memoryStream) : base(new BinaryWriter(memoryStream)) {
			this.memoryStream = memoryStream;
		}

		public byte[] ToArray() => memoryStream.ToArray();

		public string ToBase64String() => Convert.ToBase64String(ToArray());

		private MemoryStream memoryStream;

	}

}
