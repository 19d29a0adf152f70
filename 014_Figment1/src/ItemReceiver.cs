/*
 * Lets another component attach two item callbacks to the Interactable object this sits on.
 * SubScribe finds the receiver on a transform and assigns a can-use check and a use action. CanUse
 * and Use then forward an item to those callbacks and return false while none is assigned.
 * IsActive reads and writes the canReceiveItem flag for IEnableable.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Interactable))]
public sealed class ItemReceiver : MonoBehaviour, IEnableable
{
    public bool canReceiveItem = true;

    private Func<InventoryItemType, bool> useItem;
    private Func<InventoryItemType, bool> UseItem
    {
        get { return useItem; }
        set
        {
            // Reassigning only logs an error; the new callback still replaces the old one.
            if(useItem != null)
                this.Error("ItemUsed callback was already assigned.");
            useItem = value;
        }
    }

    private Func<InventoryItemType, bool> canUseItem;
    private Func<InventoryItemType, bool> CanUseItem
    {
        get { return canUseItem; }
        set
        {
            if(useItem != null)
                this.Error("{0} callback was already assigned.", nameof(CanUseItem));
            canUseItem = value;
        }
    }

    public bool Use(InventoryItemType item)
    {
        return UseItem != null && UseItem(item);
    }

    public bool CanUse(InventoryItemType item)
    {
        return CanUseItem != null && CanUseItem(item);
    }

    public static void SubScribe(Transform transform, Func<InventoryItemType, bool> canUseItem, Func<InventoryItemType, bool> useItem, MonoBehaviour sender)
    {
        var receiver = transform.GetComponent<ItemReceiver>();
        // Without a receiver on the transform, the sender logs a warning and the callbacks are
        // dropped.
        if(receiver != null)
        {
            receiver.CanUseItem = canUseItem;
            receiver.UseItem = useItem;
        }
        else sender.Warning("ItemReceiver not found on {0}", transform.name);
    }

    public bool IsActive
    {
        get { return canReceiveItem; }
        set { canReceiveItem = value; }
    }
}
