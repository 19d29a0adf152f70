using UnityEngine;

/// <summary>
/// An enemy taking part in combat, as tracked by CombatManager.
/// </summary>
public interface ICombatant
{
    CombatantType CombatantType { get; }

    Transform Transform { get; }
}
