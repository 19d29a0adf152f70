/*
 * Drives letterbox bars by splitting flexible layout height between a middle child and two bar
 * children. It raises CoverChanged when the rounded-up target changes, and only the cover amount
 * is saved.
 */
using System;
using ZaldeLix.Identifiable;
using ZaldeLix.LegacyManagers;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.UI;

public sealed class BlackBars : ErrorLessStateBehaviour
{
	private LayoutElement visible;

	private LayoutElement[] bars;

	private float cover;

	private float lastTarget = -1f;

	public event Action<float> CoverChanged;

	public float Cover => cover;

	public float LastTarget => lastTarget;

	private void Awake()
	{
		Transform transform = GetComponent<Transform>();
		visible = transform.GetChild(1).GetComponent<LayoutElement>();
		bars = new LayoutElement[2]
		{
			transform.GetChild(0).GetComponent<LayoutElement>(),
			transform.GetChild(2).GetComponent<LayoutElement>()
		};
	}

	public void SetCover(float cover, float targetT)
	{
		// Cover 0.4 leaves 0.6 for the visible area and gives each bar 0.2.
		visible.flexibleHeight = 1f - cover;
		for (int i = 0; i < bars.Length; i++)
		{
			bars[i].flexibleHeight = cover / bars.Length;
		}
		// Rounding up maps any target above 0, up to 1, to 1, so the event fires on changes such
		// as 0 to 1 rather than on each intermediate value. lastTarget starts at -1, so the first
		// call raises it whenever a listener exists.
		targetT = Mathf.Ceil(targetT);
		if (targetT != lastTarget && this.CoverChanged != null)
		{
			this.CoverChanged(targetT);
		}
		this.cover = cover;
		lastTarget = targetT;
	}

	public override void SetState(IReader reader)
	{
		if (reader.ReadBoolean())
		{
			cover = 0f;
		}
		else
		{
			cover = reader.ReadSingle();
		}
		SetCover(cover, cover);
	}

	public override void GetState(IWriter writer)
	{
		// A zero cover is saved as the flag alone, with no float.
		bool noCover = cover == 0f;
		writer.Write(noCover);
		if (!noCover)
		{
			writer.Write(cover);
		}
	}

	private void OnDestroy()
	{
		IdentifiableManager.Remove(this);
	}
}
