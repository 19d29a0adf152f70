/*
 * Useable that turns each change of BeingUsed into its two trigger collections: On Use gets
 * BeingUsed and On Stop Use gets the opposite. Start registers it as an activation sender, and
 * Propagate reports the same values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix;
using System.Linq;


[SelectionBase]
public class UseableRelay : Useable, IActivationNode
{
    public BehaviourTriggerCollection activations = new BehaviourTriggerCollection("On Use");
    [FormerlySerializedAs("deActivations")]
    public BehaviourTriggerCollection deactivations = new BehaviourTriggerCollection("On Stop Use");

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    protected override void HandleBeingUsedChanged()
    {
        activations.Invoke(this, BeingUsed);
        deactivations.Invoke(this, !BeingUsed);
    }

    public void Propagate()
    {
        activations.Propagate(this, BeingUsed);
        deactivations.Propagate(this, !BeingUsed);
    }

    public IEnumerable<IActivationNode> Receivers
    {
        get { return activations.Receivers.Concat(deactivations.Receivers); }
    }

    /// <summary>
    /// Overridable point for subclasses; here it keeps the base useType rules.
    /// </summary>
    protected override bool UpdateBeingUsed(bool activated)
    {            
        return base.UpdateBeingUsed(activated);        
    }
}
