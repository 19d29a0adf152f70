namespace ZaldeLix.State {

	public partial class ReferenceStateLimit {

		/// <summary>
		/// Refills this limit from a save chunk's stored limit.
		/// </summary>
		public void Read(StateLimit limit) {
			Index = limit.index;
			Count = limit.count;
		}

	}

}
