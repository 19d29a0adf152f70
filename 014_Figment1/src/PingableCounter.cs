using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
///     Counts the number of times it is pinged. Triggers its targets when it enters the Target state.
/// </summary>
public sealed class PingableCounter : PingableStateBehaviour
{
    /// <summary>
    ///     The targets that this pingable will trigger when its count reaches the counter target.
    /// </summary>
    [Tooltip("Targets to invoke when Counter Current reaches Counter Target.")]
    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection("Count Target Reached");

    /// <summary>
    ///     If true, sets the <see cref="counterCurrent" /> value to zero, when the count of pings reaches the
    ///     <see cref="counterTarget" />.
    /// </summary>
    [Tooltip("If true, sets the Counter Current value to zero, when the target is reached.")]
    public bool resetCounterWhenReached = true;

    /// <summary>
    ///     Value which, when reached by <see cref="counterCurrent" />, causes <see cref="targets" /> to be invoked.
    /// </summary>
    [Tooltip("Value which, when reached by Counter Current, causes targets to be invoked.")]
    public int counterTarget;

    /// <summary>
    ///     The current/starting value of the counter.
    /// </summary>
    [Tooltip("The current/starting value of the counter.")]
    public int counterCurrent;

    /// <summary>
    ///     If True, invokes the <see cref="targets" /> when <see cref="counterCurrent" /> reaches
    ///     <see cref="counterTarget" />. If false, does not invoke targets.
    /// </summary>
    [Tooltip("If True, invokes the targets when Counter Current reaches Counter Target. If false, does not invoke targets.")]
    public bool transmit = true;

    /// <summary>
    ///     Whether the <see cref="targets" /> have been invoked this tick or not.
    /// </summary>
    private bool wasInvoked;

    /// <summary>
    /// A counter that starts on its target counts as already invoked, so Propagate reports it as
    /// fired.
    /// </summary>
    private void Awake() =>
        wasInvoked = counterCurrent == counterTarget;

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// Sends the last invoked state on to the targets without invoking them again.
    /// </summary>
    public override void Propagate() =>
        targets.Propagate(this, wasInvoked);

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Int:
                // All accepted types are passed to the base class, which is expected to call
                // AppearPinged; any other type is only logged.
                base.Ping(sender, parameter, animationDelay, index);
                break;

            case PingParameterType.Reset:
            case PingParameterType.VariableModification:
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
                IncrementCounter();
                break;

            case PingParameterType.Reset:
                // Reset and Int set the counter directly and never check the target, so setting
                // the counter to counterTarget does not fire the targets.
                counterCurrent = 0;
                break;

            case PingParameterType.Int:
                counterCurrent = parameter.intParameter;
                break;

            case PingParameterType.Bool:
                // A false Bool also blocks counting: Increment and Decrement do nothing while
                // transmit is off.
                transmit = parameter.boolParameter;
                break;

            case PingParameterType.VariableModification:
                switch (parameter.variableModificationParameter)
                {
                    case VariableModification.Increment:
                        IncrementCounter();
                        break;

                    case VariableModification.Decrement:
                        DecrementCounter();
                        break;

                    default:
                        this.Error("Unknown modification action");
                        break;
                }

                break;


            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    private void IncrementCounter()
    {
        // While transmit is off, pings leave the count unchanged, so pings received then are not
        // counted later.
        if (!transmit)
        {
            return;
        }

        counterCurrent++;
        InvokeIfCounterTarget();
    }

    private void DecrementCounter()
    {
        if (!transmit)
        {
            return;
        }

        // No lower bound: decrementing below zero is allowed and only matches a negative
        // counterTarget.
        counterCurrent--;

        InvokeIfCounterTarget();
    }

    private void InvokeIfCounterTarget()
    {
        // Only an exact match fires, so a counter set past the target by an Int ping never fires
        // until it comes back to it.
        if (counterCurrent != counterTarget)
        {
            return;
        }

        if (resetCounterWhenReached)
        {
            // The reset happens before transmit is checked, so the count is reset even if nothing
            // is invoked.
            counterCurrent = 0;
        }

        if (!transmit)
        {
            return;
        }

        targets.Invoke(this, true);
        // wasInvoked is never cleared here; once set it stays true unless state is loaded.
        wasInvoked = true;
    }

    public override void SetState(IReader reader)
    {
        // The layout must match GetState: one flag byte, wasInvoked in bit 0 and transmit in bit
        // 1, then the counter as Int16.
        byte flags = reader.ReadByte();
        wasInvoked = BooleanPacker.Get(flags, 0);
        transmit = BooleanPacker.Get(flags, 1);

        // Saved as Int16, so counts outside -32768..32767 do not survive a save and load.
        counterCurrent = reader.ReadInt16();
    }

    public override void GetState(IWriter writer)
    {
        byte flags = 0;
        flags = BooleanPacker.Set(flags, 0, wasInvoked);
        flags = BooleanPacker.Set(flags, 1, transmit);
        writer.Write(flags);

        writer.WriteInt16(counterCurrent);
    }

    public override IEnumerable<IActivationNode> Receivers => targets.Receivers;
}
