/*
 * Rotates a single transform in steps, using this object's transform when target is empty. The
 * wrapper captures that transform's rotation during Awake as its base.
 */
using UnityEngine;

public sealed class StepRotatorActivatable : StepRotator
{
    [Header("General")]
    [Tooltip("Transform which will be rotated. Defaults to 'this' transform if left null.")]
    public Transform target;

    protected override void Awake()
    {
        base.Awake();
        if (target == null)
        {
            target = CachedTransform;
        }

        stepRotationTargets = new StepRotationTarget[] { new StepRotationTarget(target, space) };
    }
}
