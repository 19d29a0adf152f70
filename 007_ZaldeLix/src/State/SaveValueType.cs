namespace ZaldeLix.State {

	/// <summary>
	/// The tag byte written before each value (and its count) in a state stream.
	/// </summary>
	public enum SaveValueType {
		Bool,
		Byte,
		SByte,
		Char,
		Short,
		UShort,
		Int,
		UInt,
		Long,
		ULong,
		Float,
		Double,
		Decimal,
		String,
		Vector2,
		Vector3,
		Vector4,
		Quaternion,
		Color,
		ColorHDR,
		Rect,
		Matrix,
		Type
	}

}
