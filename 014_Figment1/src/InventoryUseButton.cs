/*
 * Exposes a parameterless method for a UI event that forwards to the player inventory's
 * UseInventoryItem.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryUseButton : MonoBehaviour
{
    public void UseItem()
    {
        PlayerManager.Inventory.UseInventoryItem();
    }
}
