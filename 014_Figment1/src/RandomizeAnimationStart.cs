/*
 * On Start, moves the first animation state to a random time within its length, so instances
 * sharing a clip start out of phase.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public sealed class RandomizeAnimationStart : MonoBehaviour
{
    private void Start()
    {
        AnimationState currentAnimationState = GetFirst(GetComponent<Animation>());
        if (currentAnimationState != null)
        {
            currentAnimationState.time = Random.Range(0f, currentAnimationState.length);
        }
    }

    private static AnimationState GetFirst(Animation animation)
    {
        IEnumerator enumerator = animation.GetEnumerator();
        // Animation enumerates its states; with no states, null is returned and Start leaves the
        // component unchanged.
        return enumerator.MoveNext() ? enumerator.Current as AnimationState : null;
    }
}
