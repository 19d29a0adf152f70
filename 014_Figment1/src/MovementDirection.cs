/// <summary>
/// Forward is 1 and Back is -1, so a value can act as a sign multiplier.
/// </summary>
public enum MovementDirection
{
    Forward = 1,
    Back = -1,
}
