/*
 * Forwards its own activation to a collection of target behaviours. It registers itself with
 * ActivatableManager as a sender in Start. Logical enable changes are passed on with their
 * animation delay, and Propagate pushes the current appearance with no delay.
 */
using ZaldeLix.Identifiable;
using System.Collections.Generic;

public class ActivatableRelay : ActivatableStateBehaviour
{
    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection("Targets");
    
    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        // Sends AppearEnabled, not Enabled, and uses a zero delay so targets snap to the relay's
        // visible state.
        targets.Propagate(this, AppearEnabled, 0);
    }

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
        SetTargetsActivated(Enabled, animationDelay);
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
    }

    /// <summary>
    /// Virtual, so subclasses can change how activation reaches the targets; HandleEnabledChanged
    /// goes through here.
    /// </summary>
    protected virtual void SetTargetsActivated(bool activated, float animationDelay)
    {
        targets.Invoke(this, activated, animationDelay);
    }

    public override IEnumerable<IActivationNode> Receivers => targets.Receivers;
}
