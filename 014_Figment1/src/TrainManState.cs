/// <summary>
/// Train man states for power, idling, picking up and putting down, and moving forward or backward
/// with or without carrying.
/// </summary>
public enum TrainManState
{
    PoweredOff = 0,
    Idle = 1,
    IdleCarrying = 2,
    PickingUp = 3,
    PuttingDown = 4,
    Forward = 5,
    ForwardBracing = 6,
    ForwardCarrying = 7,
    Backwards = 8,
    BackwardsCarrying = 9,
    ForwardFromBracing = 10,
}
