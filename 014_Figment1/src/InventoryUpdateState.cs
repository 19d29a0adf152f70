/// <summary>
/// What changed in the player inventory, as sent by PlayerInventory.InventoryChanged.
/// </summary>
public enum InventoryUpdateState
{
    Closed,
    Opened,
    Updated,
}
