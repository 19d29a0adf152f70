/// <summary>
/// Colours numbered 0 to 3; unlike ColorCodes, orange comes before blue here.
/// </summary>
public enum ColorList
{
    red,
    green,
    orange,
    blue,
}
