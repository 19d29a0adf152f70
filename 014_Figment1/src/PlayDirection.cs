/// <summary>
/// Playback direction of forward, reverse or stopped, with Forward as the zero default.
/// </summary>
public enum PlayDirection
{
    Forward = 0,
    Reverse = 1,
    Stop = 2,
}
