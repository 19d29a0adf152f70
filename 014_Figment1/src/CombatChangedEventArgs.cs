/// <summary>
/// Describes one combat state change. The one-argument Create builds an entering value with no exit
/// type, and the two-argument Create builds a leaving value with an optional exit type. Both carry
/// the combatant that caused the change, and fields are set only through these factories.
/// </summary>
public struct CombatChangedEventArgs
{
    private bool inCombat;
    private CombatExitType? combatExitType;
    private ICombatant combatant;

    public CombatExitType? CombatExitType => combatExitType;

    public bool InCombat => inCombat;

    public ICombatant Combatant => combatant;

    private CombatChangedEventArgs(bool inCombat, CombatExitType? combatExitType, ICombatant combatant)
    {
        this.inCombat = inCombat;
        this.combatExitType = combatExitType;
        this.combatant = combatant;
    }

    public static CombatChangedEventArgs Create(ICombatant combatant)
    {
        return new CombatChangedEventArgs(true, null, combatant);
    }

    public static CombatChangedEventArgs Create(CombatExitType? combatExitType, ICombatant combatant)
    {
        return new CombatChangedEventArgs(false, combatExitType, combatant);
    }
}
