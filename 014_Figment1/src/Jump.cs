/*
 * Describes one arc-shaped jump between two points, with a peak height, a playback rate, an
 * optional easing curve and a one-shot completion callback. JumpLerp places a point on the arc:
 * horizontal position is a straight lerp, and vertical offset comes from a quadratic that starts
 * at 0, ends at the height difference and peaks at height. GizmoJumpCurve draws that same arc as
 * line segments.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;

public struct Jump
{
    public Vector3 origin;
    public Vector3 destination;
    public float height;
    public Quaternion playerRotation;
    public ExtendedCurve interpolation;

    public float speed;

    public Jump(Vector3 origin, Vector3 destination, float height, float speed, Action onCompletedCallback = null)
        : this(origin, destination, height, speed, new ExtendedCurve(), onCompletedCallback)
    {
    }
    public Jump(Vector3 origin, Vector3 destination, float height, float speed, ExtendedCurve interpolation, Action onCompletedCallback = null)
    {
        this.origin = origin;
        this.destination = destination;
        this.height = height;
        this.speed = speed;
        this.onCompletedCallback = onCompletedCallback;
        this.interpolation = interpolation;

        Vector2 lookDirection = destination.xz() - origin.xz();
        // Facing uses only the horizontal direction, so height changes never tilt the player.
        this.playerRotation = Quaternion.LookRotation(new Vector3(lookDirection.x, 0f, lookDirection.y));
    }

    public Vector3 JumpLerp(float t)
    {
        // Once InvokeCallback has nulled the curve, raw t is used.
        return JumpLerp(origin, destination, height, interpolation != null ? interpolation.Get(t) : t);
    }

    public static Vector3 JumpLerp(Vector3 origin, Vector3 destination, float height, float t)
    {
        // t is clamped after easing, so a curve that overshoots is held to the endpoints.
        t = Mathf.Clamp01(t);
        float targetDeltaY = destination.y - origin.y;
        Vector2 pos = Vector2.Lerp(origin.xz(), destination.xz(), t);
        float posY = origin.y + JumpHeightFunc(t, targetDeltaY, height);

        return new Vector3(pos.x, posY, pos.y);
    }
    public static float JumpHeightFunc(float t, float destinationY, float h)
    {
        // f(t) = a t² + b t with b = destinationY − a, so f(0) = 0 and f(1) = destinationY. With h
        // 2 and destinationY 0, a is −8 and b is 8, giving a peak of 2 at t = 0.5.
        float a = -2f * Mathf.Sqrt(Mathf.Abs(h)) * Mathf.Sqrt(Mathf.Abs(destinationY - h)) + destinationY - 2f * h;
        float b = destinationY - (-2f * Mathf.Sqrt(Mathf.Abs(-h)) * Mathf.Sqrt(Mathf.Abs(destinationY - h)) + destinationY - 2f * h);
        return a * Mathf.Pow(t, 2f) + b * t;
    }

    public static void GizmoJumpCurve(Vector3 origin, Vector3 destination, float height)
    {
        // Twenty straight segments, sampled at t = 0, 0.05, …, 1.
        const int gizmoSegments = 20;

        for (int i = 0; i < gizmoSegments; i++) {

            float t0 = i / (float)gizmoSegments;
            float t1 = (i + 1) / (float)gizmoSegments;
            Vector3 p0 = JumpLerp(origin, destination, height, t0);
            Vector3 p1 = JumpLerp(origin, destination, height, t1);

            Gizmos.DrawLine(p0, p1);
        }
    }

    private Action onCompletedCallback;
    public void InvokeCallback()
    {
        // The callback is nulled after it runs, so each copy of this struct fires it at most once.
        // Because Jump is a struct, copies held elsewhere keep their own reference.
        if (onCompletedCallback != null) {
            onCompletedCallback.Invoke();
            onCompletedCallback = null;
        }
        interpolation = null;
    }
}
