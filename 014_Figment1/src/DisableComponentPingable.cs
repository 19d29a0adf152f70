/*
 * Turns a list of Behaviours on or off in response to a bool ping, optionally switching their
 * GameObjects too. Ping logs an error for other parameter types instead of passing them to the
 * base class. AppearPinged applies the bool directly.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// A PingableStateBehaviour that disables or enables components depending on parameter.
/// </summary>
public sealed class DisableComponentPingable : PingableStateBehaviour
{
    public Behaviour[] components;

    public bool alsoDisableGameObject;

    public void SetEnabled(bool state)
    {
        for (int i = 0; i < components.Length; i++)
        {
            components[i].enabled = state;
            // Deactivating a GameObject stops every component on it, and SetEnabled(true)
            // reactivates it.
            if (alsoDisableGameObject)
                components[i].gameObject.SetActive(state);
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if(parameter.parameterType == PingParameterType.Bool)
            base.Ping(sender, parameter, animationDelay, index);
        else
            LogWrongTypeError(parameter);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if(parameter.parameterType == PingParameterType.Bool)
            SetEnabled(parameter.boolParameter);
        else
            LogWrongTypeError(parameter);
    }

    public override IIdentifiableStateType StateBehaviourType { get { return IIdentifiableStateType.Normal; } }

    /// <summary>
    /// Writes and reads nothing, so the components' enabled states are not part of the saved or
    /// synced state.
    /// </summary>
    public override void GetState(IWriter writer)
    {
    }

    public override void SetState(IReader reader)
    {
    }
}
