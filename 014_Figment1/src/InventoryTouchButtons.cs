/*
 * Entry points that scroll the player's inventory left or right or use the current inventory item.
 * Each does nothing when no player manager with a player exists.
 */
using UnityEngine;

public class InventoryTouchButtons : MonoBehaviour
{
    public void ScrollLeft()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
        {
            return;
        }
        PlayerManager.Inventory.ScrollInventory(PlayerInventory.ScrollDirection.Left);
    }

    public void ScrollRight()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
        {
            return;
        }
        PlayerManager.Inventory.ScrollInventory(PlayerInventory.ScrollDirection.Right);
    }

    public void UseItem()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
        {
            return;
        }
        PlayerManager.Inventory.UseInventoryItem();
    }
}
