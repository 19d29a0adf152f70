/*
 * Groups SubtitleText components, exposes their text by index, and raises an event whenever one is
 * set. The event's bool reports whether any subtitle still holds non-empty text.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;

public sealed class SubtitleContainer : MonoBehaviour
{
	public SubtitleText[] subtitles;
	private SafeAction<bool> onSubtitleStateChanged = new SafeAction<bool>();
	public event Action<bool> OnSubtitleStateChanged
	{
		add => onSubtitleStateChanged.Subscribe(value);
		remove => onSubtitleStateChanged.Unsubscribe(value);
	}

	public bool SubtitlesInUse
	{
		get
		{
			// True as soon as one subtitle has non-empty text; null or empty text counts as
			// unused.
			for (var i = 0; i < subtitles.Length; i++)
			{
				if(!string.IsNullOrEmpty(subtitles[i].Text))
				{
					return true;
				}
			}
			return false;
		}
	}

	public int Count => subtitles != null ? subtitles.Length : 0;

	public string this[int index]
	{
		get => subtitles[index].Text;
		set
		{
			subtitles[index].Text = value;
			// Raised after every set, even when the text is unchanged, carrying the recomputed
			// in-use flag.
			onSubtitleStateChanged.Invoke(SubtitlesInUse);
		}
	}
}
