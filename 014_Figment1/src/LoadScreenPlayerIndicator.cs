/*
 * Positions a UI marker along a bezier trail: setting T moves it to that distance-normalized point
 * of the assigned renderer's line, and Alpha reads or writes its CanvasGroup.
 */
using UnityEngine;
using ZaldeLix.Utility;

[RequireComponent (typeof(CanvasGroup))]
public sealed class LoadScreenPlayerIndicator : MonoBehaviour, ITInterpolatee
{
	public CanvasGroup canvasGroup;
	public float moveDuration;
	public ExtendedCurve moveInterpolation;

	private UIBezierTrailRenderer bezierRenderer;
	private float t;
	public bool instantMove = false;


	public float T
	{
		get => t;
		set
		{
			t = value;
			UpdatePosition();
		}
	}
	
	/// <summary>
	/// Progress per second; a moveDuration of 2 gives 0.5, so T crosses the whole path in 2
	/// seconds.
	/// </summary>
	public float MoveSpeed => 1f / moveDuration;

	public float Alpha
	{
		get => canvasGroup != null ? canvasGroup.alpha : 1;
		set
		{
			if (canvasGroup != null)
			{
				canvasGroup.alpha = value;
			}
		}
	}
	
	public UIBezierTrailRenderer BezierRenderer
	{
		get => bezierRenderer;

		set => bezierRenderer = value;
	}

	private void Reset()
	{
		LoadCanvasGroup();
	}

	private void LoadCanvasGroup()
	{
		if (canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
	}

	private void UpdatePosition()
	{
		if (bezierRenderer != null)
		{
			if (instantMove)
			{
				// Instant moves ignore t and snap to the path end, which is 0 when the path is
				// reversed.
				var instantT = bezierRenderer.Reversed ? 0f : 1f;
				transform.position = bezierRenderer.bezierLine.GetDistanceNormalizedPosition(instantT);
			}
			else
			{
				transform.position = bezierRenderer.bezierLine.GetDistanceNormalizedPosition(t);
			}
		}
	}
}
