/*
 * Registers this object as a combatant with CombatManager on a true Bool ping and removes it as an
 * escape on false; a Reset ping resets all combatants instead. The inCombat flag is saved, and
 * loading it adds or removes the combatant again.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Identifiable;

public sealed class CombatPingable : PingableStateBehaviour, ICombatant
{
    [Tooltip("The type of combatant this component represents")]
    public CombatantType type;
    private bool inCombat;

    public CombatantType CombatantType => type;
    public Transform Transform => transform;

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                if (parameter.boolParameter)
                {
                    CombatManager.Instance.AddCombatant(this);
                    // The flag mirrors what was last requested from CombatManager, for saving.
                    inCombat = true;
                }
                else
                {
                    CombatManager.Instance.RemoveCombatant(this, CombatExitType.Escape);
                    inCombat = false;
                }
                break;
            case PingParameterType.Reset:
                // Resets the manager's combatants without changing this object's inCombat flag.
                CombatManager.Instance.ResetCombatants();
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        inCombat = reader.ReadBoolean();
        if (inCombat)
        {
            CombatManager.Instance.AddCombatant(this);
        }
        else
        {
            // On load, removal uses the overload without an exit type, unlike the Escape used by
            // pings.
            CombatManager.Instance.RemoveCombatant(this);
        }
    }

    public override void GetState(IWriter writer)
        => writer.Write(inCombat);
}
