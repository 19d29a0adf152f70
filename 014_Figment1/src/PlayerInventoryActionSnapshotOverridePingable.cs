/*
 * Sets or clears an audio mixer snapshot override on the player's inventory. Ping passes None and
 * Bool parameters on to the base class. AppearPinged stores snapshot in
 * Inventory.InventoryActionSnapshotStateOverrride when the bool is true and null when it is false.
 * Nothing is saved.
 */
using UnityEngine;
using ZaldeLix.Identifiable;

public sealed class PlayerInventoryActionSnapshotOverridePingable : PingableStateBehaviour
{
    /// <summary>
    /// Snapshot that is installed while the override is on. If it is left null, enabling also
    /// clears the override.
    /// </summary>
    public AudioMixerSnapshotState snapshot;
    public override ZaldeLix.Identifiable.IIdentifiableStateType StateBehaviourType { get { return ZaldeLix.State.StateIds.EntityType.Basic; } }

    public override void Ping (ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping (sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError (parameter);
                break;
        }
    }

    public override void AppearPinged (ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                // A None ping also reaches this line and reads boolParameter, so its effect
                // depends on that field's value for a None parameter. True installs snapshot and
                // false removes any override.
                PlayerManager.Inventory.InventoryActionSnapshotStateOverrride = parameter.boolParameter ? snapshot : null;
                break;
            default:
                LogWrongTypeError (parameter);
                break;
        }
    }

    public override void GetState (ZaldeLix.State.IWriter writer) { }
    public override void SetState (ZaldeLix.State.IReader reader) { }
}
