namespace ZaldeLix.Utility
{
	/// <summary>
	/// Space a colour is converted to for blending; Rgba keeps the channels as they are.
	/// </summary>
	public enum ColorSpace
	{
		Rgba,
		Hsva,
		Hsla
	}
}
