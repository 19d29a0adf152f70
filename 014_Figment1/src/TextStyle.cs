/// <summary>
/// Text styles of default, outline, shadow, UI and large outline.
/// </summary>
public enum TextStyle
{
    Default = 0,
    Outline = 1,
    Shadow = 2,
    UI = 3,
    LargeOutline = 4,
}
