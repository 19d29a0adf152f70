/*
 * Lets other behaviours pause and resume the game through a boolean ping. Ping forwards only Bool
 * parameters, and AppearPinged sends true to TimeManager's PauseGame and false to UnPauseGame.
 * Pause state is not saved here, since GetState and SetState are empty.
 */
using ZaldeLix.Identifiable; 
public sealed class PauseGamePingable : PingableStateBehaviour
{
    /// <summary>
    /// Reports the Normal state type.
    /// </summary>
    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IIdentifiableStateType.Normal;
        }
    }
    #region PingableStuff
    #region StateMethods

    // Bool - Pause Game
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    // Bool - Pause Game
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                SetPause(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    // Called from appear - Pause Game
    private void SetPause(bool state)
    {
        // Goes through the TimeManager singleton, so a TimeManager instance must exist when this
        // runs.
        if (state)
            TimeManager.Instance.PauseGame();
        else
            TimeManager.Instance.UnPauseGame();
    }
    #endregion

    #region ActivationStuff
    /// <summary>
    /// No pause state is written, so SetState reads nothing either.
    /// </summary>
    public override void GetState(ZaldeLix.State.IWriter writer)
    {
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
    }
    #endregion
    #endregion
}
