/*
 * Mirrors one string onto several TextMeshPro labels. Reads come from the first label, and writes
 * go to every non-null label.
 */
using UnityEngine;
using TMPro;

public sealed class SubtitleText : MonoBehaviour
{
	public TextMeshProUGUI[] texts;

	public string Text
	{
		get
		{
			if(texts != null && texts.Length > 0 && texts[0] != null)
			{
				return texts[0].text;
			}

			// Null when there is no usable first label, so callers treat that as no subtitle.
			return null;
		}
		set
		{
			if(texts != null)
			{
				for(var i = 0; i < texts.Length; i++)
					if(texts[i] != null)
					{
						texts[i].text = value;
					}
			}
		}
	}
}
