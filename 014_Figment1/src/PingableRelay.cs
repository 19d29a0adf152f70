/*
 * Forwards pings to a configured set of targets. A None ping fires the targets when transmit is
 * on, a Bool ping sets transmit, and a Reset ping hands this relay to
 * TriggerManager.RemoveBySender. Ping filters the accepted types before the base class queues
 * them, and AppearPinged acts on them once the queued ping is delivered. The transmit flag and the
 * last fired state are packed into one state byte.
 */
using System.Collections.Generic;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Identifiable;

public class PingableRelay : PingableStateBehaviour {

    // Track triggered targets
    private bool targetsActivated = false;

    private void Awake()
    {
        // Starts each instance as not having fired its targets. Propagate and GetState read this
        // flag.
        targetsActivated = false;
    }

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }


    [Tooltip("If true, triggers the targets when pinged with Trigger targets. If false, receiving Trigger targets does nothing.")]
    public bool transmit = true;

    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection("Targets");


    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (this.PingRelay(sender, parameter, animationDelay))
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    /// <summary>
    /// Only checks that the type is one the relay handles. Returning false makes Ping log an error
    /// instead of queuing, and subclasses can change the accepted set by overriding.
    /// </summary>
    protected virtual bool PingRelay(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Reset:
                return true;

            default:
                return false;
        }
    }
    
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (!this.AppearPingedRelay(sender, parameter))
        {
            LogWrongTypeError(parameter);
        }
    }

    protected virtual bool AppearPingedRelay(Object sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            // Null - just relay
            case PingParameterType.None:
                {
                    // With transmit off, a None ping is still accepted and reports success, but
                    // nothing is forwarded.
                    if (this.transmit)
                    {
                        SetTargetsPinged(true, 0.0f);
                    }
                    return true;
                }

            // Bool - disable so the following relays don't get relayed (for use in triggers that are present AFTER ping relay)
            case PingParameterType.Bool:
                {
                    // Only changes the flag and neither fires nor resets the targets, so the new
                    // value applies from the next None ping.
                    this.transmit = parameter.boolParameter;
                    return (true);
                }

            case PingParameterType.Reset:
                // The relay's own transmit and fired flags are left as they are.
                TriggerManager.RemoveBySender(this);
                return true;

            default:
                LogWrongTypeError(parameter);
                return false;
        }
    }

    public override void Propagate()
    {
        // Passes the last fired state to the targets with zero delay. It passes that state, not
        // transmit.
        targets.Propagate(this, targetsActivated, 0.0f);
    }

    protected virtual void SetTargetsPinged(bool activated, float animationDelay)
    {
        // Fires the targets first and records the value afterwards, so Propagate and GetState
        // report the last value sent.
        targets.Invoke(this, activated, animationDelay);
        targetsActivated = activated;
    }

    public override IEnumerable<IActivationNode> Receivers
    {
        get { return targets.Receivers; }
    }


    /// <summary>
    /// Bit 0 holds transmit and bit 1 the fired flag, matching GetState. With transmit on and the
    /// targets fired, both low bits are set.
    /// </summary>
    public override void SetState(IReader reader)
    {
        byte data = reader.ReadByte();
        transmit = BooleanPacker.Get(data, 0);
        targetsActivated = BooleanPacker.Get(data, 1);
    }

    public override void GetState(IWriter writer)
    {
        byte data = 0;
        data = BooleanPacker.Set(data, 0, transmit);
        data = BooleanPacker.Set(data, 1, targetsActivated);
        writer.Write(data);
    }
}
