/// <summary>
/// Travel directions in which a bezier activation point fires.
/// </summary>
[System.Flags]
public enum BezierLineActivationMode
{
    Forward = 1 << 0,
    Back = 1 << 1,
}
