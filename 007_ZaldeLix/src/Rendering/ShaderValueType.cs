namespace ZaldeLix.Rendering
{
	/// <summary>
	/// Kind of a recorded shader property value; saved as one byte.
	/// </summary>
	public enum ShaderValueType : byte
	{
		None,
		Color,
		Float,
		Int,
		Matrix,
		Texture,
		Vector
	}
}
