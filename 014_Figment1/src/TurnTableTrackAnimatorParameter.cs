/// <summary>
/// Animator parameter ids for a turntable track; Clamp is 0.
/// </summary>
public enum TurnTableTrackAnimatorParameter
{
    Clamp = 0,
}
