/*
 * Forwards a named animation event into activation triggers. Start subscribes to the animation
 * events on targetTransform and registers this object as a sender. Each event whose string
 * parameter equals targetAnimationEventString invokes the activations with an activated signal and
 * no delay. No state is saved, so SetState and GetState do nothing.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Activatable that triggers other activatables when a specific Animation event string is triggered in the Animation Event Handler on the object with the targetted animation.
/// </summary>
public sealed class AnimationEventRelay : ErrorLessStateBehaviour, IActivationNode
{
    [Tooltip("Animation event string parameter to watch")]
    public string targetAnimationEventString;
    [Tooltip("Targets to call when animation event string is triggered on animator")]
    public BehaviourTriggerCollection activations;
    [Tooltip("Target transform that contains animator")]
    public Transform targetTransform;

    IEnumerable<IActivationNode> IActivationNode.Receivers
    {
        get { return activations.Receivers; }
    }

    protected override void Start()
    {
        base.Start();
        AnimationEventHandler.Subscribe(targetTransform, HandleAnimationEvent, this);
        ActivatableManager.RegisterSender(this);
    }

    public override IIdentifiableStateType StateBehaviourType => StateBehaviourTypes.Activator;

    private void HandleAnimationEvent(AnimationEvent animationEvent)
    {
        if(animationEvent.stringParameter == targetAnimationEventString)
        {
            activations.Invoke(this, true, 0f);
        }
    }

    /// <summary>
    /// No record of past events is kept, so propagation always reports the targets as not
    /// activated.
    /// </summary>
    public void Propagate()
    {
        activations.Propagate(this, false, 0f);
    }

    public override void SetState(IReader reader) { }
    public override void GetState(IWriter writer) { }
}
