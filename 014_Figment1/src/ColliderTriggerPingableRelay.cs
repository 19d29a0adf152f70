using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
/// A Pingable which sends a trigger when any of its children triggers of the configured state is triggered by one of colliders listed.
/// </summary>
/// <remarks>
/// The trigger state and the colliders configured in the Editor Inspector. 
/// <br></br>
/// A non-stateless behaviour, it has state that represents a boolean - transmit:
/// If transmit = True, The targets this behaviour invokes which reacts on the state of its own collider/trigger content (OnEnter, OnExit).
/// If transmit = False, none of its targets react / get invoked.
/// </remarks>
public sealed class ColliderTriggerPingableRelay : PingableStateBehaviour, ITriggerable
{
    [Tooltip("The collistion event which should trigger this relay when it occurs to one of the colliderTargets.")]
    public TriggerState triggerState;

    [Tooltip("The colliders which triggers this relay when the triggerstate matches the collision event.")]
    public Collider[] colliderTargets;

    [Tooltip("The targets to invoke when the collision event matching the trigger state occurs to one of the collider targets.")]
    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection("Targets");

    [Tooltip("If True, activates the elements when one of the target's action matches Trigger State. If false, the target's actions affects nothing.")]
    public bool transmit = true;

    private bool isEntered;

    public override IEnumerable<IActivationNode> Receivers
    {
        get { return targets.Receivers; }
    }

    public enum TriggerState { OnEnter, OnExit }

    /// <summary>
    /// Awake only checks and logs through CheckRigidbodies; the result is dropped and the relay
    /// stays active even when the setup is reported as invalid.
    /// </summary>
    private void Awake()
    {
        CheckRigidbodies();
    }

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// Unity sends trigger messages only when a Rigidbody is involved, so either both child trigger
    /// objects or every listed collider must have one above it.
    /// </summary>
    private bool CheckRigidbodies()
    {
        TriggerEnter enter;
        TriggerExit exit;
        if (!GetTriggers(out enter, out exit))
        {
            this.Error("Missing Enter/Exit Triggers on {0}", this);
            return false;
        }

        // Have to check that either:
        // 1.the enter and exit triggers have rigidbodies, or
        // 2. the targets have rigidbodies.
        // This is because both of these triggers will only work if they have a rigidbody in their ancestors.
        if (!(HasRigidBodyAncestor(enter) && HasRigidBodyAncestor(exit)))
        {
            if (!HaveRigidBodyAncestors(colliderTargets))
            {
                this.Error("Enter and Exit Triggers or all Collider Targets must have a rigidbody");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only direct children are searched, and the first TriggerEnter and TriggerExit found are
    /// kept; later duplicates are logged but not used.
    /// </summary>
    private bool GetTriggers(out TriggerEnter enter, out TriggerExit exit)
    {
        enter = null;
        exit = null;

        foreach (Transform child in transform.GetChildren())
        {
            var triggerEnter = child.GetComponent<TriggerEnter>();
            if (triggerEnter != null)
            {
                if (enter == null)
                {
                    enter = triggerEnter;
                }
                else
                {
                    this.Error("Multiple TriggerEnter found on children of {0}", this);
                }
            }

            var triggerExit = child.GetComponent<TriggerExit>();
            if (triggerExit != null)
            {
                if (exit == null)
                {
                    exit = triggerExit;
                }
                else
                {
                    this.Error("Multiple TriggerExit found on children of {0}", this);
                }
            }
        }

        return enter != null && exit != null;
    }

    /// <summary>
    /// An empty array returns true, so a relay with no collider targets passes the Rigidbody check.
    /// </summary>
    private static bool HaveRigidBodyAncestors(Collider[] colliders)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            if (!HasRigidBodyAncestor(colliders[i]))
            {
                return false;
            }
        }

        return true;
    }

    private static bool HasRigidBodyAncestor(Component component)
    {
        return component.GetComponentInAncestor<Rigidbody>() != null;
    }

    /// <summary>
    /// isEntered blocks a second enter until an exit arrives, so overlapping target colliders count
    /// as one entry.
    /// </summary>
    public void TriggerEnter(Collider collider, GameObject trigger = null)
    {
        if (!isEntered && colliderTargets.Contains(collider))
        {
            isEntered = true;

            if (transmit)
                targets.Invoke(this, triggerState == ColliderTriggerPingableRelay.TriggerState.OnEnter);
        }
    }
    public void TriggerExit(Collider collider, GameObject trigger = null)
    {
        if (isEntered && colliderTargets.Contains(collider))
        {
            isEntered = false;

            if (transmit)
                targets.Invoke(this, triggerState == ColliderTriggerPingableRelay.TriggerState.OnExit);
        }
    }
    /// <summary>
    /// The propagated value is true while the saved state matches triggerState, for example OnExit
    /// with isEntered false.
    /// </summary>
    public override void Propagate()
    {
        targets.Propagate(this, (triggerState == ColliderTriggerPingableRelay.TriggerState.OnExit && !isEntered) || (triggerState == ColliderTriggerPingableRelay.TriggerState.OnEnter && isEntered));
    }

    /// <summary>
    /// Bit 0 holds transmit and bit 1 holds isEntered; SetState must read the same bits in the same
    /// order.
    /// </summary>
    public override void GetState(IWriter writer)
    {
        byte packedState = 0;

        packedState = BooleanPacker.Set(packedState, 0, transmit);
        packedState = BooleanPacker.Set(packedState, 1, isEntered);

        writer.Write(packedState);
    }

    public override void SetState(IReader reader)
    {
        byte packedState = reader.ReadByte();

        transmit = BooleanPacker.Get(packedState, 0);
        isEntered = BooleanPacker.Get(packedState, 1);
    }

    /// <summary>
    /// Only None, Bool and Reset are forwarded; any other parameter type is logged and ignored.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay = 0,int index = -1)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }


    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        //HACK: If this behaviour is initialized to false, and then a Set Bool to true is pings it
        // and it must be passed down to children.
        // These two checks prevent spamming children when not necessary.
        bool oldState = transmit;

        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                transmit = !transmit;
                break;
            case PingParameterType.Bool:
                transmit = parameter.boolParameter;
                break;
            case PingParameterType.Reset:
                // Reset clears only isEntered and leaves transmit unchanged.
                isEntered = false;
                break;
            default:
                return;
        }

        // When transmit flag gets true, and its matching the preserved states
        if (transmit && oldState == false && isEntered == (triggerState == ColliderTriggerPingableRelay.TriggerState.OnEnter))
            targets.Invoke(this, true);
    }
}
