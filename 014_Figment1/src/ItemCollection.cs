/*
 * Tests whether an item type is in the array; index -1 means absent.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class ItemCollection
{
    public InventoryItemType[] collection;

    public bool Contains(InventoryItemType item)
    {
        return collection.IndexOf(item) != -1;
    }
}
