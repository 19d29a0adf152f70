/// <summary>
/// Three combatant kinds numbered 0 to 2; Spider is the default.
/// </summary>
public enum CombatantType
{
    Spider,
    Rat,
    Tentacle,
}
