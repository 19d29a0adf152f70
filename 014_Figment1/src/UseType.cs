/// <summary>
/// Kinds of use action; None is 4 rather than 0, so a default zero value reads as TurnHandle.
/// </summary>
public enum UseType
{
    TurnHandle = 0,
    Grab = 1,
    Kick = 2,
    FastKick = 3,
    None = 4,
    Push = 5,
    Place = 6,
    Interact = 7,
    InteractHigh = 8,
    SwordPickup = 9,
    Knock = 10,
    TurnHandleSlow = 11,
    Use = 12,
    Pick = 13,
    Talk = 14,
    PushButton = 15,
    WakeUp = 16,
    Poke = 17,
}
