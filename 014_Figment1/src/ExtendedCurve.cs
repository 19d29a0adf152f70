/*
 * Turns a progress value t into an eased value, using either a named Interpolation or an
 * AnimationCurve, then blends two values of one of several types by it. Each typed Get overload
 * first reshapes t through Get(t, range) and then lerps. The Vector, float and Quaternion lerps
 * don't clamp t, so easings that overshoot 0..1 carry into the result, while Color.Lerp and
 * Mathf.Lerp clamp it. In curve mode, flags can stretch t over the curve's time span and rescale
 * the output so the first key maps to 0 and the largest key to 1. Keyframes and the largest value
 * are cached on first use.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

[Serializable]
public sealed class ExtendedCurve
{
    [Flags]
    public enum AnimationCurveSettings
    {
        StretchValue = 1 << 0,
        StretchTime = 1 << 1,
    }

    public Interpolation interpolation;
    public bool useAnimationCurve;
    public AnimationCurve animationCurve;

    /// <summary>
    /// The value -1 sets every bit, so StretchValue and StretchTime are both on by default.
    /// </summary>
    [EnumFlag]
    public AnimationCurveSettings animationCurveSettings = (AnimationCurveSettings)(-1);


    private Keyframe[] keyFrames;

    public Keyframe[] KeyFrames
    {
        get
        {
            // Copies the curve's keys on first access. An empty curve falls back to a linear pair
            // from (0,0) to (1,1), so reading the first and last key never goes out of range. The
            // fallback exists only in this cached array; animationCurve itself is unchanged.
            if (keyFrames == null)
            {
                keyFrames = animationCurve.keys;

                if (keyFrames.Length == 0)
                {
                    keyFrames = new Keyframe[2];
                    keyFrames[0] = new Keyframe(0, 0);
                    keyFrames[1] = new Keyframe(1, 1);
                }
            }

            return keyFrames;
        }
        set
        {
            keyFrames = value;
            // Drops the cached largest value so it is recomputed from the new keys on next use.
            largestKeyFrame = null;
            animationCurve.keys = value;
        }
    }

    /// <summary>
    /// Cached once; setting KeyFrames resets it.
    /// </summary>
    private float? largestKeyFrame;

    /// <summary>
    /// Uses the last key's value unless it equals the first key's, in which case it scans all keys
    /// for the maximum. With values 0, 0.8, 0 the scan yields 0.8, so a bump-shaped curve peaks at
    /// 1. With values 0, 2, 1 the last key, 1, is used as it stands.
    /// </summary>
    private float LargestKeyFrame
    {
        get
        {
            if (largestKeyFrame == null)
            {
                var firstKey = KeyFrames[0];
                var lastKey = KeyFrames[KeyFrames.Length - 1];
                var largest = lastKey.value;

                if(lastKey.value == firstKey.value)
                {
                    foreach (var key in keyFrames)
                    {
                        if(key.value > largest)
                            largest = key.value;
                    }
                }

                largestKeyFrame = largest;
            }

            return largestKeyFrame.Value;
        }
    }

    public ExtendedCurve()
    { }
    public ExtendedCurve(AnimationCurve animationCurve)
    {
        this.animationCurve = animationCurve;
        this.useAnimationCurve = true;
    }
    public ExtendedCurve(AnimationCurve animationCurve, AnimationCurveSettings animationCurveSettings)
    {
        this.animationCurve = animationCurve;
        this.animationCurveSettings = animationCurveSettings;
        this.useAnimationCurve = true;
    }
    public ExtendedCurve(Interpolation interpolation)
    {
        this.interpolation = interpolation;
    }

    public Color Get(Color from, Color to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public Color Get(Color from, Color to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    public Quaternion Get(Quaternion from, Quaternion to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public Quaternion Get(Quaternion from, Quaternion to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    public Vector4 Get(Vector4 from, Vector4 to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public Vector4 Get(Vector4 from, Vector4 to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    public Vector3 Get(Vector3 from, Vector3 to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public Vector3 Get(Vector3 from, Vector3 to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    public Vector2 Get(Vector2 from, Vector2 to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public Vector2 Get(Vector2 from, Vector2 to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    public int Get(int from, int to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public int Get(int from, int to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    public float Get(float from, float to, float t, Interpolate.Range range)
    {
        t = Get(t, range);

        return Lerp(from, to, t);
    }

    public float Get(float from, float to, float t)
    {
        t = Get(t);

        return Lerp(from, to, t);
    }

    /// <summary>
    /// Defaults to Clamped, so t is limited to 0..1 when a curve is used.
    /// </summary>
    public float Get(float t)
    {
        return Get(t, Interpolate.Range.Clamped);
    }

    public float Get(float t, Interpolate.Range range)
    {
        if (useAnimationCurve)
        {
            return GetAnimationCurve(t, range);
        }
        else
        {
            return Interpolate.Get(t, interpolation, range);
        }
    }

    /// <summary>
    /// With StretchTime, t of 0..1 is spread over the span from the first key's time to the last
    /// key's time. For keys at times 0.5 and 2, t = 0.5 evaluates the curve at 1.25.
    /// </summary>
    private float GetAnimationCurve(float t, Interpolate.Range range)
    {
        var firstKey = KeyFrames[0];
        var lastKey = KeyFrames[KeyFrames.Length - 1];

        if (range == Interpolate.Range.Clamped)
            t = Mathf.Clamp01(t);

        if ((this.animationCurveSettings & AnimationCurveSettings.StretchTime) != 0)
            t = Lerp(firstKey.time, lastKey.time, t);

        var value = animationCurve.Evaluate(t);

        if ((this.animationCurveSettings & AnimationCurveSettings.StretchValue) != 0)
            value = (value - firstKey.value + float.Epsilon) / (LargestKeyFrame - firstKey.value + float.Epsilon);

        return value;
    }

    /// <summary>
    /// Plain unclamped lerp, so t = 1.5 between 0 and 2 gives 3.
    /// </summary>
    private static float Lerp(float from, float to, float t)
    {
        return (1 - t) * from + t * to;
    }

    private static Quaternion Lerp(Quaternion from, Quaternion to, float t)
    {
        return Quaternion.LerpUnclamped(from, to, t);
    }

    private static Vector2 Lerp(Vector2 from, Vector2 to, float t)
    {
        return new Vector2(
            from.x + (to.x - from.x) * t,
            from.y + (to.y - from.y) * t);
    }

    private static Vector3 Lerp(Vector3 from, Vector3 to, float t)
    {
        return new Vector3(
            from.x + (to.x - from.x) * t,
            from.y + (to.y - from.y) * t,
            from.z + (to.z - from.z) * t);
    }

    private static Vector4 Lerp(Vector4 from, Vector4 to, float t)
    {
        return new Vector4(
            from.x + (to.x - from.x) * t,
            from.y + (to.y - from.y) * t,
            from.z + (to.z - from.z) * t,
            from.w + (to.w - from.w) * t);
    }

    private static Color Lerp(Color from, Color to, float t)
    {
        return Color.Lerp(from, to, t);
    }

    /// <summary>
    /// Mathf.Lerp clamps t and the result is rounded. For 0 to 10 at t = 0.34, that gives 3.4,
    /// which rounds to 3.
    /// </summary>
    private static int Lerp(int from, int to, float t)
    {
        return Mathf.RoundToInt(Mathf.Lerp(from, to, t));
    }
}
