/*
 * Serializable description of one animator state transition: a transition hash plus a duration
 * normalized to the origin state's length. Two instances are equal when both fields match exactly,
 * and null only equals null.
 */
using UnityEngine;
using System;
using ZaldeLix.Utility;

namespace ZaldeLix.Identifiable
{
	/// <summary>
	/// Stores transition information, similar to AnimatorStateTransition
	/// </summary>
	[Serializable]
	public class AnimatorTransition : IEquatable<AnimatorTransition>
	{
		[Tooltip("The hash of the state animator state transition that this object represents.")]
		public int transitionID;

		[Tooltip("The normalized duration of the transition represented by this object. One means the entire duration of the origin state.")]
		public float transitionNormalizedDuration;

		private void Reset()
		{
			this.transitionID = 0;
			this.transitionNormalizedDuration = 0.0f;
		}

		private void OnValidate()
		{
			// Bounds the duration from below through MathUtility before it is stored back.
			this.transitionNormalizedDuration = MathUtility.ClampPositiveOrZero(transitionNormalizedDuration);
		}

		public bool Equals(AnimatorTransition other)
		{
			return Equals(this, other);
		}

		private static bool Equals(AnimatorTransition a, AnimatorTransition b)
		{
			// Casting to object forces a reference comparison, so the same instance, or two nulls,
			// are equal without reading any field.
			if ((object)a == b)
				return true;

			if (a == null || b == null)
				return false;

			// The float is compared exactly, so 0.5f and 0.50001f count as different transitions.
			return
				a.transitionID == b.transitionID &&
				a.transitionNormalizedDuration == b.transitionNormalizedDuration;
		}
	}
}
