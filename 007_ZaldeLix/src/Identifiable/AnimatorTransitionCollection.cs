/*
 * Serializable array wrapper for AnimatorTransition items, with an indexer and a length that read
 * the array directly. Equality is reference identity or element-wise comparison of the two arrays.
 */
using UnityEngine;
using System;
using ZaldeLix.Utility;

namespace ZaldeLix.Identifiable
{
	/// <summary>
	/// Container for animator state transitions
	/// </summary>
	[Serializable]
	public class AnimatorTransitionCollection : IEquatable<AnimatorTransitionCollection>
	{
		[Tooltip("Array of transitions this collection contains.")]
		public AnimatorTransition[] transitions;

		/// <summary>
		/// Both accessors go straight to the array, so a null array or an index outside 0..Length-1
		/// throws.
		/// </summary>
		public AnimatorTransition this[int i] { get { return transitions[i]; } set { transitions[i] = value; } }

		public int Length { get { return transitions.Length; } }

		public bool Equals(AnimatorTransitionCollection other)
		{
			return Equals(this, other);
		}

		private static bool Equals(AnimatorTransitionCollection a, AnimatorTransitionCollection b)
		{
			// No == overload is declared, so this is a reference check; the same instance, or two
			// nulls, are equal.
			if (a == b)
				return true;

			if (a == null || b == null)
				return false;

			// Element comparison is left to ArrayUtility.Equals.
			return ArrayUtility.Equals(a.transitions, b.transitions);
		}
	}
}
