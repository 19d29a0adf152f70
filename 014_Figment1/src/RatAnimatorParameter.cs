/// <summary>
/// Values run without gaps from 0 to 7, so a value can index an 8-entry array.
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
}
