/*
 * Forces the player's sword to show or hide, or releases that force. Ping accepts Bool and Reset
 * and logs other types. AppearPinged sets Sword.ForceVisibility to the bool, or to null on Reset.
 * There is no StateBehaviourType override here, and nothing is saved.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class PlayerSwordPingable : PingableStateBehaviour
{
    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                PlayerManager.Sword.ForceVisibility = parameter.boolParameter;
                break;
            case PingParameterType.Reset:
                // Null clears the override instead of forcing either value.
                PlayerManager.Sword.ForceVisibility = null;
                break;
            default:
                LogWrongTypeError (parameter);
                break;
        }
    }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        PingParameterType type = parameter.parameterType;
        if (type == PingParameterType.Bool || type == PingParameterType.Reset)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void SetState (IReader reader) { }

    public override void GetState (IWriter writer) { }
}
