/// <summary>
/// Values run without gaps from 0 to 17, so a value can index an 18-entry array.
/// </summary>
public enum SpiderAnimatorParameter
{
    MoveForward = 0,
    MoveRight = 1,
    MoveFactor = 2,
    Alive = 3,
    SmallJump = 4,
    Land = 5,
    AttackJump = 6,
    WebAttack = 7,
    Knockback = 8,
    DanceMove = 9,
    Recover = 10,
    SmallJumpSpeedMultiplier = 11,
    Spawn = 12,
    Dodge = 13,
    Weak = 14,
    Escape = 15,
    WebAttackDone = 16,
    IsShooting = 17,
}
