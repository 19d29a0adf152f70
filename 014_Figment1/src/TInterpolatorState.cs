/// <summary>
/// Interpolator status: stopped, moving either way, or having reached either end.
/// </summary>
public enum TInterpolatorState
{
    Stopped = 0,
    MovingForward = 1,
    MovingBackwards = 2,
    ForwardReached = 3,
    BackwardsReached = 4,
}
