/*
 * Releases a pool when pinged without a parameter, choosing it by the runtime type of the target
 * component. Any other parameter type logs an error instead, and nothing is saved as state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;

using UnityEngine;

public sealed class DeallocatePoolablesPingable : PingableStateBehaviour
{
    public MonoBehaviour target;

    private void Deallocate()
    {
        // The request is keyed on target.GetType(), the concrete runtime type, not the declared
        // MonoBehaviour type.
        PoolManager.TryRequestDeallocation(target.GetType());
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                Deallocate();
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Normal;
    public override void SetState(IReader reader) { }
    public override void GetState(IWriter writer) { }
}
