/// <summary>
/// Playback commands of play, stop or pause, with Play as the zero default.
/// </summary>
public enum PlayControls
{
    Play = 0,
    Stop = 1,
    Pause = 2,
}
