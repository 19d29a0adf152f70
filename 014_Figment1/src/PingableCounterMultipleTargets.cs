using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using LinqExtensions;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
///     Counts the number of times it is pinged. Triggers its targets when it enters the Target state.
///     Supports multiple targets at different interval.
/// </summary>
public sealed class PingableCounterMultipleTargets : PingableStateBehaviour
{

    /// <summary>
    ///     <para>Object containing the target duration, invoked targets and the data to know if the targets were already invoked.</para>
    /// </summary>
    [Serializable]
    public class CounterTarget {

        /// <summary>
        ///     Value which, when reached by counter current, causes the targets to be invoked.
        /// </summary>
        [Tooltip("Value which, when reached by Counter Current, causes targets to be invoked.")]
        public int counterTarget;

        /// <summary>
        ///     The target that will be triggered when the current count reach the counter target.
        /// </summary>
        [Tooltip("Targets to invoke when Counter Current reaches Counter Target.")]
        public BehaviourTriggerCollection target;

        /// <summary>
        ///     Whether the <see cref="targets" /> have been invoked this tick or not.
        /// </summary>
        [HideInInspector] 
        public bool wasInvoked;

        /// <summary>
        ///     Checks if counter value match the current counter target.
        /// </summary>
        /// <param name="value">Value of the counter.</param>
        /// <returns>Whether the counter value match the current counter target.</returns>
        public bool IsCounterReached(int value) => counterTarget == value;

        /// <summary>
        ///     Invokes the targets and sets their invoked state to true.
        /// </summary>
        /// <param name="behaviour">The calling behaviour.</param>
        public void InvokeTargets(ErrorLessStateBehaviour behaviour){
            // wasInvoked is set only after the targets are invoked, and no code shown here clears
            // it again.
            target.Invoke(behaviour, true);
            wasInvoked = true;
        }
    }

    /// <summary>
    ///     The targets that this pingable will trigger when its count reaches the ceratin counter values.
    /// </summary>
    public CounterTarget[] targets;

    /// <summary>
    ///     The current/starting value of the counter.
    /// </summary>
    [Tooltip("The current/starting value of the counter.")]
    public int counterCurrent;

    /// <summary>
    ///     If True, invokes the <see cref="targets" /> when <see cref="counterCurrent" /> reaches
    ///     <see cref="CounterTarget.counterTarget" />. If false, does not invoke targets.
    /// </summary>
    [Tooltip("If True, invokes the targets when Counter Current reaches Counter Target. If false, does not invoke targets.")]
    public bool transmit = true;

    /// <summary>
    /// Each entry whose target equals the starting count counts as already invoked.
    /// </summary>
    private void Awake() {
        foreach (var counter in targets)
            counter.wasInvoked = counterCurrent == counter.counterTarget;
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate() {
        // Each entry propagates its own invoked state to its own targets.
        foreach (var counter in targets) 
            counter.target.Propagate(this, counter.wasInvoked);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType) {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Int:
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

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                IncrementCounter();
                break;

            case PingParameterType.Reset:
                counterCurrent = 0;
                // Unlike the single-target counter, Reset and Int also check the targets, so
                // setting the count to a target value fires it.
                InvokeIfCounterTarget();
                break;

            case PingParameterType.Int:
                counterCurrent = parameter.intParameter;
                InvokeIfCounterTarget();
                break;

            case PingParameterType.Bool:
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
        if (!transmit) return;

        // Unlike the single-target counter, the count is never reset, so later targets can be
        // reached by counting on.
        counterCurrent++;
        InvokeIfCounterTarget();
    }

    private void DecrementCounter()
    {
        if (!transmit) return;

        counterCurrent--;

        InvokeIfCounterTarget();
    }

    private void InvokeIfCounterTarget() {
        // The transmit check is repeated because Reset and Int pings reach this method without
        // going through the increment and decrement guards.
        if (!transmit) return;

        // Every entry matching the current value fires, so duplicate target values fire together,
        // in array order.
        foreach (var counter in targets) 
            if(counter.IsCounterReached(counterCurrent)) 
                counter.InvokeTargets(this);
    }

    public override void SetState(IReader reader)
    {
        // The layout must match GetState: the counter as Int16, then one packed flag per target in
        // array order, then transmit.
        counterCurrent = reader.ReadInt16();

        var booleanReader = new BooleanReader(reader);
        // The flag count follows the current targets array; if targets are added or removed, saved
        // state is misread.
        foreach (var counter in targets)
            counter.wasInvoked = booleanReader.Read();

        transmit = booleanReader.Read();
    }

    public override void GetState(IWriter writer)
    {
        writer.WriteInt16(counterCurrent);

        var booleanWriter = new BooleanWriter(writer);
        foreach (var counter in targets)
            booleanWriter.Write(counter.wasInvoked);
        
        booleanWriter.Write(transmit);
        // Close is needed so the last flags, which may fill only part of a byte, are written.
        booleanWriter.Close();
    }

    public override IEnumerable<IActivationNode> Receivers => targets.SelectMany(g => g.target.Receivers);
}
