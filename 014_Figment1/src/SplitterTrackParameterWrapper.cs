/// <summary>
/// Animator parameter ids for a splitter track; DirectionState is 0.
/// </summary>
public enum SplitterTrackParameterWrapper
{
    DirectionState = 0,
}
