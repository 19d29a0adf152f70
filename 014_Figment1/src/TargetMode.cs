/// <summary>
/// How to reach a target: by moving toward it or by interpolating.
/// </summary>
public enum TargetMode
{
    MoveTowards = 0,
    Interpolate = 1,
}
