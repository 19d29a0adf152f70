/// <summary>
/// Values run without gaps from 0 to 27, so a value can index a 28-entry array.
/// </summary>
public enum PlayerAnimatorParameter
{
    LocomotionSpeed = 0,
    LocomotionSpeedMultiplier = 1,
    IdleState = 2,
    IdleEnter = 3,
    IdleExit = 4,
    JumpStart = 5,
    JumpEnd = 6,
    Slide = 7,
    AttackTrigger = 8,
    AttackPressed = 9,
    DodgeStart = 10,
    Repelled = 11,
    InteractState = 12,
    Interact = 13,
    Push = 14,
    PushSpeed = 15,
    PushSpeedMultiplier = 16,
    AutoWalk = 17,
    ChargeAttackTrigger = 18,
    CanSpecialAttack = 19,
    BreakChargeAttack = 20,
    SwordSheathed = 21,
    SwordSheath = 22,
    SwordSheathBreak = 23,
    SwordUnsheath = 24,
    GetHit = 25,
    UsingGridMover = 26,
    PrimaryUseHeld = 27,
}
