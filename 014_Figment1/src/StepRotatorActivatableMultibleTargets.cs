/*
 * Rotates several transforms together in steps. Awake builds one wrapper for each entry in
 * targets, and each wrapper keeps its own starting rotation in the shared space.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class StepRotatorActivatableMultibleTargets : StepRotator
{
    [Header("General")]
    public Transform[] targets;

    protected override void Awake()
    {
        base.Awake();

        stepRotationTargets = new StepRotationTarget[targets.Length];
        for(int i = 0; i < stepRotationTargets.Length; i++)
        {
            stepRotationTargets[i] = new StepRotationTarget(targets[i], space);
        }
    }
}
