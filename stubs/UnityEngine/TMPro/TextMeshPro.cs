// Stand-in for TextMesh Pro (Unity package, namespace TMPro): text holders; preferred size is a rough estimate from
// the character count and font size (no font shaping).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

	public partial class TMP_FontAsset : ScriptableObject { }

	public enum TMP_TextElementType { Character, Sprite }
	public partial struct TMP_CharacterInfo { public TMP_TextElementType elementType; public float scale; public Vector3 bottomLeft, topRight; public int lineNumber; }
	public partial class TMP_TextInfo { public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0]; }

	public abstract partial class TMP_Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public float fontSize { get; set; } = 36f;
		public TMP_FontAsset font { get; set; }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping { get; set; } = true;
		public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
		public int maxVisibleCharacters { get; set; } = 99999;
		public bool isRightToLeftText { get; set; }
		public Material fontSharedMaterial { get; set; }
		public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
		/// <summary>
		/// Only the literal text {0} is replaced, using float.ToString; TextMesh Pro also reads
		/// forms such as {0:2} that set the number of decimal places.
		/// </summary>
		public void SetText(string format, float arg0) => text = format.Replace("{0}", arg0.ToString());
		/// <summary>
		/// This stub does nothing here, so textInfo.characterInfo stays empty; TextMesh Pro builds
		/// the mesh and fills it.
		/// </summary>
		public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
		public Vector2 GetPreferredValues() => GetPreferredValues(text);
		/// <summary>
		/// This stub estimates from character counts, not glyph metrics: for "ab\ncde" at size 36,
		/// the longest line has 3 characters, so the width is 3*36*0.5 = 54 and the height is
		/// 2*36*1.2 = 86.4.
		/// </summary>
		public Vector2 GetPreferredValues(string text)
		{
			var lines = (text ?? "").Split('\n');
			int longest = 0; foreach (var l in lines) longest = Mathf.Max(longest, l.Length);
			return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
		}
		public float preferredWidth => GetPreferredValues().x;
		public float preferredHeight => GetPreferredValues().y;
	}

	public partial class TextMeshProUGUI : TMP_Text { }
	public partial class TextMeshPro : TMP_Text { }
}
