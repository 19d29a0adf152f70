using ZaldeLix.State;

namespace ZaldeLix.Utility.Randomness
{
	/// <summary>
	/// A random source whose position can be saved and restored.
	/// </summary>
	public interface IRandom : IState
	{
		ulong GetULong ();

		double GetDouble ();

		float GetFloat ();

		bool GetBool ();
	}
}
