/// <summary>
/// Combinable bit flags for touch control contexts; for example, Ingame | Menu is 5.
/// </summary>
[System.Flags]
public enum TouchControlContext
{
    Ingame = 1,
    Inventory = 2,
    Menu = 4,
    Photobooth = 8,
    PhotoboothShareMenu = 16,
    RemembraneMenu = 32,
}
