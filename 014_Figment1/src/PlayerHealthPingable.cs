/*
 * Damages or heals the player from a ping. Ping lets None and Int parameters through to the base
 * class. AppearPinged uses a None ping to hit for the player's current health, heals on a positive
 * int, and hits for the negated value on a negative int. Every hit uses damageType and
 * overrideDamageTime. Nothing is saved.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class PlayerHealthPingable : PingableStateBehaviour
{
    [Tooltip("If pinged with a negative integer value, this is the type of damage which will be done to the player.")]
    public DamageType damageType = DamageType.PlayerSword;

    /// <summary>
    /// Passed as overrideDamageTime to each Hit call made here.
    /// </summary>
    public bool overrideDamageTime;

    public override IIdentifiableStateType StateBehaviourType { get { return StateIds.EntityType.Basic; } }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        PingParameterType type = parameter.parameterType;

        if (type == PingParameterType.None || type == PingParameterType.Int)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // The damage amount is the player's current Health, so the hit matches whatever
                // health remains.
                PlayerManager.Health.Hit (PlayerManager.Health.Health, damageType, overrideDamageTime:overrideDamageTime);
                break;
            case PingParameterType.Int:
                // A positive value heals and also logs a warning that names the sender. A negative
                // value is negated, so -3 becomes Hit(3, ...). Zero matches neither branch and
                // does nothing.
                if (parameter.intParameter > 0)
                {
                    PlayerManager.Health.Heal (parameter.intParameter);
                    this.Warning ("{0} is trying to heal the player for {1} HP. Maybe you intended to damage?", sender.gameObject, parameter.intParameter);
                }
                else if (parameter.intParameter < 0)
                    PlayerManager.Health.Hit (-parameter.intParameter, damageType, overrideDamageTime:overrideDamageTime);
                break;
            default:
                LogWrongTypeError (parameter);
                break;
        }
    }

    public override void SetState (IReader reader) { }

    public override void GetState (IWriter writer) { }
}
