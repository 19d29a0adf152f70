using System;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// When a binding applies: in the editor, at runtime, or both.
	/// </summary>
	[Flags]
	public enum PlayTime
	{
		EditorTime = 1 << 0,
		Runtime = 1 << 1,
		Default = EditorTime | Runtime
	}
}
