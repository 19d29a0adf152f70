/*
 * Forwards pings to the player's sword sheath override. A Bool ping forces the sword sheathed or
 * drawn, BoolExtra1 does the same through the animated path, and Reset clears the override by
 * setting it to null. Ping lets only these three parameter types reach the base behaviour and logs
 * any other type as an error.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class PlayerSwordSheathPingable : PingableStateBehaviour
{
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                PlayerManager.Sword.ForceSheath = parameter.boolParameter;
                break;
            case PingParameterType.BoolExtra1:
                PlayerManager.Sword.ForceSheathAnimated(parameter.boolParameterExtra1);
                break;
            case PingParameterType.Reset:
                PlayerManager.Sword.ForceSheath = null;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            case PingParameterType.BoolExtra1:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Nothing is saved or restored here; the sheath override is held by the sword, not by this
    /// component.
    /// </summary>
    public override void SetState(IReader reader)
    {
        
    }

    public override void GetState(IWriter writer)
    {
        
    }
}
