/*
 * Turns the player's attackability on or off. Ping passes only Bool parameters on to the base
 * class. AppearPinged copies the bool into PlayerManager.Fight.attackable, so true makes the
 * player attackable and false stops it. Any other type logs an error, and nothing is saved.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class PlayerCanBeAttackedPingable : PingableStateBehaviour
{
    /// <summary>
    /// Reports the Player entity type, where the other player pingables shown here report Basic.
    /// </summary>
    public override IIdentifiableStateType StateBehaviourType { get { return StateIds.EntityType.Player; } }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
            PlayerManager.Fight.attackable = parameter.boolParameter;
        else
            LogWrongTypeError (parameter);
    }

    public override void SetState (IReader reader) { }

    public override void GetState (IWriter writer) { }
}
