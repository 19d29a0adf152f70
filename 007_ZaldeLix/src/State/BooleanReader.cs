/*
 * Reads flags one bit at a time, fetching a new byte from the reader on the first call and every
 * eighth after; bit 0 comes first.
 */
namespace ZaldeLix.State {

	public struct BooleanReader {

		public BooleanReader(IReader reader) {
			read = 0;
			pack = 0;
			this.reader = reader;
		}

		public bool Read() {
			int index = ByteIndex;
			if (index == 0) {
				pack = reader.ReadByte();
			}
			++read;
			return BooleanPacker.Get(pack, index);
		}

		private int ByteIndex => read % BooleanPacker.BITS_IN_BYTE;

		private int read;
		private byte pack;
		private IReader reader;

	}

}
