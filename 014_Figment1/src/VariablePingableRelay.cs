/*
 * Relay that, when pinged without a parameter, invokes its targets if transmit is on and its
 * variable conditions are satisfied, while a Bool ping switches transmit on or off. The wasInvoked
 * flag records that a satisfied ping has happened and is what Propagate sends on; it and transmit
 * form the saved and restored state.
 */
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class VariablePingableRelay : PingableStateBehaviour
{
    [Tooltip("Conditions that must be fulfilled to invoke targets when pinged.")]
    public VariableConditionCollection conditions = new VariableConditionCollection();

    [Tooltip("Targets to ping when the relay is pinged and the conditions are satisfied.")]
    public BehaviourTriggerCollection onPingSatisfied = new BehaviourTriggerCollection("On Ping When Satisfied");

    [Tooltip("If True, invokes On Ping When Satisfied target when pinged and the " +
             "conditions are satisfied. If false, does not invoke targets.")]
    public bool transmit = true;

    /// <summary>
    /// Set once a satisfied ping invokes the targets; only Awake and SetState set it back.
    /// </summary>
    private bool wasInvoked;
    
    private void Awake()
    {
        wasInvoked = false;
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        // Sends wasInvoked, so a relay that has fired keeps reporting true to its receivers.
        onPingSatisfied.Propagate(this, wasInvoked, 0f);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                // Only None and Bool reach the base class; AppearPinged then decides what each
                // means.
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                if (transmit && conditions.AreConditionsSatisfied())
                {
                    onPingSatisfied.Invoke(this, true, 0f);
                    wasInvoked = true;
                }
                break;
            case PingParameterType.Bool:
                // A Bool ping changes only transmit; it never invokes targets.
                transmit = parameter.boolParameter;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        // Reads in the same order GetState writes: wasInvoked, then transmit.
        wasInvoked = reader.ReadBoolean();
        transmit = reader.ReadBoolean();
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        writer.Write(wasInvoked);
        writer.Write(transmit);
    }

    public override IEnumerable<IActivationNode> Receivers => onPingSatisfied.Receivers;
}
