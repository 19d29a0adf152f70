/// <summary>
/// Dimension to size along: none, width or height; None is 0.
/// </summary>
public enum SizeAxis
{
    None = 0,
    Width = 1,
    Height = 2,
}
