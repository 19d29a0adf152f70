// Stand-in for UnityEngine.GUI and GUILayout (Unity engine: immediate-mode GUI): holds colour and skin; draws nothing, controls return their input.
namespace UnityEngine
{
	public partial class GUIContent
	{
		public GUIContent() { }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public string tooltip { get; set; } = "";
		public Texture image { get; set; }
		/// <summary>
		/// Each read builds a new instance. Unity keeps a single shared static GUIContent.none.
		/// </summary>
		public static GUIContent none => new GUIContent();
	}

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public partial class GUIContent
	{
		public GUIContent(string text) { this.text = text; }
		public string text { get; set; }
	}

	public partial class GUIStyle
	{
		/// <summary>No font is measured here: the size of empty content.</summary>
		public Vector2 CalcSize(GUIContent content) => Vector2.zero;

	}

	public partial class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle();
	}

	public static partial class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
	}

	public static partial class GUILayout
	{
		public static void Label(string text) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
	}
}
