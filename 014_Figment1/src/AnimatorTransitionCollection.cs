using System;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Serializable array of AnimatorTransition with index and length pass-throughs. Two collections
/// are equal when they are the same reference, or when neither is null and ArrayUtility.Equals
/// accepts their arrays.
/// </summary>
[Serializable]
public sealed class AnimatorTransitionCollection : IEquatable<AnimatorTransitionCollection>
{
    public AnimatorTransition[] transitions;

    public AnimatorTransition this[int i]
    {
        get { return transitions[i]; }
        set { transitions[i] = value; }
    }
    public int Length => transitions.Length;

    public bool Equals(AnimatorTransitionCollection other)
    {
        return Equals(this, other);
    }

    private static bool Equals(AnimatorTransitionCollection a, AnimatorTransitionCollection b)
    {
        // The same reference, including both being null, counts as equal before the null check.
        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null) return false;

        return ArrayUtility.Equals(a.transitions, b.transitions);
    }
}
