using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// A Pingable which sends a trigger when any of its children triggers of the configured state is triggered by the player.
/// </summary>
/// <remarks>
/// The trigger state and the colliders/triggers are configured in the Editor Inspector. 
/// <br></br>
/// A non-stateless behaviour, it has two states in serving the behaviour functionality:
/// isEntered: which could be inferred on any TriggerPingables with non-movable triggers as a only triggered object by the player,
/// which will key the TriggerPingable to match the Triggerstate. Otherwise we cannot guarantee the invented behaviour as intended by
/// the designer with the state isEntered false.
/// and transmit: which is a boolean that on:  
/// If transmit = True, The targets this behaviour invokes which reacts on the state of its own collider/trigger content (OnEnter, OnExit).
/// If transmit = False, none of its targets react / get invoked.
/// </remarks>
public sealed class PlayerTriggerPingable : PingableStateBehaviour, ITriggerable
{
    [Tooltip("The pingables/activatables to be called when the player action matches the trigger state.")]
    public BehaviourTriggerCollection activations = new BehaviourTriggerCollection("On (Enter/Exit)");

    [Tooltip("The state which should trigger the On (Enter/Exit) targets.")]
    public TriggerState triggerState;

    [Tooltip("If True, activates the targets when the player's action matches Trigger State. If false, the player's actions affects nothing.")]
    public bool transmit = true;

    /// <summary>
    /// When true, enter and exit events are no longer gated by isEntered, so repeated enters or
    /// exits each invoke the activations again.
    /// </summary>
    public bool dontWaitForExit;

    private bool isEntered;
    private float lastTime;

    public override IEnumerable<IActivationNode> Receivers
    {
        get { return activations.Receivers; }
    }

    public enum TriggerState { OnEnter, OnExit }

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// The isEntered gate means a second player collider entering before an exit is ignored, unless
    /// dontWaitForExit is set.
    /// </summary>
    public void TriggerEnter(Collider collider, GameObject trigger = null)
    {
        if (dontWaitForExit || !isEntered)
        {
            if (PlayerManager.IsPlayer(collider))
            {
                isEntered = true;
                if (transmit)
                    activations.Invoke(this, triggerState == TriggerState.OnEnter);
            }
        }
    }
    public void TriggerExit(Collider collider, GameObject trigger = null)
    {
        if (dontWaitForExit || isEntered)
        {
            if (PlayerManager.IsPlayer(collider))
            {
                isEntered = false;
                if (transmit)
                    activations.Invoke(this, triggerState == TriggerState.OnExit);
            }
        }
    }
    public override void Propagate()
    {
        activations.Propagate(this, (triggerState == TriggerState.OnExit && !isEntered) || (triggerState == TriggerState.OnEnter && isEntered));
    }

    /// <summary>
    /// Same layout as the other trigger pingables: bit 0 is transmit and bit 1 is isEntered.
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
        // A restored entry counts only if the player is currently overlapping an exit trigger, so
        // stale saved state cannot keep isEntered true.
        isEntered = BooleanPacker.Get(packedState, 1) && IsWithinOuterBounds();
    }

    /// <summary>
    /// The player is checked against every collider on TriggerExit children, which form the outer
    /// bounds; the result is false when there is no TriggerExit.
    /// </summary>
    private bool IsWithinOuterBounds()
    {
        foreach (var exit in this.GetComponentsInChildren<TriggerExit>())
        {
            foreach (var collider in exit.GetComponents<Collider>())
            {
                if (collider.Check(LayerUtility.LayerToMask(PlayerManager.Layer)))
                {
                    return true;
                }
            }
        }

        return false;
    }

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

    /// <summary>
    /// Reset clears isEntered, and after that an OnEnter relay cannot pass the re-send check below.
    /// </summary>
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
                isEntered = false;
                break;
            default:
                return;
        }

        // When transmit flag gets true, and its matching the preserved states
        if (transmit && oldState == false && isEntered == (triggerState == TriggerState.OnEnter) && IsWithinOuterBounds())
            activations.Invoke(this, true);
    }
}
