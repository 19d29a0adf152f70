/// <summary>
/// Animator parameter ids for the train man, numbered from 0 to 5 without gaps.
/// </summary>
public enum TrainManAnimatorParameter
{
    LocomotionState = 0,
    MovementSpeedFactor = 1,
    MoveDirection = 2,
    Carry = 3,
    Drop = 4,
    PoweredOn = 5,
}
