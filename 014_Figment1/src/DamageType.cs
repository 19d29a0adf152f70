/// <summary>
/// Damage sources; a harmable lists the ones it reacts to as a mask.
/// </summary>
[System.Flags]
public enum DamageType
{
    PlayerSword = 1 << 0,
    PlayerWindupSword = 1 << 1,
    Slime = 1 << 2,
    Physical = 1 << 3,
    Environment = 1 << 4,
    Darkness = 1 << 5,
}
