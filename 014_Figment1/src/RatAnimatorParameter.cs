/// <summary>
/// Values run without gaps from 0 to 10, so a value can index an 11-entry array.
/// </summary>
public enum RatAnimatorParameter
{
    InCombat = 0,
    ReadyToSurface = 1,
    Alive = 2,
    TargetDirection = 3,
    TargetLocked = 4,
    WindUp = 5,
    ForceBurrow = 6,
    CanBurrow = 7,
    Surface = 8,
    Sneeze = 9,
    DigBack = 10,
}
