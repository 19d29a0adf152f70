/// <summary>
/// Combinable bit flags for position, rotation and scale; for example, 3 means position and
/// rotation.
/// </summary>
[System.Flags]
public enum TransformProperty
{
    Position = 1,
    Rotation = 2,
    Scale = 4,
}
