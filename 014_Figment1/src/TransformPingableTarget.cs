/*
 * Holds forward and back durations and interpolations for a transform, exposes the transform
 * cached on first access, and turns each duration into a speed of 1 divided by it, so 2 seconds
 * gives 0.5 per second.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class TransformPingableTarget : MonoBehaviour {

    public float durationForward;
    public float durationBack;
    public Interpolation interpolationForward;
    public Interpolation interpolationBack;
    
    private Transform cachedTransform = null;

    public Transform CachedTransform
    {
        get
        {
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    public float GetSpeedForward()
    {
        return 1 / durationForward;
    }
    
    public float GetSpeedBack()
    {
        return 1 / durationBack;
    }
}
