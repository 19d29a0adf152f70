/*
 * A gas cloud that relays activation and shows its state. When it appears enabled, its particle
 * wind turns on and its projector offsetter moves back, and its onActivate and onDeactivate
 * collections receive opposite values. It counts as audible while something is inside its audio
 * trigger and it appears enabled, and it reports that to GasCloudManager. At Start the audio
 * trigger is sized to the manager's audio radius so that region matches the shared source's range.
 */
using ZaldeLix.Utility;
using UnityEngine;
using System.Collections.Generic;
using LinqExtensions;
using ZaldeLix.Identifiable;
using ZaldeLix.State;

[SelectionBase]
public sealed class PoisonGasCloud : ActivatableRelay
{
    public BehaviourTriggerCollection onActivate;
    public BehaviourTriggerCollection onDeactivate;
    public SphereCollider audioTrigger;
    public ColliderEvents audioTriggerEvents;

    private bool CanBeHeard
    {
        get
        {
            // Both conditions are needed. Every change to either one goes through
            // UpdateAudioActive.
            return isPlayerWithinRange && AppearEnabled;
        }
    }

    private ParticleSystemWind particleSystemWind;
    private SphereCollider cachedSphereCollider;
    private TransformOffsetter projectorOffsetter;
    private bool isPlayerWithinRange;

    protected override void Awake()
    {
        base.Awake();

        particleSystemWind = GetComponentInChildren<ParticleSystemWind>();
        if (particleSystemWind == null)
        {
            this.Error("Could not find particle system wind.");
        }

        cachedSphereCollider = GetComponentInChildren<SphereCollider>();
        if (cachedSphereCollider == null)
        {
            this.Error("Could not find sphere collider.");
        }

        projectorOffsetter = GetComponentInChildren<TransformOffsetter>();
        if (projectorOffsetter == null)
        {
            this.Error("Could not find projector.");
        }

        // audioTriggerEvents must be assigned in the inspector before Awake runs.
        audioTriggerEvents.TriggerEnter += HandleAudioTriggerEnter;
        audioTriggerEvents.TriggerExit += HandleAudioTriggerExit;
    }

    protected override void Start()
    {
        base.Start();

        // Passing true makes the particles and projector snap to their default state instead of
        // animating.
        particleSystemWind.SetParticlesActive(enabledByDefault, Vector3Utility.zero, true);
        // The offset is applied when the cloud is disabled, which is the inverse of the particles.
        projectorOffsetter.SetActivated(!enabledByDefault, true);
        PingTargets(enabledByDefault);

        audioTrigger.radius = GasCloudManager.AudioSourceRadius;
        // The starting in-range flag comes from an overlap test rather than a trigger event. The
        // mask 1 << layer selects only the player layer; for example, layer 8 gives 256.
        isPlayerWithinRange = Physics.CheckSphere(audioTrigger.transform.position + audioTrigger.center, audioTrigger.radius, 1 << PlayerManager.Layer);
        UpdateAudioActive();
    }

    private void UpdateAudioActive()
    {        
        GasCloudManager.SetActive(this, CanBeHeard);
    }

    private void HandleAudioTriggerExit(ColliderEvents colliderEvents, Collider collider)
    {
        // The enter and exit handlers do not check which collider fired. Any collider reported by
        // the trigger sets or clears the flag.
        isPlayerWithinRange = false;
        UpdateAudioActive();
    }

    private void HandleAudioTriggerEnter(ColliderEvents colliderEvents, Collider collider)
    {
        isPlayerWithinRange = true;
        UpdateAudioActive();
    }

    public override void Propagate()
    {
        onActivate.Propagate(this, AppearEnabled);
        onDeactivate.Propagate(this, !AppearEnabled);
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        var cause = sender as Component;
        // Particles are emitted from the position of the component that caused the change, or from
        // zero when the sender is not a Component.
        var offset =  cause != null ? cause.transform.position : Vector3Utility.zero;
        particleSystemWind.SetParticlesActive(AppearEnabled, offset);
        // The projector snaps instead of moving while ActivatableManager is propagating.
        projectorOffsetter.SetActivated(!AppearEnabled, ActivatableManager.IsPropagating);
        UpdateAudioActive();
    }

    private void PingTargets(bool activated)
    {
        onActivate.Invoke(this, activated);
        onDeactivate.Invoke(this, !activated);
    }

    protected override void SetTargetsActivated(bool activated, float animationDelay)
    {
        base.SetTargetsActivated(activated, animationDelay);
        PingTargets(activated);
    }

    public override void SetState(IReader reader)
    {
        base.SetState(reader);
        // After loading, the visuals snap to Enabled rather than AppearEnabled, with no animation.
        particleSystemWind.SetParticlesActive(Enabled, Vector3Utility.zero, true);
        projectorOffsetter.SetActivated(!Enabled, true);
    }

    #region IActivateNodeReceiverGetter
    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            // Reports the base receivers plus both trigger collections, so the activation graph
            // sees every target this cloud drives.
            return base.Receivers.Concat(onDeactivate.Receivers).Concat(onActivate.Receivers);
        }
    }
    #endregion
}
