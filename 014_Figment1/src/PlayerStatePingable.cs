/*
 * Adds or removes one PlayerState on the player. Only Bool pings pass Ping on to the base class.
 * AppearPinged adds state on true and removes it on false. With enabledByDefault set, Start adds
 * the state after base.Start. GetState and SetState are empty, so a restored game gets no state
 * back from here.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class PlayerStatePingable : PingableStateBehaviour
{
    [Tooltip ("The desired state to set for the player.")]
    public PlayerState state = PlayerState.Waiting;
    [Tooltip("If True, the state is set active at the start.")]
    public bool enabledByDefault;

    protected override void Start()
    {
        base.Start();
        if (enabledByDefault)
        {
            // Start only ever adds the state; without the flag it leaves the player's states as
            // they were.
            this.ActivateState(true);
        }
    }

    public override IIdentifiableStateType StateBehaviourType { get { return StateIds.EntityType.Basic; } }

    private void ActivateState (bool enabled)
    {
        // Adding and removing go through PlayerManager, so the same state can also be changed by
        // other code.
        if (enabled)
            PlayerManager.AddState (state);
        else
            PlayerManager.RemoveState (state);
    }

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
        {
            this.ActivateState(parameter.boolParameter);
        }
        else
            LogWrongTypeError (parameter);
    }

    public override void GetState (IWriter writer) { }

    public override void SetState (IReader reader) { }
}
