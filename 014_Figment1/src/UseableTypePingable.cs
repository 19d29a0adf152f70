/*
 * Changes a Useable's useType from Int pings. The integer is cast straight to UseType and passed
 * to SetUseType, which first breaks any interaction in progress. Other ping types are logged, and
 * no state is saved.
 */
using UnityEngine;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;


public sealed class UseableTypePingable : PingableStateBehaviour
{
    public Useable targetUsable;

    public override IIdentifiableStateType StateBehaviourType
    {
        get { return UseableTypeBehaviour.Instance; }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Int)
        {
            SetType(parameter.intParameter);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    void SetType(int intParameter)
    {
        // The integer is cast without a range check; a value outside UseType falls to the default
        // branch of UpdateBeingUsed and behaves like Pick.
        UseType type = (UseType)intParameter;
        if (targetUsable != null)
        {
            targetUsable.SetUseType(type);
        }        
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Int)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void SetState(IReader reader)
    {
    }

    public override void GetState(IWriter writer)
    {
    }
}
