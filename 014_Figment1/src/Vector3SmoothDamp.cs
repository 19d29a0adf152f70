/*
 * Runs Unity's Vector3.SmoothDamp in fixed sub-steps so the result does not depend on frame rate.
 * Each call adds deltaTime to UnresolvedTime, runs as many whole TimeStep steps as fit, and
 * carries the remainder to the next call. The velocity field is shared by every step and call, so
 * one instance tracks one value; GetState and SetState save and restore velocity and leftover
 * time.
 */
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class Vector3SmoothDamp
{
    private enum DampType
    {
        Regular,
        Angle
    }
    
    public const float DEFAULT_TIMESTEP = 1f / 120f;

    public float TimeStep { get; private set; }
    public float UnresolvedTime { get; set; }

    private Vector3 velocity;
    public Vector3 Velocity
    {
        get { return velocity; }
        set { velocity = value; }
    }

    /// <summary>
    /// timeStep must be positive, since UnresolvedTime is divided by it.
    /// </summary>
    public Vector3SmoothDamp(float timeStep = DEFAULT_TIMESTEP)
    {
        TimeStep = timeStep;
        Velocity = Vector3Utility.zero;
        UnresolvedTime = 0f;
    }

    public Vector3 SmoothDamp(Vector3 current, Vector3 target, float smoothTime, float maxSpeed, float deltaTime)
    {
        return SmoothDamp(current, target, smoothTime, maxSpeed, deltaTime, DampType.Regular);
    }

    /// <summary>
    /// Runs the same Vector3.SmoothDamp as SmoothDamp, with each target angle wrapped to the
    /// shortest way round, as Mathf.SmoothDampAngle does.
    /// </summary>
    public Vector3 SmoothDampAngle(Vector3 current, Vector3 target, float smoothTime, float maxSpeed, float deltaTime)
    {
        return SmoothDamp(current, target, smoothTime, maxSpeed, deltaTime, DampType.Angle);
    }

    private Vector3 SmoothDamp(Vector3 current, Vector3 target, float smoothTime, float maxSpeed, float deltaTime, DampType dampType)
    {
        UnresolvedTime += deltaTime;

        // Example: TimeStep 1/120 ≈ 0.00833, leftover 0.004 plus deltaTime 1/60 gives 0.02067, so
        // 2 steps run and about 0.004 carries over; a call shorter than the gap returns current
        // unchanged.
        var steps = Mathf.FloorToInt(UnresolvedTime / TimeStep);

        switch (dampType)
        {
            case DampType.Regular:
                for (int i = 0; i < steps; i++)
                {
                    current = SmoothDamp(current, target, smoothTime, maxSpeed);
                }
                break;
            case DampType.Angle:
                for (int i = 0; i < steps; i++)
                {
                    current = SmoothDampAngle(current, target, smoothTime, maxSpeed);
                }
                break;
        }
        
        UnresolvedTime -= steps * TimeStep;

        return current;
    }
    
    private Vector3 SmoothDampAngle(Vector3 current, Vector3 target, float smoothTime, float maxSpeed)
    {
        // DeltaAngle wraps each axis, e.g. current 350, target 10 becomes target 370, a 20° step
        // forward instead of 340° back.
        target = current + new Vector3(Mathf.DeltaAngle(current.x, target.x), Mathf.DeltaAngle(current.y, target.y), Mathf.DeltaAngle(current.z, target.z));
        return Vector3.SmoothDamp(current, target, ref velocity, smoothTime, maxSpeed, TimeStep);
    }

    private Vector3 SmoothDamp(Vector3 current, Vector3 target, float smoothTime, float maxSpeed)
    {
        return Vector3.SmoothDamp(current, target, ref velocity, smoothTime, maxSpeed, TimeStep);
    }

    public void GetState(IWriter writer)
    {
        // Bit 0 marks a non-zero velocity and bit 1 a non-zero leftover time; zero values are not
        // written at all.
        byte flags = 0;

        var setVelocity = Velocity != Vector3Utility.zero;
        flags = BooleanPacker.Set(flags, 0, setVelocity);

        var setUnresolvedTime = UnresolvedTime != 0f;
        flags = BooleanPacker.Set(flags, 1, setUnresolvedTime);

        writer.Write(flags);

        if (setVelocity)
        {
            writer.Write(Velocity);
        }

        if (setUnresolvedTime)
        {
            writer.Write(UnresolvedTime);
        }
    }

    public void SetState(IReader reader)
    {
        // Reads in the order GetState writes: flags, then velocity, then time; an absent value
        // becomes zero.
        var flags = reader.ReadByte();

        Velocity = BooleanPacker.Get(flags, 0) ? reader.ReadVector3() : Vector3Utility.zero;
        UnresolvedTime = BooleanPacker.Get(flags, 1) ? reader.ReadSingle() : 0f;
    }
}
