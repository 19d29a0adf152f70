/// <summary>
/// Kinds of localized content, each a distinct bit; None is 0, and Any is -1, which sets every bit.
/// </summary>
public enum LocalizationType
{
    None = 0,
    Text = 1,
    ClosedCaption = 2,
    Bool = 4,
    Texture = 8,
    Audio = 16,
    Song = 32,
    Cutscene = 64,
    Any = -1,
}
