namespace ZaldeLix.State {

	/// <summary>
	/// An object that writes its runtime state to a writer and restores it from a reader.
	/// </summary>
	public interface IState {

		void GetState(IWriter writer);
		void SetState(IReader reader);

	}

}
