/*
 * Advances a normalized time t toward or around 1 over duration seconds and samples an
 * ExtendedCurve with it, the wrap mode choosing clamp, loop or ping-pong. Callers Start it, call
 * Update each frame and read T, while GetState and SetState save and restore t and the playing
 * flag compactly.
 */
using ZaldeLix;
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.State;

[System.Serializable]
public sealed class WrappedCurve
{
    public float duration = 1.0f;
    public WrapMode wrapMode = WrapMode.Once;
    public ExtendedCurve curve = new ExtendedCurve();

    private float t;
    private bool isPlaying;
    public bool IsPlaying
    {
        get
        {
            return isPlaying;
        }
        set
        {
            isPlaying = value;
        }
    }

    public float T
    {
        get
        {
            if (wrapMode == WrapMode.PingPong)
            {
                // Folds t into a triangle wave: t 0.25 gives 0.5, 0.5 gives 1, 0.75 gives 0.5, so
                // the curve runs forward then back.
                return curve.Get(1.0f - Mathf.Abs(1.0f - (2.0f * t)));
            }

            return curve.Get(t);
        }
    }

    public float Speed => 1.0f / duration;

    public void Start()
    {
        t = 0.0f;
        isPlaying = true;
    }

    public bool Update(float deltaTime)
    {
        if (!isPlaying)
        {
            return false;
        }

        return UpdateByWrapMode(deltaTime);
    }

    private bool UpdateByWrapMode(float deltaTime)
    {
        switch (wrapMode)
        {
            case WrapMode.ClampForever:
                t = Mathf.MoveTowards(t, 1.0f, Speed * deltaTime);
                return true;
            case WrapMode.Loop:
                t = (t + Speed * deltaTime) % 1.0f;
                return true;
            case WrapMode.PingPong:
                // Half speed because one t cycle covers both directions: duration 2 gives 0.25 per
                // second, so an out-and-back takes 4 seconds.
                t = (t + Speed * 0.5f * deltaTime) % 1.0f;
                return true;
            default:
                t = Mathf.MoveTowards(t, 1.0f, Speed * deltaTime);
                // Once and other unlisted modes stop at 1, unlike ClampForever, which keeps
                // playing.
                isPlaying = t < 1.0f;
                return true;
        }
    }

    public void GetState(ZaldeLix.State.IWriter writer)
    {
        byte combined = 0;
        combined = combined.Set(0, isPlaying);
        // At exactly 0 or 1 only the byte is written and the third flag tells 1 from 0; SetState
        // reads in this same order.
        var isZeroOrOne = (t == 0.0f || t == 1.0f);
        combined = combined.Set(1, isZeroOrOne);
        combined = combined.Set(2, (!(t == 0.0f)));
        writer.Write(combined);

        if (!isZeroOrOne)
        {
            writer.Write(t);
        }
    }

    public void SetState(ZaldeLix.State.IReader reader)
    {
        byte combined = reader.ReadByte();
        isPlaying = combined.Get(0);
        if (combined.Get(1))
        {
            t = combined.Get(2) ? 1 : 0;
        }
        else
        {
            t = reader.ReadSingle();
        }
    }
}
