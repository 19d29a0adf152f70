/*
 * Confines reads to a window of the stream described by Limit.
 */
using System.IO;
using System.Text;

namespace ZaldeLix.State {

	public class LimitedMemoryStreamReader : BinaryStateReader {

		public ReferenceStateLimit Limit { get; private set; }

		public LimitedMemoryStreamReader(Stream stream, Encoding encoding, ReferenceStateLimit limit)
			: base(stream, encoding) {
			Limit = limit;
		}

		public LimitedMemoryStreamReader(Stream stream, ReferenceStateLimit limit)
			: base(stream) {
			Limit = limit;
		}

		protected override bool CanRead(int byteCount) {
			// Compares against the absolute stream position, so Index 10 and Count 4 allow reads
			// ending at position 14 at most.
			return base.CanRead(byteCount) && baseStream.Position + byteCount <= (Limit.Index + Limit.Count);
		}

	}
}
