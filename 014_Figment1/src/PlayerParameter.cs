/// <summary>
/// Player animator parameters used by grid movers.
/// </summary>
public enum PlayerParameter
{
    UsingGridMover,
    PrimaryUseHeld,
}
