/*
 * Rotation sense as +1 or -1, usable directly as a sign.
 */
namespace ZaldeLix
{
	public enum RotationDirection
	{
		Clockwise = 1,
		CounterClockwise = -1,
	}
}
