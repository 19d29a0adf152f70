/// <summary>
/// Clockwise is 1 and CounterClockwise is -1, so a value can act as a sign multiplier.
/// </summary>
public enum RotationDirection
{
    Clockwise = 1,
    CounterClockwise = -1,
}
