/*
 * Holds a static, settable marker naming the kind of texture asset expected next.
 */
using UnityEditor;
using UnityEngine;

public static class TextureImport
{
	public enum TextureAsset
	{
		None,
		TwoAndAHalfDimension,
		Atlas,
	}

	public static TextureAsset NextAsset { get; set; } = TextureAsset.None;
}
