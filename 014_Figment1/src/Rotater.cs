/*
 * Spins the object by `rotate` × 50 degrees per second, so the default (0, 0, 1) turns 50°/s about
 * z. `UnscaledTime` uses unscaled delta so it keeps turning at a time scale of 0; the other modes
 * use scaled time.
 */
using UnityEngine;

public sealed class Rotater : MonoBehaviour
{
    public AnimatorUpdateMode timeMode;
    public Vector3 rotate = new Vector3(0, 0, 1);

    float DeltaTime
    {
        get
        {
            switch (timeMode)
            {
                case AnimatorUpdateMode.Normal:
                    return Time.deltaTime;
                case AnimatorUpdateMode.AnimatePhysics:
                    return Time.deltaTime;
                case AnimatorUpdateMode.UnscaledTime:
                    return Time.unscaledDeltaTime;
                default:
                    return Time.deltaTime;
            }
        }
    }

    void Update()
    {
        transform.Rotate(rotate * DeltaTime * 50f);
    }
}
