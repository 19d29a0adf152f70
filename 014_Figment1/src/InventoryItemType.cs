/// <summary>
/// Items the player can carry. Saved as Int32; the prefab is found as "ITEM_" + name. Negative
/// values are reserved for cheat items (DeveloperCheats).
/// </summary>
public enum InventoryItemType
{
    DUSTYSPICTURE,
    BATTERY_01,
    BATTERY_02,
    BATTERY_03,
    BATTERY_04,
    BATTERY_05,
    BATTERY_EMPTY,
    Grid,
}
