/*
 * Each frame, whenever a later entry in itemReceivers can receive an item, stops every entry
 * before it from receiving, so the highest-index receiving one stays open.
 */
using UnityEngine;

public sealed class DescendingItemReceiverDeactivater : MonoBehaviour
{
    public ItemReceiver[] itemReceivers;

    private void Update()
    {
        for (int i = itemReceivers.Length - 1; i > 0; i--)
        {
            if (i != 0)
            {
                for (int k = 0; k < i; k++)
                {
                    if (itemReceivers[i].canReceiveItem)
                    {
                        itemReceivers[k].canReceiveItem = false;
                    }
                }
            }
        }
    }
}
