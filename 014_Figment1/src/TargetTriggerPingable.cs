using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A Pingable which sends a trigger when any of its children triggers of the configured state is triggered by a given target.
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
public sealed class TargetTriggerPingable : PingableStateBehaviour, ITriggerable
{
    [Tooltip("The pingables/activatables to be called when one of the targets match the trigger state.")]
    public BehaviourTriggerCollection activations = new BehaviourTriggerCollection("On (Enter/Exit)");

    [Tooltip("The state which should trigger the On (Enter/Exit) elements.")]
    public TriggerState triggerState;

    [Tooltip("If True, activates the elements when one of the target's action matches Trigger State. If false, the target's actions affects nothing.")]
    public bool transmit = true;

    public MatchType matchType;

    [Tooltip("Name of the target transform that triggers this element."), FormerlySerializedAs("targetTransformName")]
    public string matchingName;

    private bool isEntered;

    public override IEnumerable<IActivationNode> Receivers
    {
        get { return activations.Receivers; }
    }

    public enum MatchType { TransformName, Tag }
    public enum TriggerState { OnEnter, OnExit }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// matchingName is compared against the collider's own transform name or tag, not its root
    /// object.
    /// </summary>
    public void TriggerEnter(Collider collider, GameObject trigger = null)
    {
        if (!isEntered)
        {
            bool onMatch = false;

            switch (matchType)
            {
                case MatchType.TransformName:
                    onMatch = matchingName == collider.transform.name;
                    break;
                case MatchType.Tag:
                    // CompareTag reports an error when the tag is not defined in the project.
                    onMatch = collider.CompareTag(matchingName);
                    break;
            }

            if (onMatch)
            {
                isEntered = true;
                if (transmit)
                    activations.Invoke(this, triggerState == TriggerState.OnEnter);
            }
        }
    }
    /// <summary>
    /// Exit performs the same match as enter; only a matching collider clears isEntered.
    /// </summary>
    public void TriggerExit(Collider collider, GameObject trigger = null)
    {
        if (isEntered)
        {
            bool onMatch = false;

            switch (matchType)
            {
                case MatchType.TransformName:
                    onMatch = matchingName == collider.transform.name;
                    break;
                case MatchType.Tag:
                    onMatch = collider.CompareTag(matchingName);
                    break;
            }

            if (onMatch)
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
    /// Bit 0 is transmit and bit 1 is isEntered. Unlike the player version, the restore applies no
    /// bounds check.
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
    /// Unlike the other trigger pingables, Reset is not accepted here and is logged as a wrong
    /// type.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay = 0,int index = -1)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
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
            default:
                return;
        }

        // When transmit flag gets true, and its matching the preserved states
        if (transmit && oldState == false && isEntered == (triggerState == TriggerState.OnEnter))
            activations.Invoke(this, true);
    }
}
