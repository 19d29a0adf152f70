/*
 * Shows the level name through IngameUIManager.LevelText when pinged without a parameter, and logs
 * a wrong-type error for any other parameter type. It keeps no save state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class LevelNamePingable : PingableStateBehaviour
{
    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IIdentifiableStateType.Normal;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only parameterless pings reach the base handling.
        if(parameter.parameterType == PingParameterType.None)
            base.Ping(sender, parameter, animationDelay, index);
        else
            LogWrongTypeError(parameter);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // Shows the name with the default call that takes no duration.
        if (parameter.parameterType == PingParameterType.None)
            ShowName();
        else
            LogWrongTypeError(parameter);
    }

    private void ShowName()
    {
        IngameUIManager.LevelText.ShowName();
    }

    private void ShowName(float time)
    {
        IngameUIManager.LevelText.ShowName(time);
    }

    public override void SetState(IReader reader)
    {
    }

    public override void GetState(IWriter writer)
    {
    }
}
