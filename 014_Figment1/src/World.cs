/// <summary>
/// Game worlds, with None as 0 so an unset value means no world.
/// </summary>
public enum World
{
    None = 0,
    FreedomIsles = 1,
    ClockworkTown = 2,
    MountainOfStress = 3,
    TheHollow = 4,
    Thehub = 5,
}
