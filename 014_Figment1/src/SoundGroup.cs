/// <summary>
/// Audio groups of effects, dialogue and music, with Effect as the zero default.
/// </summary>
public enum SoundGroup
{
    Effect = 0,
    Dialogue = 1,
    Music = 2,
}
