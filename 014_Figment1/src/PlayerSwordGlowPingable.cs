/*
 * Fades the player's sword glow on or off when pinged. Pings set a target of 0 or 1, and Update
 * moves a progress value t toward that target at a rate set by duration. Each step writes the
 * curve value at t to the sword's GlowOverride. The pair t and targetT is saved and restored
 * through the state system.
 */
using UnityEngine;

using ZaldeLix.State;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class PlayerSwordGlowPingable : PingableStateBehaviour
{
    [Range(0.1f,5f)]
    public float duration = 1f;
    public ExtendedCurve interpolation;
    private float t = 0f;
    private float targetT = 0f;

    /// <summary>
    /// A rate per second, not a time in seconds: duration 0.5 gives 2, so t crosses 0..1 in half a
    /// second.
    /// </summary>
    public float Duration
    {
        get
        {
            return 1f / duration;
        }
    }

    private void Update()
    {
        if (!PlayerManager.PlayerExists)
            return;
        // The fade only idles once the sword's current glow equals targetT exactly; until then t
        // keeps stepping.
        if (PlayerManager.Sword.GlowOverride == targetT)
            return;
        // Example: duration 0.5, deltaTime 0.02, target 1. t grows by 0.04 per frame and reaches 1
        // after 25 frames, and clamping keeps it within 0..1.
        t += Time.deltaTime * (targetT > 0f ? 1 : -1) * Duration;
        t = Mathf.Clamp01(t);
        PlayerManager.Sword.GlowOverride = interpolation.Get(t);

    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                targetT = parameter.boolParameter ? 1 : 0;
                break;
            case PingParameterType.Reset:
                targetT = 0f;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Reads in the same order GetState writes: t first, then targetT.
    /// </summary>
    public override void SetState(IReader reader)
    {
        t = reader.ReadSingle();
        targetT = reader.ReadSingle();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(t);
        writer.Write(targetT);
    }
}
