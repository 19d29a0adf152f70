/*
 * Turns a particle system on or off in response to pings that carry either no parameter, which
 * toggles it, or a bool, which sets it. The requested state is kept in isPlaying, which GetState
 * saves and SetState applies again. The force options can pre-fill the system when it turns on or
 * remove its particles when it turns off.
 */
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.State;
using ZaldeLix.Identifiable;

[RequireComponent(typeof(ParticleSystem))]
public sealed class ParticleSystemPingable : PingableStateBehaviour
{
    private ParticleSystem particleSystem;

    private bool isPlaying;

    /// <summary>
    /// Both the stored flag and the system must agree, so a system that has stopped on its own
    /// reads as off and a toggle turns it back on.
    /// </summary>
    private bool IsPlaying
    {
        get
        {
            return isPlaying && particleSystem.isPlaying;
        }
    }

    [Tooltip("Immediately spawn all particles")]
    public bool forceTurnOn;

    [Tooltip("Immediately removes all particles")]
    public bool forceTurnOff;

    private void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
        // Starts from whatever the system is already doing, for example a system set to play on
        // awake.
        isPlaying = particleSystem.isPlaying;
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            // Parameters other than None or Bool are logged as errors and never reach base.Ping.
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // No parameter flips the current state.
                SetParticleSystemActive(!IsPlaying, forceTurnOn, forceTurnOff);
                break;
            case PingParameterType.Bool:
                SetParticleSystemActive(parameter.boolParameter, forceTurnOn, forceTurnOff);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// The forceTurnOn and forceTurnOff parameters shadow the fields of the same name; AppearPinged
    /// passes the fields, SetState passes true for both.
    /// </summary>
    public void SetParticleSystemActive(bool active, bool forceTurnOn, bool forceTurnOff)
    {
        // Without forcing, asking for the current state does nothing; with either force set, the
        // request is always applied.
        if (!forceTurnOn && !forceTurnOff && active == IsPlaying)
        {
            return;
        }
        if (active)
        {
            if (forceTurnOn)
            {
                // Fast-forwards by one start lifetime so the system appears full at once.
                particleSystem.SimulateNonAlloc(particleSystem.startLifetime, true, true, true);
            }
            particleSystem.PlayNonAlloc(true);
        }
        else
        {
            particleSystem.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
            // Without forcing, particles already alive fade out naturally.
            if (forceTurnOff)
            {
                particleSystem.ClearNonAlloc(true);
            }
        }
        isPlaying = active;
    }

    public override void GetState(IWriter writer)
    {
        // Writes the requested state, not whether the system is still emitting.
        writer.Write(isPlaying);
    }

    public override void SetState(IReader reader)
    {
        // Both forces are set so the restored state shows immediately, either filled or empty.
        SetParticleSystemActive(reader.ReadBoolean(), true, true);
    }
}
