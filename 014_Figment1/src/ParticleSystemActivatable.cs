/*
 * Relays enabled changes from the state system to its targets, and starts or stops the particle
 * system on this object to match. Restoring state fast-forwards or clears the particles so they
 * look settled at once.
 */
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.State;
using ZaldeLix.Identifiable;

[RequireComponent(typeof(ParticleSystem))]
public sealed class ParticleSystemActivatable : ActivatableRelay
{
    private ParticleSystem particleSystem;

    protected override void Awake()
    {
        base.Awake();
        particleSystem = GetComponent<ParticleSystem>();
    }

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
        float tempDelay;
        if (Enabled)
        {
            // Targets are activated one particle lifetime later; for example, a delay of 0.5 and a
            // start lifetime of 2 give 2.5.
            tempDelay = animationDelay + particleSystem.startLifetime;
        }
        else
        {
            tempDelay = animationDelay;
        }
        SetTargetsActivated(Enabled, tempDelay);
    }

    /// <summary>
    /// Stopping only ends emission, so particles already alive fade out on their own.
    /// </summary>
    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        if (enabled)
        {
            particleSystem.PlayNonAlloc(true);
            return;
        }
        particleSystem.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
    }

    public override void SetState(IReader reader)
    {
        base.SetState(reader);
        if (Enabled)
        {
            // Simulating for one start lifetime before playing makes the restored effect appear
            // already filled; when disabled, clearing removes every particle.
            particleSystem.SimulateNonAlloc(particleSystem.startLifetime, true, true, true);
            particleSystem.PlayNonAlloc(true);
        }
        else
        {
            particleSystem.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
            particleSystem.ClearNonAlloc(true);
        }
    }
}
