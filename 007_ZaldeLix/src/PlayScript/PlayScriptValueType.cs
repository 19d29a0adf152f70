/*
 * Flag set of PlayScript value types; e.g. Int | Float is 0x06.
 */
using System;

namespace ZaldeLix.PlayScript
{
	[Flags]
	public enum PlayScriptValueType
	{
		None = 0,
		Bool = 0x01,
		Int = 0x02,
		Float = 0x04,
		Vector2 = 0x08,
		Vector3 = 0x10,
        Vector4 = 0x20,
	}
}
