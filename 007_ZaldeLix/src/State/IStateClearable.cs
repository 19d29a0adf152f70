namespace ZaldeLix.State {

	/// <summary>
	/// An owner of saved state that can drop it, back to a fresh game.
	/// </summary>
	public interface IStateClearable {

		void ClearState();

	}

}
