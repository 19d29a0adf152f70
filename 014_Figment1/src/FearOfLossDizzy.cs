/*
 * Shows star and trail effects while the animator is in its Dizzy state. Entering that state
 * enables the star and trail renderers in pairs, up to the shorter array, and drives the
 * interpolator to 1. Leaving drives it to 0, and the renderers are hidden only when the
 * interpolator reports reaching that backward end.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class FearOfLossDizzy : MonoBehaviour
{
	private void Start()
	{
		interpolator.OnStateChanged += HandleStateChanged;

		animator.AddStateEnterListener("Dizzy", StartDizzy);
		animator.AddStateExitListener("Dizzy", StopDizzy);
	}

	private void HandleStateChanged(TInterpolator changedInterpolator, TInterpolatorState state)
	{
		switch (state)
		{
			case TInterpolatorState.BackwardsReached:
			{
				for (int i = 0; i < starRenderers.Length && i < trailRenderers.Length; i++)
				{
					starRenderers[i].enabled = false;
					trailRenderers[i].enabled = false;
				}
				break;
			}

			default:
			{
				break;
			}
		}
	}

	private void StartDizzy()
	{

		for (int i = 0; i < starRenderers.Length && i < trailRenderers.Length; i++)
		{
			starRenderers[i].enabled = true;
			trailRenderers[i].enabled = true;
		}

		interpolator.SetTarget(1.0f);
	}

	private void StopDizzy()
	{
		interpolator.SetTarget(0.0f);
	}

	public ControlledAnimator animator;
	public TInterpolator interpolator;
	public MeshRenderer[] starRenderers;
	public TrailRenderer[] trailRenderers;
}
