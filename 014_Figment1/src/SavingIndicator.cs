/*
 * Drives an interpolator toward 1 while a disk write is in progress and back to 0 once it
 * completes.
 */
using UnityEngine;

public sealed class SavingIndicator : MonoBehaviour
{
    public TInterpolator interpolator;
    private bool forwardReached;
    private float target;

    private void Start()
    {
        interpolator.OnStateChanged += OnInterpolatorStateChange;
        SaveManager.OnDiskWrite += OnWrite;
    }

    private void OnInterpolatorStateChange(TInterpolator changedInterpolator, TInterpolatorState state)
    {
        forwardReached = state == TInterpolatorState.ForwardReached;

        if (target == 0.0f)
            interpolator.SetTarget(target);
    }

    private void OnWrite(SaveManager.WriteState state)
    {
        bool writeComplete = state == SaveManager.WriteState.WriteComplete;
        target = writeComplete ? 0 : 1;

        // A completion that arrives before the forward end is reached is deferred; the
        // state-change handler applies the stored 0 target on the interpolator's next state
        // change.
        if (writeComplete && !forwardReached)
            return;

        interpolator.SetTarget(target);
    }
}
