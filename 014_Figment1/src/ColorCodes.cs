/// <summary>
/// Four colours numbered 0 to 3; Red is the default value.
/// </summary>
public enum ColorCodes
{
    Red,
    Green,
    Blue,
    Orange,
}
