/*
 * Plays the strike effects selected in a mask at this object's position and rotation when pinged
 * with no parameter. AppearPinged walks every StrikeEffect2 value and plays each one whose int
 * value the mask contains. There is no Ping override here, and nothing is saved.
 */
using System;
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class PlayerStrikeEffectPingable : PingableStateBehaviour
{
    public BitStringEnumMask strikeEffects2 = new BitStringEnumMask (typeof (StrikeEffect2)); 

    /// <summary>
    /// Cached once for all instances so that each ping does not call Enum.GetValues again.
    /// </summary>
    private static StrikeEffect2[] allStrikeEffects = (StrikeEffect2[])Enum.GetValues(typeof(StrikeEffect2));

    public override IIdentifiableStateType StateBehaviourType { get { return StateIds.EntityType.Basic; } }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
        {
            for (int i = 0; i < allStrikeEffects.Length; i++)
                if (strikeEffects2.Contains ((int)allStrikeEffects[i]))
                    PlayerManager.StrikeEffect.PlayStrikeEffect (allStrikeEffects[i], CachedTransform.position, CachedTransform.rotation);
        }
        else
            LogWrongTypeError (parameter);
    }

    public override void SetState (IReader reader) { }

    public override void GetState (IWriter writer) { }
}
