/// <summary>
/// How a combatant left combat.
/// </summary>
public enum CombatExitType
{
    Escape,
    Victory,
}
