/*
 * Switches the player's invulnerability from a Bool ping. Ping passes only Bool parameters on to
 * the base class. AppearPinged writes the value to PlayerManager.Health.isInvulnerable. Other
 * types log an error, and GetState and SetState keep nothing.
 */
using ZaldeLix.Identifiable;

public sealed class PlayerInvulnerablePingable : PingableStateBehaviour
{
    public override ZaldeLix.Identifiable.IIdentifiableStateType StateBehaviourType { get { return ZaldeLix.State.StateIds.EntityType.Basic; } }

    public override void Ping (ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void AppearPinged (ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // The flag stays as set until another Bool ping changes it, because nothing here resets
        // it.
        if (parameter.parameterType == PingParameterType.Bool)
            PlayerManager.Health.isInvulnerable = parameter.boolParameter;
        else
            LogWrongTypeError (parameter);
    }

    public override void SetState (ZaldeLix.State.IReader reader) { }
    public override void GetState (ZaldeLix.State.IWriter writer) { }
}
