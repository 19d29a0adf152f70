/*
 * Use relay that also exposes an ActivatedChanged event. Each change of BeingUsed goes first to
 * event subscribers, then fires On Use with BeingUsed and On Stop Use with its inverse. Propagate
 * reports the same pair of values to receivers once the object is registered in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix;
using ZaldeLix.Utility;
using System.Linq;


[SelectionBase]
public sealed class UseableObject : Useable, IActivationNode
{
    public BehaviourTriggerCollection activations = new BehaviourTriggerCollection("On Use");
    public BehaviourTriggerCollection deactivations = new BehaviourTriggerCollection("On Stop Use");

    private SafeAction<bool> activatedChanged = new SafeAction<bool>();

    public event Action<bool> ActivatedChanged
    {
        add { activatedChanged.Subscribe(value); }
        remove { activatedChanged.Unsubscribe(value); }
    }

    protected override void HandleBeingUsedChanged()
    {
        activatedChanged.Invoke(BeingUsed);
        activations.Invoke(this, BeingUsed);
        deactivations.Invoke(this, !BeingUsed);
    }

    protected override void Start()
    {
        base.Start();        
        ActivatableManager.RegisterSender(this);
    }

    public void Propagate()
    {
        activations.Propagate(this, BeingUsed);
        deactivations.Propagate(this, !BeingUsed);
    }

    public IEnumerable<IActivationNode> Receivers
    {
        // On Use receivers are listed before On Stop Use receivers.
        get { return activations.Receivers.Concat(deactivations.Receivers); }
    }

    public Vector3 Position
    {
        get { return transform.position; }
    }

    /// <summary>
    /// Hooks handler to the UseableObject on transform; if none is there, it warns through sender
    /// and subscribes nothing.
    /// </summary>
    public static void Subscribe(Transform transform, Action<bool> handler, MonoBehaviour sender)
    {    	 
        var interactableObject = transform.GetComponent<UseableObject>();
        if (interactableObject != null)
        {
            interactableObject.ActivatedChanged += handler;
        }
        else
        {
             sender.Warning("InteractableObject not found on {0}", transform.name);
        }
    }
}
