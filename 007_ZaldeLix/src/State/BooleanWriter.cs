using System;

namespace ZaldeLix.State {

	public struct BooleanWriter : IDisposable {

		public BooleanWriter(IWriter writer) {
			pack = 0;
			written = 0;
			this.writer = writer;
		}

		/// <summary>
		/// Flushes a full byte only when the ninth, seventeenth, etc. value arrives, so the last
		/// byte waits for Close.
		/// </summary>
		public void Write(bool value) {
			int index = ByteIndex;
			// If we're writing a value and we've already packed a byte fully, write it to the underlying
			// writer, and leave the remainder for a subsequent write operation.
			if (index == 0 && written > 0) {
				writer.Write(pack);
				pack = 0;
			}
			pack = BooleanPacker.Set(pack, index, value);
			++written;
		}

		/// <summary>
		/// Must be called, or the final partly filled byte is never written.
		/// </summary>
		public void Close() {
			if (written > 0) {
				writer.Write(pack);
				// In case we're misused afterwards.
				this.writer = null;
				written = 0;
			}
		}

		public void Dispose() {
			Close();
		}

		private int ByteIndex => written % BooleanPacker.BITS_IN_BYTE;

		private int written;
		private byte pack;
		private IWriter writer;

	}

}
