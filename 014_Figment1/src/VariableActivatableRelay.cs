/*
 * Relay that forwards an activation signal to its targets, true only while the behaviour appears
 * enabled and its variable conditions are satisfied. It registers as a sender with
 * ActivatableManager on Start, pushes the current value on Propagate, and re-invokes its targets
 * whenever its appearance changes.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class VariableActivatableRelay : ActivatableStateBehaviour
{
    [Tooltip("Conditions that must be fulfilled to invoke targets when activated.")]
    public VariableConditionCollection conditions = new VariableConditionCollection();

    [Tooltip("Targets to ping/activate when the relay is activated and the conditions are satisfied.")]
    public BehaviourTriggerCollection onActivateSatisfied = new BehaviourTriggerCollection("On Activate When Satisfied");

    private bool ShouldActivate => AppearEnabled && conditions.AreConditionsSatisfied();

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        onActivateSatisfied.Propagate(this, ShouldActivate, 0f);
    }

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
        
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        // The condition is re-evaluated here, so the enabled argument is not used directly.
        onActivateSatisfied.Invoke(sender, ShouldActivate, 0f);
    }

    public override IEnumerable<IActivationNode> Receivers => onActivateSatisfied.Receivers;
}
