/*
 * Lets a ping change the player's appearance. Ping passes only integer parameters on to the base
 * class and logs any other type. AppearPinged hands the integer to
 * PlayerManager.PlayerAppearance.TransitionTo. GetState and SetState are empty, so nothing is
 * saved.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class PlayerAppearancePingable : PingableStateBehaviour
{
    public override IIdentifiableStateType StateBehaviourType { get { return StateIds.EntityType.Basic; } }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // The integer is used as is for the transition; other types change nothing and only log an
        // error.
        if (parameter.parameterType == PingParameterType.Int)
            PlayerManager.PlayerAppearance.TransitionTo (parameter.intParameter);
        else
            LogWrongTypeError (parameter);
    }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Int)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void SetState (IReader reader) { }

    public override void GetState (IWriter writer) { }
}
