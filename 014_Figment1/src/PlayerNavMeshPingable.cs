/*
 * Lets a Bool ping change how the player moves on the nav mesh. False restricts player movement to
 * this component's colliders, and the bool is also written into the movement's NavigationLocked.
 * Other parameter types are refused when queuing and again on delivery. The saved state only
 * records whether the player's collider restriction is this component's.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class PlayerNavMeshPingable : PingableStateBehaviour {

    public ColliderArray restrictToColliders;

    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IdentifiableStateTypes.TYPE_UNMODIFIABLE;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }
    
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            SetPlayerNavMeshConnection(parameter.boolParameter);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    private void SetPlayerNavMeshConnection (bool connected)
    {
        // Only false sets the restriction. True leaves whatever collider restriction is already in
        // place.
        if (connected == false)
        {
            PlayerManager.Movement.RestrictToColliders = restrictToColliders;
        }
        PlayerManager.Movement.NavigationLocked = connected;
    }
    
    public override void SetState(IReader reader)
    {
        if (reader.ReadBoolean())
        {
            PlayerManager.Movement.RestrictToColliders = restrictToColliders;
        }
    }

    public override void GetState(IWriter writer)
    {
        // Compares against the player's current restriction, so true means this component's
        // colliders are in use, and SetState reapplies them in that case.
        writer.Write(PlayerManager.Movement.RestrictToColliders == restrictToColliders);
    }
}
