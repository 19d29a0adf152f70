namespace ZaldeLix.State {

	/// <summary>
	/// The byte range [Index, Index + Count) of one saved state inside a shared stream. A reference
	/// type, so a reader holding it follows each refill.
	/// </summary>
	public partial class ReferenceStateLimit {

		public long Index { get; set; }
		public long Count { get; set; }

		public ReferenceStateLimit() { }

		public ReferenceStateLimit(long index, long count) {
			Index = index;
			Count = count;
		}

	}

}
