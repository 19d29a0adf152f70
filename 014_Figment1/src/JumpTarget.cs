/*
 * A landing spot that fires onPointReached with true when a jump arriving here completes. It also
 * republishes the reached flag through Propagate. Its save state is that single bool.
 */
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class JumpTarget : ErrorLessStateBehaviour, IActivationNode, IJumpTarget
{
    [Tooltip("Targets which will be called when a jump lands on this target.")]
    public BehaviourTriggerCollection onPointReached = new BehaviourTriggerCollection("On Point Reached");

    /// <summary>
    /// Set by loading and by OnPointReachedCallback; it starts false.
    /// </summary>
    private bool wasPointReached = false;

    private void Awake()
    {
        wasPointReached = false;
    }
    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }
    public void OnPointReachedCallback()
    {
        // No reset path is defined, so once reached the flag stays true until a load overwrites
        // it.
        wasPointReached = true;
        onPointReached.Invoke(this, true);
    }

    public void Propagate()
    {
        onPointReached.Propagate(this, wasPointReached);
    }

    public IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return onPointReached.Receivers;
        }
    }

    public Vector3 Position
    {
        // Fetches the Transform on every read.
        get { return GetComponent<Transform>().position; }
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(wasPointReached);
    }

    public override void SetState(IReader reader)
    {
        wasPointReached = reader.ReadBoolean();
    }

    /// <summary>
    /// Does nothing, so a new jump here leaves wasPointReached as it was.
    /// </summary>
    public void ResetJump() {}
}
