/*
 * Lets pings control a Useable: a plain ping breaks its current interaction, and a Bool ping sets
 * whether it can be used. Ping filters the parameter types before the base handling, and the
 * component saves no state of its own.
 */
using UnityEngine;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;


public sealed class UsePingable : PingableStateBehaviour
{
    [Tooltip("Target Useable to update.")]
    public Useable useable;

    public override IIdentifiableStateType StateBehaviourType
    {
        // Reports the interactable state type rather than a type of its own.
        get { return InteractableBehaviour.Instance; }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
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
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // Has an effect only while the Useable holds a break callback from
                // SetBeingUsed(true).
                useable.BreakInteraction();
                break;
            case PingParameterType.Bool:
                useable.CanBeUsed = parameter.boolParameter;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
    }

    public override void GetState(IWriter writer)
    {
    }
}
