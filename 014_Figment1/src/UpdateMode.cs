/// <summary>
/// Update timing: normal, physics step, smoothed time or unscaled time.
/// </summary>
public enum UpdateMode
{
    Normal = 0,
    Physics = 1,
    SmoothTime = 2,
    UnscaledTime = 3,
}
