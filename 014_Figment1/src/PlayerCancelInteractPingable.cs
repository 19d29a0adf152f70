/*
 * Stops what the player is doing when pinged with no parameter. Ping admits only the None type and
 * logs anything else. AppearPinged removes the AutoWalking state, clears the auto-move path and
 * breaks the current interaction. No state is saved.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class PlayerCancelInteractPingable : PingableStateBehaviour
{
    public override IIdentifiableStateType StateBehaviourType { get { return StateIds.EntityType.Basic; } }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.None)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
        {
            // All three steps run on every valid ping, whether or not the player was walking or
            // interacting at the time.
            PlayerManager.RemoveState (PlayerState.AutoWalking);
            PlayerManager.AutoMove.ClearPath ();
            PlayerManager.Interact.BreakInteraction ();
        }
        else
            LogWrongTypeError (parameter);
    }

    public override void SetState (IReader reader) { }

    public override void GetState (IWriter writer) { }
}
