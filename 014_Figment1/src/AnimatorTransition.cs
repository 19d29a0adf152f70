/*
 * Serializable pair of a transition ID and a normalized duration, equal to another instance when
 * both fields match.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

[Serializable]
public sealed class AnimatorTransition : IEquatable<AnimatorTransition>
{
    public int transitionID;
    public float transitionNormalizedDuration;

    #region IEquatable
    public bool Equals(AnimatorTransition other)
    {
        return Equals(this, other);
    }

    private static bool Equals(AnimatorTransition a, AnimatorTransition b)
    {
        // The float is compared with ==, so the durations must match exactly with no tolerance.
        return a.transitionID == b.transitionID
               && a.transitionNormalizedDuration == b.transitionNormalizedDuration;
    }
    #endregion
}
