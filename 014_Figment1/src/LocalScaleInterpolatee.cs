/*
 * Scales a ControlledTransform uniformly by T, mapped linearly from min to max without clamping.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class LocalScaleInterpolatee : MonoBehaviour, ITInterpolatee {
    public ControlledTransform target;

    public float min = 0.5f;

    public float max = 1;

    float t;

    void Reset() {
        if(target == null) {
            target = GetComponent<ControlledTransform>();
        }
    }

    public float T {
        get { return t; }

        set {
            t = value;
            // With the defaults 0.5..1, t 0.5 gives 0.75 and t 2 gives 1.5.
            target.LocalScale = Vector3Utility.one * (min + t * (max - min));
        }
    }
}
