/*
 * Fades a chain of child Images in one after another, or back out, to show how far a process has
 * got. Setting Progress or calling MarkDone picks a target image. Each Update then fades the
 * current image toward opaque or transparent and, once it gets there, steps one image toward the
 * target. When the target is reached, the stored callback runs. Each image takes duration divided
 * by (child count minus one) seconds to fade fully, timed with unscaled time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class FadePath : MonoBehaviour
{
	public float duration;
	
	private Image[] path;
	private int index;
	private int targetIndex;
	private bool isFading;
	private float progress;
	private Action callback;
	
	private float StepSpeed => 1f / StepDuration;
	private float StepDuration => duration / (path.Length - 1);
	public float Progress
	{
		get => progress;
		set
		{
			if (progress != value)
			{
				progress = value;
				// Example: with 5 images, progress 0.5 gives floor(2.5) - 2 = 0, so only the first
				// image ends up shown.
				targetIndex = Mathf.FloorToInt(path.Length * progress) - 2;
				isFading = true;
			}
		}
	}

	private void Awake()
	{
		var pathRoot = GetComponent<Transform>();
		if (pathRoot.childCount < 2)
		{
			this.Error("Path is too short!");
		}
		path = new Image[pathRoot.childCount];
		for (var i = 0; i < path.Length; i++)
		{
			path[i] = pathRoot.GetChild(i).GetComponent<Image>();
			if (path[i] == null)
			{
				this.Error("{0} does not contain image!", pathRoot.GetChild(i));
			}
		}

		// -1 means no image is lit yet, so the first step lands on image 0.
		index = -1;
		targetIndex = -1;
	}

	private void Update()
	{
		UpdatePath();
	}

	public void MarkDone(Action callback)
	{
		this.callback = callback;
		targetIndex = path.Length - 1;
		isFading = true;
	}

	private void UpdatePath()
	{
		if (!isFading) return;

		//Which alpha value to move towards?
		var target = targetIndex < index ? 0 : 1;

		//Which image to fade?
		if (!IsIndexWithinBounds(index) || path[index].color.a == target)
		{
			var direction = Math.Sign(targetIndex - index);

			if (direction == 0)
			{
				//We are done fading!
				isFading = false;
				InvokeCallback();
				return;
			}

			//Go to the next or previous image!
			index = index + direction;
		}

		//Fade towards the target alpha!
		if (IsIndexWithinBounds(index))
		{
			var color = path[index].color;
			color.a = Mathf.MoveTowards(color.a, target, Time.unscaledDeltaTime * StepSpeed);
			path[index].color = color;
		}
	}

	private bool IsIndexWithinBounds(int index)
	{
		return 0 <= index && index < path.Length;
	}

	private void InvokeCallback()
	{
		var prev = callback;
		if (prev != null)
		{
			callback = null;
			prev();
		}
	}
}
