using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Something the player (or any other source) can strike.
/// </summary>
public interface IHarmable
{
    /// <summary>
    /// Mask over StrikeEffect2 of the effects a strike on this shows.
    /// </summary>
    BitStringEnumMask StrikeEffects { get; }

    /// <returns>False if the damage did not have an effect on this object.</returns>
    bool ReceiveDamage(int amount, Component source, DamageType damageType);

    Bounds Bounds { get; }
}
