/*
 * Turns pings into inventory changes for the configured giveItem. Ping passes only None and Bool
 * parameters to the base class, which leads to AppearPinged. There, None adds the item, Bool true
 * adds it with an extra true argument and Bool false removes it. Any other parameter type is
 * logged as an error at both stages.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class InventoryPingable : PingableStateBehaviour
{
    [Tooltip("Adds this item to player inventory when pinged.")]
    public InventoryItemType giveItem = InventoryItemType.BATTERY_01;

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            // None and Bool share one path because either can be acted on in AppearPinged.
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                InventoryManager.Instance.AddInventoryItem(giveItem);
                break;
            case PingParameterType.Bool:
                if (parameter.boolParameter)
                    InventoryManager.Instance.AddInventoryItem(giveItem, true);
                else
                    InventoryManager.Instance.RemoveInventoryItem(giveItem);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// GetState writes nothing and SetState reads nothing, so the inventory change is not part of
    /// this component's saved state.
    /// </summary>
    public override void GetState(IWriter writer) {}

    public override void SetState(IReader reader) {}
}
