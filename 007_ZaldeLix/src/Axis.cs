/*
 * Picks one of three axes, in either local or world space.
 */
namespace ZaldeLix
{
	public enum Axis
	{
		LocalXAxis,
		LocalYAxis,
		LocalZAxis,
		WorldXAxis,
		WorldYAxis,
		WorldZAxis,
	}
}
