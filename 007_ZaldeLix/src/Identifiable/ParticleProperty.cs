/*
 * Bit flags for particle fields. Each is a distinct power of two, so sets combine with OR, e.g.
 * Position | Velocity = 6144.
 */
namespace ZaldeLix.Identifiable
{
    [System.Flags]
    public enum ParticleProperty
    {
        StartSize3D = 1,
        RandomSeed = 2,
        StartColor = 4,
        AngularVelocity3D = 8,
        AngularVelocity = 16,
        Rotation3D = 32,
        Rotation = 64,
        AxisOfRotation = 128,
        StartSize = 256,
        StartLifetime = 512,
        RemainingLifetime = 1024,
        Velocity = 2048,
        Position = 4096,
    }
}
