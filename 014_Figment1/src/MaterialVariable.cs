/// <summary>
/// Kind of material property to drive: a float or a color.
/// </summary>
public enum MaterialVariable
{
    Float = 0,
    Color = 1,
}
