/// <summary>
/// Interactions before which the player walks up to the interactable.
/// </summary>
[System.Flags]
public enum InteractType
{
    Use = 1 << 0,
    UseItem = 1 << 1,
}
