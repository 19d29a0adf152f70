/// <summary>
/// Companion animator parameters, found by name (see AnimatorParameterWrapper).
/// </summary>
public enum CompanionAnimatorParameter
{
    FLOAT_MOVEMENT,
    FLOAT_MOVEMENT_SCALE,
    INT_IDLE_TYPE,
    TRIGGER_IDLE_PLAY,
}
