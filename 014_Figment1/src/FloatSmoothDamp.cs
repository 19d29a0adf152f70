/*
 * Advances Unity's SmoothDamp or SmoothDampAngle in fixed time steps instead of by the frame
 * delta. Leftover time and velocity carry over between calls, so the result depends on total
 * elapsed time rather than on how it was split into frames. GetState and SetState save and restore
 * that carried state compactly.
 */
using ZaldeLix.State;
using UnityEngine;

public sealed class FloatSmoothDamp
{
    private enum DampType
    {
        Regular,
        Angle
    }

    /// <summary>
    /// A plain field is needed so the Mathf calls can update it by ref.
    /// </summary>
    private float velocity;

    public const float DEFAULT_TIMESTEP = 1f / 120f;

    public float TimeStep { get; private set; }
    public float UnresolvedTime { get; set; }
    public float Velocity { get => velocity; set => velocity = value; }

    public FloatSmoothDamp(float timeStep = DEFAULT_TIMESTEP)
    {
        this.TimeStep = timeStep;
        this.Velocity = 0f;
        this.UnresolvedTime = 0f;
    }

    public float SmoothDamp(float current, float target, float smoothTime, float maxSpeed, float deltaTime)
    {
        return SmoothDamp(current, target, smoothTime, maxSpeed, deltaTime, DampType.Regular);
    }

    public float SmoothDampAngle(float current, float target, float smoothTime, float maxSpeed, float deltaTime)
    {
        return SmoothDamp(current, target, smoothTime, maxSpeed, deltaTime, DampType.Angle);
    }

    float SmoothDamp(float current, float target, float smoothTime, float maxSpeed, float deltaTime, DampType dampType)
    {
        // For example, with a step of 1/120 s and a delta of 0.02 s, the pending time holds 2.4
        // steps. Two steps run and about 0.0033 s carries to the next call. A delta shorter than
        // the pending gap runs no step and returns current unchanged.
        this.UnresolvedTime += deltaTime;
        var stepsToResolve = Mathf.FloorToInt(this.UnresolvedTime / this.TimeStep);

        switch (dampType)
        {
            case DampType.Regular:
                for (int i = 0; i < stepsToResolve; i++)
                {
                    current = SmoothDamp(current, target, smoothTime, maxSpeed);
                }
                break;

            case DampType.Angle:
                for (int i = 0; i < stepsToResolve; i++)
                {
                    current = SmoothDampAngle(current, target, smoothTime, maxSpeed);
                }
                break;
        }

        this.UnresolvedTime -= stepsToResolve * this.TimeStep;
        return current;
    }

    float SmoothDampAngle(float current, float target, float smoothTime, float maxSpeed)
    {
        return Mathf.SmoothDampAngle(current, target, ref this.velocity, smoothTime, maxSpeed, this.TimeStep);
    }

    float SmoothDamp(float current, float target, float smoothTime, float maxSpeed)
    {
        return Mathf.SmoothDamp(current, target, ref this.velocity, smoothTime, maxSpeed, this.TimeStep);
    }

    public void GetState(IWriter writer)
    {
        // The first byte holds flags: bit 0 means a velocity follows and bit 1 means pending time
        // follows. Zero values are left out, so SetState must read them in this same order.
        var packed = (byte)0;

        var storeVelocity = !(this.Velocity == 0f);
        packed = BooleanPacker.Set(packed, 0, storeVelocity);

        var storeUnresolvedTime = !(this.UnresolvedTime == 0f);
        packed = BooleanPacker.Set(packed, 1, storeUnresolvedTime);

        writer.Write(packed);

        if (storeVelocity)
        {
            writer.Write(this.Velocity);
        }

        if (storeUnresolvedTime)
        {
            writer.Write(this.UnresolvedTime);
        }
    }

    public void SetState(IReader reader)
    {
        var packed = reader.ReadByte();

        // A missing value is restored as zero, which matches what GetState skipped.
        this.Velocity = BooleanPacker.Get(packed, 0) ? reader.ReadSingle() : 0;
        this.UnresolvedTime = BooleanPacker.Get(packed, 1) ? reader.ReadSingle() : 0;
    }
}
